/*
 * Catalog service for GruposBeneficios in the Distribution schema: a list query plus the base load
 * and save, extended with the Nombre and Descripcion text fields.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Distribucion
{
	public class GrupoBeneficiosService : CatalogService<GrupoBeneficiosInfo>
	{
        #region Funciones Públicas

        /// <summary>
        /// Returns the table produced by fxBeneficiosCBO; errors become a BusinessException.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dt = new DataTable();

            // Cargar la lista de los grupos de beneficios
            try
            {
                FunctionSQL fxGrupos = new FunctionSQL("Distribution", "fxBeneficiosCBO", this.Connection, this.Transaction);

                dt = fxGrupos.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista Grupos de Beneficio.", ex);
            }
            return dt;
        }
        
        #endregion

        #region Constructores

        /// <summary>
        /// Binds the base catalog to Distribution/GruposBeneficios and keeps the connection and
        /// transaction for the queries.
        /// </summary>
        public GrupoBeneficiosService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "GruposBeneficios", sessionID)
        {
            // Configurar conexión y transacción
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public GrupoBeneficiosService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GrupoBeneficiosService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal GrupoBeneficiosService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de CatalogService<GrupoBeneficiosInfo>

        /// <summary>
        /// Reads Nombre and Descripcion from ItemInfo only after the base load has run.
        /// </summary>
        public override void GetDetail(int idGrupoBeneficios, GrupoBeneficiosInfo grupoBeneficios, bool checkStatus)
        {
            // Cargar los campos base
            base.GetDetail(idGrupoBeneficios, grupoBeneficios, checkStatus);

            // Configurar las propiedades del objeto a partir de la información extendida
            grupoBeneficios.Nombre = ItemInfo["Nombre"].ToString();
            grupoBeneficios.Descripcion = ItemInfo["Descripcion"].ToString();
            
        }

        /// <summary>
        /// Both parameters must be attached before base.Update; they mirror the two fields
        /// GetDetail reads.
        /// </summary>
        public override GrupoBeneficiosInfo Update(GrupoBeneficiosInfo grupoBeneficios)
        {
            // Configurar parámetros para actualizar la información extendida
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = grupoBeneficios.Nombre;
            this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = grupoBeneficios.Descripcion;
            
            // Actualizar el registro base
            return base.Update(grupoBeneficios);
        }

        protected override bool ValidateInfo(GrupoBeneficiosInfo grupoBeneficios)
        {
            // Validar la información base
            return base.ValidateInfo(grupoBeneficios);
        }

        /// <summary>
        /// The new object is created with this service's session ID.
        /// </summary>
        public override GrupoBeneficiosInfo Create()
        {
            return new GrupoBeneficiosInfo(this.Session.SessionID);
        }

        #endregion
    }
}
