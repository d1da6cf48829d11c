#region Usings

using System;
using System.Data;
using System.Web;

using Miratix.Data;
using Miratix.Utils;
using Miratix.Kernel;
using Miratix.Kernel.Business;

#endregion

namespace Miratix.Business.Contabilidad
{
    public interface IEntidadContableService
    {
        /// <summary>
        /// Obtiene el idCuenta asociado a la entidad con el ID indicado
        /// </summary>
        /// <param name="itemID">El id de la entidad a buscar</param>
        /// <returns></returns>
        int GetIdCuenta(int itemID);
    }
        
    public abstract class EntidadContableService<TInfo> : CatalogService<TInfo>, IEntidadContableService where TInfo : EntidadContable
    {
        #region Constructor

        public EntidadContableService(string schema, string catalogTable, Guid sessionID)
            : base(schema, catalogTable, sessionID) { }

        #endregion

        #region Methods

        /// <summary>
        /// Obtiene el idCuenta asociado a la entidad con el ID indicado
        /// </summary>
        /// <param name="itemID">El id de la entidad a buscar</param>
        /// <returns></returns>
        public virtual int GetIdCuenta(int itemID)
        {
            try
            {
                // The database function name is derived by convention: "fx" + table + "Cuenta". A
                // table named Cliente calls fxClienteCuenta in the catalog's schema.
                FunctionSQL q = new FunctionSQL(this._CatalogSchema, "fx" + this._CatalogTable + "Cuenta", this.Connection, this.Transaction);
                // The integer id is bound to a parameter declared as DbType.String, so conversion
                // of the value is left to the provider.
                q.Parameters.Add("@ID", DbType.String).Value = itemID;
                // A NULL or non-int scalar makes this cast fail, which is wrapped with schema,
                // table and id.
                int idCuenta = (int)q.GetScalar();

                return idCuenta;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la cuenta de la entidad: " + this._CatalogSchema + "." + this._CatalogTable + "[" + itemID + "]", ex);
            }
           
        }


        #endregion


    }
} 
