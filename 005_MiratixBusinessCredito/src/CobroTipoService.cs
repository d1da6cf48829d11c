/*
 * Reads and writes collection types in the Credit schema's CobrosTipos catalog. LoadList calls a
 * database function for a filtered list. GetDetail and Update extend the catalog base by mapping
 * CobroTipoInfo's five extra fields from and to the record. The connection and transaction come
 * from the caller, such as a facade that opens them, and every constructor funnels into the
 * three-argument one.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Manejo de la entidad CobroTipo
    /// </summary>
    public class CobroTipoService : CatalogService<CobroTipoInfo>
    {
        /// <summary>
        /// Carga la lista de Tipos de Cobro
        /// </summary>
        public DataTable LoadList(int idSucursal, bool Todos)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL qryList = new FunctionSQL(
                    "Credit"
                    , "fxCobrosTiposCBO"
                    , Connection);
                qryList.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                qryList.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                qryList.Parameters.Add("@Todos", DbType.Boolean).Value = Todos;
                dt = qryList.GetTable();
            }
            catch (Exception ex)
            {
                // Any failure surfaces as a BusinessException with the original error as inner
                // exception, including one raised while reading the session user.
                throw new BusinessException("Error al cargar la lista de tipos de cobro", ex);
            }
            return dt;
        }

        /// <summary>
        /// Inicializa una instancia de la clase <see cref="CobroTipoService"/>
        /// </summary>
        /// <param name="sessionID">Id de la session</param>
        public CobroTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "CobrosTipos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public CobroTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public CobroTipoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Used by the facade's base constructor: it leaves the session id empty and Connection and
        /// Transaction null.
        /// </summary>
        internal CobroTipoService()
            : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idCobroTipo, CobroTipoInfo cobroTipo, bool checkStatus)
        {
            base.GetDetail(idCobroTipo, cobroTipo, checkStatus);
            // Runs after the base call, so the base's work on the record comes first. A DBNull
            // Nombre becomes an empty string, while the int and bool casts throw
            // InvalidCastException on DBNull or a different type.
            cobroTipo.Nombre = this.ItemInfo["Nombre"].ToString();
            cobroTipo.IdConcepto = (int)this.ItemInfo["IdConcepto"];
            cobroTipo.Interno = (bool)this.ItemInfo["Interno"];
            cobroTipo.ComprobantePago = (bool)this.ItemInfo["ComprobantePago"];
            cobroTipo.AfectaAdeudo = (bool)this.ItemInfo["AfectaAdeudo"];
        }

        public override CobroTipoInfo Update(CobroTipoInfo cobroTipo)
        {
            // The extra parameters go into SPUpdate before base.Update runs; base.Update gets the
            // same object, and its result is returned.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = cobroTipo.Nombre;
            this.SPUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = cobroTipo.IdConcepto;
            this.SPUpdate.Parameters.Add("@Interno", DbType.Boolean).Value = cobroTipo.Interno;
            this.SPUpdate.Parameters.Add("@ComprobantePago", DbType.Boolean).Value = cobroTipo.ComprobantePago;
            this.SPUpdate.Parameters.Add("@AfectaAdeudo", DbType.Boolean).Value = cobroTipo.AfectaAdeudo;
            return base.Update(cobroTipo);
        }

        /// <summary>
        /// Adds no checks of its own; validation is left entirely to the base.
        /// </summary>
        protected override bool ValidateInfo(CobroTipoInfo cobroTipo)
        {
            return base.ValidateInfo(cobroTipo);
        }

        public override CobroTipoInfo Create()
        {
            return new CobroTipoInfo();
        }
    }
}
