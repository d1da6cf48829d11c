/*
 * Searches, reads and saves policies kept in the Politicas table of the Maintenance schema, on top
 * of the generic catalog service. BuscarPoliticas runs the fxPoliticasSearch function with a
 * branch, a keyword and a text type filter, and maps the rows to PoliticaItem. GetDetail reads
 * five policy columns after the base read, and Update binds the same five on SPUpdate before the
 * base save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class PoliticaService : CatalogService<PoliticaInfo>
    {
        /// <summary>
        /// Any failure while building the function, filling the table or mapping rows is rethrown
        /// as a BusinessException with the original as its inner exception.
        /// </summary>
        public List<PoliticaItem> BuscarPoliticas(int idBranch, string keyword, string tipo)
        {
            // Starts as null but the method either replaces it with the mapped rows or throws.
            List<PoliticaItem> lPoliticaItem = null;

            try
            {
                var fPoliticasSearch = new FunctionSQL("Maintenance", "fxPoliticasSearch", Connection, Transaction);

                fPoliticasSearch.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fPoliticasSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                // The type filter is passed as text, unlike RecursoService, which filters its
                // search by an integer service type.
                fPoliticasSearch.Parameters.Add("@tipo", DbType.String).Value = tipo;

                var ds = new DataTable();
                fPoliticasSearch.Fill(ds);

                lPoliticaItem = ds.ToList<PoliticaItem>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar la política.", ex);
            }

            return lPoliticaItem;
        }
        #region Constructores

        /// <summary>
        /// The shorter constructors chain here, e.g. PoliticaService(id) becomes (id, null, null),
        /// so Connection and Transaction are null unless passed in.
        /// </summary>
        public PoliticaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Politicas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PoliticaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public PoliticaService(Guid sessionID) : this(sessionID, null){}

        internal PoliticaService() : this(Guid.Empty){}

        #endregion Constructores

        #region Métodos y Funciones

        public override void GetDetail(int idPolitica, PoliticaInfo politica, bool checkStatus)
        {
            base.GetDetail(idPolitica, politica, checkStatus);

            politica.Nombre = ItemInfo["Nombre"].ToString();
            politica.KeyPolitica = ItemInfo["KeyPolitica"].ToString();
            // DefaultValue is cast directly to bool, so a DBNull there throws
            // InvalidCastException, while the text columns go through ToString.
            politica.DefaultValue = (bool)ItemInfo["DefaultValue"];
            politica.Descripcion = ItemInfo["Descripcion"].ToString();
            politica.Tipo = ItemInfo["Tipo"].ToString(); 
        }

        public override PoliticaInfo Update(PoliticaInfo politica)
        {
            // These five columns match the ones GetDetail reads and are added to SPUpdate before
            // base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = politica.Nombre;
            SPUpdate.Parameters.Add("@KeyPolitica", DbType.String).Value = politica.KeyPolitica;
            SPUpdate.Parameters.Add("@DefaultValue", DbType.Boolean).Value = politica.DefaultValue;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = politica.Descripcion;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = politica.Tipo;

            return base.Update(politica);
        }

        protected override bool ValidateInfo(PoliticaInfo politica)
        {
            return base.ValidateInfo(politica);
        }

        public override PoliticaInfo Create()
        {
            return new PoliticaInfo();
        }
        #endregion Métodos y Funciones
    }
}
