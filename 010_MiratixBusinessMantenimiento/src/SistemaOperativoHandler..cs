/*
 * Reads and saves operating-system catalog records under "SistemasOperativos", and lists them per
 * branch through fxSistemasOperativosCBO. GetDetail reads Nombre and IdCuenta from ItemInfo after
 * the base load, and Update puts the same two columns on SPUpdate before the base save, so the two
 * methods must change together. Every query uses the Connection and Transaction given to the
 * constructor; the shorter constructor overloads leave both null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class SistemaOperativoService : CatalogService<SistemaOperativoInfo>
    {
        #region Miembros de IRequestHandler<X, List<T>>

        /// <summary>
        /// The list is created empty up front, but a failure never returns it. The catch rethrows
        /// as a BusinessException with the original as its inner exception, so callers get either
        /// the mapped rows or an exception.
        /// </summary>
        public List<SistemaOperativoItem> LoadList(int idSucursal)
        {
            List<SistemaOperativoItem> list = new List<SistemaOperativoItem>();
            try
            {
                DataTable table = new DataTable();
                FunctionSQL func =
                    new FunctionSQL("Maintenance", "fxSistemasOperativosCBO", Connection, Transaction);
                func.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                func.Fill(table);
                list = table.ToList<SistemaOperativoItem>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al obtener la lista de sistemas operativos.", exception);
            }

            return list;
        }

        #endregion

        #region Constructores

        public SistemaOperativoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "SistemasOperativos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SistemaOperativoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SistemaOperativoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// This internal constructor leaves the session as Guid.Empty and both the connection and
        /// the transaction null.
        /// </summary>
        internal SistemaOperativoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, SistemaOperativo>

        public override void GetDetail(int idSistemaOperativo, SistemaOperativoInfo sistemaOperativo, bool checkStatus)
        {
            base.GetDetail(idSistemaOperativo, sistemaOperativo, checkStatus);
            sistemaOperativo.Nombre = ItemInfo["Nombre"].ToString();
            // IdCuenta is unboxed directly, so a DBNull or non-int value makes GetDetail throw
            // after the base load has already run.
            sistemaOperativo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        #endregion

        #region Miembros de IRequestHandler<SistemaOperativo, SistemaOperativo>

        public override SistemaOperativoInfo Update(SistemaOperativoInfo sistemaOperativo)
        {
            // The parameter names must match the columns GetDetail reads, so a value written here
            // comes back under the same field.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = sistemaOperativo.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = sistemaOperativo.IdCuenta;

            return base.Update(sistemaOperativo);
        }

        protected override bool ValidateInfo(SistemaOperativoInfo sistemaOperativo)
        {
            return base.ValidateInfo(sistemaOperativo);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, SistemaOperativo>

        public override SistemaOperativoInfo Create()
        {
            return new SistemaOperativoInfo();
        }

        #endregion
    }
}
