/*
 * Loads and saves Estado rows in dbo.Estados through the CatalogService base. GetDetail fills an
 * EstadoInfo from the row the base loads, then loads its Pais with a PaisService sharing the same
 * session, connection and transaction. LoadList reads the fxEstadosCBO function for one IdPais,
 * ordered by Nombre.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class EstadoService : CatalogService<EstadoInfo>
    {
        public DataTable LoadList(int idPais)
        {
            try
            {
                Data.FunctionSQL sp = new Data.FunctionSQL("dbo", "fxEstadosCBO", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdPais", DbType.Int32).Value = idPais;
                sp.SortExpression = "Nombre";
                DataTable table = sp.GetTable();
                return table;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the connection, is rethrown as a
                // BusinessException with the original as inner exception.
                throw new BusinessException("Error al cargar la lista de estados.", ex);
            }
        }


        /// <summary>
        /// The constructors chain down to the three-argument form; the parameterless one gives
        /// Guid.Empty with no connection or transaction.
        /// </summary>
        internal EstadoService() : this(Guid.Empty) { }
        public EstadoService(Guid sessionID) : this(sessionID, null) { }

        public EstadoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public EstadoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("dbo", "Estados", sessionID)
        {
            this.Connection=connection;
            this.Transaction=transaction;
        }

        #region Methods
        public override void GetDetail(int idEstado, EstadoInfo estado, bool checkStatus)
        {
            PaisService ServicePais = new PaisService(this.SessionID,this.Connection,this.Transaction);
            // ItemInfo is read only after base.GetDetail has run for the same id. A DBNull IdPais
            // makes the int cast throw, while DBNull in Nombre or Referencia becomes an empty
            // string through ToString.
            base.GetDetail(idEstado, estado, checkStatus);
            estado.Nombre = ItemInfo["Nombre"].ToString();
            estado.IdPais = (int)ItemInfo["IdPais"];
            estado.Referencia = ItemInfo["Referencia"].ToString();
            // The existing Pais object is filled in place, passing checkStatus false whatever the
            // caller passed.
            ServicePais.GetDetail(estado.IdPais, estado.Pais, false);
        }

        public override EstadoInfo Update(EstadoInfo estado)
        {
            // These parameters have to be on SPUpdate before base.Update is called, since that
            // call comes last.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = estado.Nombre;
            SPUpdate.Parameters.Add("@IdPais", DbType.String).Value = estado.IdPais;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = estado.Referencia;
            return base.Update(estado);
        }
        #endregion

        public override EstadoInfo Create()
        {
            return new EstadoInfo();
        }

    }
}
