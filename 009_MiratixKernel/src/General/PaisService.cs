/*
 * Loads and saves Pais rows in dbo.Paises through the CatalogService base. It is the last link of
 * the detail chain that starts at MunicipioService and EstadoService, and it loads no further
 * objects itself. LoadList returns the fxPaisesCBO rows ordered by Nombre, with no filter.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class PaisService : CatalogService<PaisInfo>
    {
        public DataTable LoadList()
        {
            try
            {
                Data.FunctionSQL sp = new Data.FunctionSQL("dbo", "fxPaisesCBO", this.Connection, this.Transaction);
                sp.SortExpression = "Nombre";
                DataTable table = sp.GetTable();
                return table;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de paises.", ex);
            }
        }
        
      
        /// <summary>
        /// All constructors chain to the three-argument form; the parameterless one uses Guid.Empty
        /// with no connection or transaction.
        /// </summary>
        internal PaisService() : this(Guid.Empty) { }
        public PaisService(Guid sessionID) : this(sessionID, null) { }

        public PaisService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public PaisService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("dbo", "Paises", sessionID)
        {
            this.Connection=connection;
            this.Transaction=transaction;
        }

        #region Methods
        public override void GetDetail(int idPais, PaisInfo pais, bool checkStatus)
        {
            // The row is loaded by base.GetDetail first; DBNull values in Nombre or Referencia
            // become empty strings through ToString.
            base.GetDetail(idPais, pais, checkStatus);
            pais.Nombre = ItemInfo["Nombre"].ToString();
            pais.Referencia = ItemInfo["Referencia"].ToString();
        }

        public override PaisInfo Update(PaisInfo pais)
        {
            // Both parameters must be on SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = pais.Nombre;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = pais.Referencia;
            return base.Update(pais);
        }
        #endregion

        public override PaisInfo Create()
        {
            return new PaisInfo();
        }

    }
}
