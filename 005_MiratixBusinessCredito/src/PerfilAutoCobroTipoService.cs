/*
 * Maintains the Credit catalog of automatic-charge profile types. LoadList returns a combo table
 * filtered by the session user and a branch. GetDetail copies the profile's columns from the base
 * row into the info object, and Update puts those same columns onto the base update procedure as
 * parameters before delegating. Column names read in GetDetail and parameter names set in Update
 * pair one to one, so a new column needs both.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    public class PerfilAutoCobroTipoService : CatalogService<PerfilAutoCobroTipoInfo>
    {

        public DataTable LoadList(int idSucursal)
        {
            DataTable table = new DataTable();
            try
            {
                // Built with the connection only, not the service's transaction.
                FunctionSQL fn = new FunctionSQL("Credit", "fxPerfilesAutoCobrosTiposCBO", this.Connection);
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                table = fn.GetTable();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a fixed message, keeping the original as the inner
                // exception.
                throw new BusinessException("Error al cargar la lista de los perfiles de pago.", ex);
            }
            return table;
        }
        #region Constructors

        /// <summary>
        /// Passes the schema and catalog name to the base class, then stores the connection and
        /// transaction every query here uses; the shorter constructors chain down to this one with
        /// null.
        /// </summary>
        public PerfilAutoCobroTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "PerfilesAutoCobrosTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PerfilAutoCobroTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public PerfilAutoCobroTipoService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Chains down with an empty session ID and no connection; only code in this assembly can
        /// call it.
        /// </summary>
        internal PerfilAutoCobroTipoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        public override void GetDetail(int idPerfilAutoCobroTipo, PerfilAutoCobroTipoInfo perfilAutoCobroTipo, bool checkStatus)
        {
            // Fills ItemInfo for the reads below: a database null in the Int32, Decimal or Boolean
            // columns makes its cast throw, while the ToString columns turn it into an empty
            // string.
            base.GetDetail(idPerfilAutoCobroTipo, perfilAutoCobroTipo, checkStatus);

            perfilAutoCobroTipo.Nombre = ItemInfo["Nombre"].ToString();
            perfilAutoCobroTipo.IdReferencia = (Int32)ItemInfo["IdReferencia"];
            perfilAutoCobroTipo.CodigoReferencia = ItemInfo["CodigoReferencia"].ToString();
            perfilAutoCobroTipo.Cantidad = (Decimal)ItemInfo["Cantidad"];
            perfilAutoCobroTipo.Porcentaje = (Boolean)ItemInfo["Porcentaje"];
            perfilAutoCobroTipo.Afectador = ItemInfo["Afectador"].ToString();
            perfilAutoCobroTipo.IdCuenta = (Int32)ItemInfo["IdCuenta"];
        }

        public override PerfilAutoCobroTipoInfo Update(PerfilAutoCobroTipoInfo perfilAutoCobroTipo)
        {
            // Each DbType matches the cast used for that column in GetDetail, for example Cantidad
            // as Decimal and Porcentaje as Boolean, so a saved record reads back with the same
            // casts.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = perfilAutoCobroTipo.Nombre;
            this.SPUpdate.Parameters.Add("@IdReferencia", DbType.Int32).Value = perfilAutoCobroTipo.IdReferencia;
            this.SPUpdate.Parameters.Add("@CodigoReferencia", DbType.String).Value = perfilAutoCobroTipo.CodigoReferencia;
            this.SPUpdate.Parameters.Add("@Cantidad", DbType.Decimal).Value = perfilAutoCobroTipo.Cantidad;
            this.SPUpdate.Parameters.Add("@Porcentaje", DbType.Boolean).Value = perfilAutoCobroTipo.Porcentaje;
            this.SPUpdate.Parameters.Add("@Afectador", DbType.String).Value = perfilAutoCobroTipo.Afectador;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = perfilAutoCobroTipo.IdCuenta;

            return base.Update(perfilAutoCobroTipo);
        }

        protected override bool ValidateInfo(PerfilAutoCobroTipoInfo perfilAutoCobroTipo)
        {
            
            // No profile-specific checks are made; validation is left entirely to the base class.
            return base.ValidateInfo(perfilAutoCobroTipo);
        }

        public override PerfilAutoCobroTipoInfo Create()
        {
            return new PerfilAutoCobroTipoInfo();
        }
    }
}
