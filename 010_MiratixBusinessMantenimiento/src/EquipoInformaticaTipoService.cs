/*
 * Reads and writes equipment-type catalog entries, each a Nombre plus an IdCuenta, and supplies a
 * lightweight list of them. LoadList calls the fxEquiposInformaticaTiposCBO SQL function on the
 * service's connection and transaction and maps each row to an EquipoInformaticaTipoItem.
 * GetDetail and Update add only the two extra columns to what the base catalog class handles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for EquipoInformatica tipos.
    /// </summary>
    public class EquipoInformaticaTipoService : CatalogService<EquipoInformaticaTipoInfo>
    {
        #region Constructores

        /// <summary>
        /// The shorter constructors chain here; the internal one passes Guid.Empty as the session
        /// and null for both the connection and the transaction.
        /// </summary>
        public EquipoInformaticaTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposInformaticaTipos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public EquipoInformaticaTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public EquipoInformaticaTipoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal EquipoInformaticaTipoService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        /// <summary>
        /// Loads the list of EquipoInformaticaTipo items via fxEquiposInformaticaTiposCBO function.
        /// </summary>
        public List<EquipoInformaticaTipoItem> LoadList()
        {
            // This is still null only if the fill fails, and in that case the method throws
            // instead of returning.
            List<EquipoInformaticaTipoItem> list = null;
            try
            {
                FunctionSQL onFunction = new FunctionSQL("Maintenance", "fxEquiposInformaticaTiposCBO", this.Connection, this.Transaction);
                DataTable dt = new DataTable();
                onFunction.Fill(dt);
                list = DataTableUtils.ToList<EquipoInformaticaTipoItem>(dt);
            }
            catch (Exception onException)
            {
                // Any failure, whether from building the function, filling the table or mapping
                // rows, is rethrown as a BusinessException with the original as the inner
                // exception.
                throw new BusinessException("Error al obtener tipos de equipos.", onException);
            }

            return list;
        }

        public override void GetDetail(int idEquipoInformaticaTipo, EquipoInformaticaTipoInfo equipoInformaticaTipo, bool checkStatus)
        {
            base.GetDetail(idEquipoInformaticaTipo, equipoInformaticaTipo, checkStatus);
            // A DBNull Nombre becomes an empty string, whereas a DBNull IdCuenta makes the int
            // cast throw.
            equipoInformaticaTipo.Nombre = ItemInfo["Nombre"].ToString();
            equipoInformaticaTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override EquipoInformaticaTipoInfo Update(EquipoInformaticaTipoInfo equipoInformaticaTipo)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = equipoInformaticaTipo.Nombre;
            // Both values must already be on SPUpdate when base.Update is called on the next line.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = equipoInformaticaTipo.IdCuenta;

            return base.Update(equipoInformaticaTipo);
        }

        protected override bool ValidateInfo(EquipoInformaticaTipoInfo equipoInformaticaTipo)
        {
            return base.ValidateInfo(equipoInformaticaTipo);
        }

        public override EquipoInformaticaTipoInfo Create()
        {
            // Gives the base class an empty EquipoInformaticaTipoInfo to fill or save.
            return new EquipoInformaticaTipoInfo();
        }

        #endregion Metodos
    }
}
