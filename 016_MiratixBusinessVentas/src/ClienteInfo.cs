/*
 * Carries a customer record: contact data, coordinates, price-list and discount-group ids,
 * purchase dates, web credentials, links to a debtor and a user, and classification values. Four
 * related values are exposed read-only over internal fields, so only code in the same assembly can
 * fill them.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Kernel.General;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ClienteInfo : EntidadContable, IClasificable
    {
        /// <summary>
        /// Both of these are created in the constructor, so Deudor and Usuario are never null on a
        /// new instance.
        /// </summary>
        internal DeudorInfo _Deudor;
        internal UsuarioInfo _Usuario;
        /// <summary>
        /// Unlike _Deudor and _Usuario, these two names are not set by the constructor and read as
        /// null until code in this assembly assigns them.
        /// </summary>
        internal string _GrupoDescuentos;
        internal string _ListaPrecios;
        public ClienteInfo()
        {
            Nombre = string.Empty;
            // IdCuenta is inherited. Zero and empty defaults replace nulls here, while
            // PrimerCompra and UltimaCompra are not assigned and stay at DateTime.MinValue.
            IdCuenta = 0;
            Latitud = 0.0;
            Longitud = 0.0;
            Telefonos = string.Empty;
            Celular = string.Empty;
            Correo = string.Empty;
            PagWeb = string.Empty;
            IdListaPrecios = 0;
            IdGrupoDescuentos = 0;
            IdContribuyente = 0;
            WebUser = string.Empty;
            WebPassword = string.Empty;
            CodigoReferencia = string.Empty;
            _Deudor = new DeudorInfo();
            _Usuario = new UsuarioInfo();
            Clasificaciones = new List<ClasificacionValor>();
        }
        
        public string Nombre { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public string Telefonos { get; set; }
        public string Celular { get; set; }
        public string Correo { get; set; }
        public string PagWeb { get; set; }
        public int IdListaPrecios { get; set; }
        public int IdGrupoDescuentos { get; set; }
        public DateTime PrimerCompra { get; set; }
        public DateTime UltimaCompra { get; set; }
        public int IdContribuyente { get; set; }
        public int IdDeudor { get; set; }
        public string WebUser { get; set; }
        public string WebPassword { get; set; }
        public int IdUsuario { get; set; }
        public string CodigoReferencia { get; set; }
        public DeudorInfo Deudor { get { return _Deudor; } }
        public UsuarioInfo Usuario { get { return _Usuario; } }
        public string ListaPrecios { get { return _ListaPrecios; } }
        public string GrupoDescuentos { get { return _GrupoDescuentos; } }
        public List<ClasificacionValor> Clasificaciones { get; set; }
    }
}
