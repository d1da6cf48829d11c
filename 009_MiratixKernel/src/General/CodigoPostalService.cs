namespace Miratix.Kernel.General
{
    #region Directivas
    using System;
    using System.Data;
    using System.Collections.Generic;

    using Miratix.Data;

    using Miratix.Kernel.Common;
    using Miratix.Kernel.Geolocation;
    using Miratix.Kernel.Business;
    #endregion

    /// <summary>
    /// Servicio de catálogo de Codigos Postales
    /// </summary>
    public class CodigoPostalService : CatalogService<CodigoPostalInfo>
    {
        /// <summary>
        /// Busqueda de códigos postales que coincidan con los parámetros
        /// </summary>
        /// <param name="idBrach"></param>
        /// <param name="keyword"></param>
        /// <param name="idEstado"></param>
        /// <returns></returns>
        public List<CodigoPostalItem> SearchKeyword(Int32 idBrach, String keyword, Int32 idEstado)
        {
            List<CodigoPostalItem> search = null;

            try
            {
                // Keyword search within one state; the parameter sends idBrach as @IdBranch.
                FunctionSQL fx = new FunctionSQL("dbo", "fxCodigosPostalesSearch", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdBranch", DbType.Int32).Value = idBrach;
                fx.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                fx.Parameters.Add("@IdEstado", DbType.Int32).Value = idEstado;

                DataTable table = fx.GetTable();

                search = DataTableUtils.ToList<CodigoPostalItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al realizar la búsqueda del código postal.", ex);
            }

            return search;
        }
        #region Constructor's
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public CodigoPostalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "CodigosPostales", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        public CodigoPostalService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="sessionID"></param>
        public CodigoPostalService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Constructor de la clase
        /// </summary> 
        internal CodigoPostalService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Recupera un detalle de un item del catálogo
        /// </summary>
        /// <param name="idCodigoPostal">ID del item del catálogo</param>
        /// <param name="codigoPostal">Clase del item a recuperar</param>
        /// <param name="checkStatus">Indica si se revisa el estatus al insertar</param>
        public override void GetDetail(int idCodigoPostal, CodigoPostalInfo codigoPostal, Boolean checkStatus)
        {
            // Invocar primero la implementación de una entidad base
            base.GetDetail(idCodigoPostal, codigoPostal, checkStatus);

            // Establecer los atributos de un item
            codigoPostal.CodigoPostal = this.ItemInfo["CodigoPostal"].ToString();
            codigoPostal.Referencia = this.ItemInfo["Referencia"].ToString();
            codigoPostal.IdEstado = (Int32)this.ItemInfo["IdEstado"];
            // A null Area leaves the list from the constructor in place, so the caller's empty
            // list is kept.
            if (this.ItemInfo["Area"] != DBNull.Value)
                codigoPostal.Area = new Polygon(this.ItemInfo["Area"].ToString()).Vertices;
        }

        /// <summary>
        /// Actualiza las propiedades de un item del catálogo
        /// </summary>
        /// <param name="codigoPostal">Instancia del item del catálogo</param>
        /// <returns>Item actualizado</returns>
        public override CodigoPostalInfo Update(CodigoPostalInfo codigoPostal)
        {
            // Añadir los parámetros del procedimiento
            this.SPUpdate.Parameters.Add("@CodigoPostal", DbType.String).Value = codigoPostal.CodigoPostal;
            this.SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = codigoPostal.Referencia;
            this.SPUpdate.Parameters.Add("@IdEstado", DbType.Int32).Value = codigoPostal.IdEstado;
            // More than three vertices are needed, for example a triangle closed by repeating its
            // first point gives 4. With three or fewer, @Area is not sent at all.
            if (codigoPostal.Area.Count > 3)
            {
                // Polygon.GetGeographyString turns the vertices into the string the procedure
                // stores as the area.
                this.SPUpdate.Parameters.Add("@Area", DbType.String).Value = Polygon.GetGeographyString(codigoPostal.Area);
            }

            //return el item actualizado
            return base.Update(codigoPostal);
        }

        /// <summary>
        /// Realiza todas las validaciones necesarias antes de realizar algun cambio
        /// </summary>
        /// <param name="codigoPostal"></param>
        /// <returns></returns>
        protected override bool ValidateInfo(CodigoPostalInfo codigoPostal)
        {
            return base.ValidateInfo(codigoPostal);
        }

        #region Métodos Protegidos

        /// <summary>
        /// Regresa una instancia de CodigoPostalInfo
        /// </summary>
        /// <returns>Instancia creada</returns>
        public override CodigoPostalInfo Create()
        {
            return new CodigoPostalInfo();
        }

        #endregion

    }
}
