/*
 * Manages FormaVenta records as a hierarchy in the Distribution schema, adding an IdTipoConteo
 * column and a list of payment types to each node. A detail read loads the base node, reads
 * IdTipoConteo from ItemInfo, then fetches linked payment types through
 * fxFormasVentasTiposPagosByFormaVenta. Each payment type is resolved through TipoPagoService's
 * cache. A save passes IdTipoConteo to SPUpdate before the base update. A new child node is made
 * by saving a placeholder through a fresh service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Servicio para la gestión de FormaVenta.
    /// </summary>
    public class FormaVentaService : HierarchyService<FormaVentaInfo>
    {

        public List<FormaVentaInfo.TiposPagoItem> GetTiposPagos(Int32 idFormaVenta)
        {
            try
            {
                FunctionSQL fxTiposPagosByFormaVenta = new FunctionSQL(SchemaName.Distribution, "fxFormasVentasTiposPagosByFormaVenta", Connection, Transaction);
                fxTiposPagosByFormaVenta.Parameters.Add("@IdFormaVenta", DbType.Int32).Value = idFormaVenta;

                DataTable contenedores = fxTiposPagosByFormaVenta.GetTable();

                // DataTableUtils maps each row to a TiposPagoItem. Then each item's TipoPago is
                // filled from TipoPagoService's cache by IdTipoPago, using a new TipoPagoService
                // per item on the same session, connection and transaction.
                List<FormaVentaInfo.TiposPagoItem> tiposPagos = DataTableUtils.ToList<FormaVentaInfo.TiposPagoItem>(contenedores);

                tiposPagos.ForEach(item => {
                    TipoPagoService ContenedorSvc = new TipoPagoService(SessionID, Connection, Transaction);
                    item.TipoPago = ContenedorSvc.GetDetailFromCache(item.IdTipoPago);
                });

                return tiposPagos;
            }
            catch (BusinessException err)
            {
                // BusinessExceptions, such as one raised while resolving a payment type, pass
                // through; any other exception is wrapped in a new BusinessException.
                throw err;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los contenedores del producto", ex);
            }
        }


        #region Constructores

        internal FormaVentaService() : this(Guid.Empty) { }

        public FormaVentaService(Guid sessionID) : this(sessionID, null) { }

        public FormaVentaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public FormaVentaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(Miratix.Kernel.Business.SchemaName.Distribution, "FormasVentas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }


        #endregion

        #region Metodos Publicos
        public override FormaVentaInfo Create()
        {
            return new FormaVentaInfo();
        }

        public override FormaVentaInfo Create(Int32 idParent, Int32 idCompany)
        {
            try
            {
                // The placeholder is named Nuevo nodo, placed under idParent for idCompany, and
                // saved at once. The returned object is the result of Update rather than the local
                // instance built here.
                FormaVentaInfo FormaVenta = new FormaVentaInfo();
                FormaVenta.IdPadre = idParent;
                FormaVenta.Nombre = "Nuevo nodo";
                FormaVenta.IdCompany = idCompany;
                
                FormaVentaService FormaVentaSvc = new FormaVentaService(SessionID, Connection, Transaction);
                FormaVenta = FormaVentaSvc.Update(FormaVenta);
                return FormaVenta;

            }
            catch (Exception e)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (FormaVenta)", e);
            }
        }

    
        public override void GetDetail(Int32 itemID, FormaVentaInfo formaVenta, bool checkStatus)
        {
            base.GetDetail(itemID, formaVenta, checkStatus);
            // IdTipoConteo must hold an int in ItemInfo. Payment types are loaded by the identity
            // on formaVenta after the base load.
            formaVenta.IdTipoConteo = (int)ItemInfo["IdTipoConteo"];
            formaVenta.TiposPagos = GetTiposPagos(formaVenta.Identity);
      }

        protected override void MapData(FormaVentaInfo formaVenta)
        {
            // MapData reads IdTipoConteo too but does not load payment types; only GetDetail adds
            // those.
            base.MapData(formaVenta);
            formaVenta.IdTipoConteo = (int)ItemInfo["IdTipoConteo"];
        }

        public override FormaVentaInfo Update(FormaVentaInfo formaVenta)
        {
            // The extra parameter is added before base.Update, the same order the other services
            // in this namespace follow for their own columns.
            SPUpdate.Parameters.Add("@IdTipoConteo", DbType.Int32).Value = formaVenta.IdTipoConteo;
            return base.Update(formaVenta);
        }
        #endregion

    }
}
