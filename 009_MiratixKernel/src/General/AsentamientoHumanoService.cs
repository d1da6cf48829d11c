namespace Miratix.Kernel.General
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Collections.Generic;

    using Miratix.Data;
    using Miratix.Kernel.Common;
    using Miratix.Kernel.Business;

    #endregion

    public class AsentamientoHumanoService : CatalogService<AsentamientoHumanoInfo>
    {

        public List<AsentamientoHumanoItem> Search(Int32 idBrach, String keyword, String codigoPostal)
        {
            List<AsentamientoHumanoItem> search = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("dbo", "fxAsentamientosHumanosSearch", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdBranch", DbType.Int32).Value = idBrach;
                fx.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                fx.Parameters.Add("@CodigoPostal", DbType.String).Value = codigoPostal;

                DataTable table = fx.GetTable();

                // Rows map by column name into AsentamientoHumanoItem, so renaming columns in the
                // function breaks the mapping.
                search = DataTableUtils.ToList<AsentamientoHumanoItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al realizar la busqueda en los asentamientos humanos.", ex);
            }

            return search;
        }

        #region Constructor's

        /// <summary>
        /// Every other constructor chains here; the parameterless one ends with Guid.Empty and no
        /// connection.
        /// </summary>
        public AsentamientoHumanoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "AsentamientosHumanos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public AsentamientoHumanoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public AsentamientoHumanoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal AsentamientoHumanoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Recupera un detalle de un item del catálogo
        /// </summary>
        /// <param name="idAsentamientoHumano">ID del item del catálogo</param>
        /// <param name="asentamientoHumano">Clase del item a recuperar</param>
        /// <param name="checkStatus">Indica si se revisa el estatus al insertar</param>
        public override void GetDetail(int idAsentamientoHumano, AsentamientoHumanoInfo asentamientoHumano, Boolean checkStatus)
        {
            // Invocar primero la implementación de una entidad base
            base.GetDetail(idAsentamientoHumano, asentamientoHumano, checkStatus);

            // Establecer los atributos de un item
            asentamientoHumano.Nombre                    = this.ItemInfo["Nombre"].ToString();
            // The integer ids are cast directly, so a DBNull in IdPoblacion, IdMunicipio or
            // IdTipoAsentamiento throws InvalidCastException.
            asentamientoHumano.IdPoblacion               = (Int32)this.ItemInfo["IdPoblacion"];
            asentamientoHumano.IdMunicipio               = (Int32)this.ItemInfo["IdMunicipio"];
            asentamientoHumano.IdTipoAsentamiento        = (Int32)this.ItemInfo["IdTipoAsentamiento"];
            asentamientoHumano.CodigoPostal              = this.ItemInfo["CodigoPostal"].ToString();
        }

        /// <summary>
        /// Actualiza las propiedades de un item del catálogo
        /// </summary>
        /// <param name="asentamientoHumano">Instancia del item del catálogo</param>
        /// <returns>Item actualizado</returns>
        public override AsentamientoHumanoInfo Update(AsentamientoHumanoInfo asentamientoHumano)
        {
            // Añadir los parámetros del procedimiento
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = asentamientoHumano.Nombre;
            // All parameters must be added before base.Update executes SPUpdate.
            this.SPUpdate.Parameters.Add("@IdPoblacion", DbType.Int32).Value = asentamientoHumano.IdPoblacion;
            this.SPUpdate.Parameters.Add("@IdMunicipio", DbType.Int32).Value = asentamientoHumano.IdMunicipio;
            this.SPUpdate.Parameters.Add("@IdTipoAsentamiento", DbType.Int32).Value = asentamientoHumano.IdTipoAsentamiento;
            this.SPUpdate.Parameters.Add("@CodigoPostal", DbType.String).Value = asentamientoHumano.CodigoPostal;

            //return el item actualizado
            return base.Update(asentamientoHumano);
        }

        /// <summary>
        /// Realiza todas las validaciones necesarias antes de realizar algun cambio
        /// </summary>
        /// <param name="asentamientoHumano"></param>
        /// <returns></returns>
        protected override bool ValidateInfo(AsentamientoHumanoInfo asentamientoHumano)
        {
            // No checks of its own; only the base rules apply.
            return base.ValidateInfo(asentamientoHumano);
        }

        #region Métodos Protegidos

        /// <summary>
        /// Regresa una instancia de AsentamientoHumanoInfo
        /// </summary>
        /// <returns>Instancia creada</returns>
        public override AsentamientoHumanoInfo Create()
        {
            return new AsentamientoHumanoInfo();
        }

        #endregion
    }
}
