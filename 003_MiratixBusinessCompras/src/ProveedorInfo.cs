/*
 * Supplier catalog record with contact data, an address, advance terms, a fiscal-receipt flag and
 * an account. It is composed of a linked user, taxpayer and beneficiary, and carries a list of
 * parameter values. ProveedorPreRegistro holds a pre-registration entry.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    public class ProveedorInfo : CatalogInfo, IParametrizable
    {
        public int IdTipoProveedor { get; set; }

        public string Nombre { get; set; }

        public DomicilioInfo Domicilio { get; set; }

        public string Telefono { get; set; }

        public string Fax { get; set; }

        public string Correo { get; set; }

        public string Celular { get; set; }

        public string PaginaWeb { get; set; }

        public int DiasAnticipo { get; set; }

        public decimal PorcentajeAnticipo { get; set; }

        public bool ComprobanteFiscal { get; set; }

        public int IdCuenta { get; set; }

        /// <summary>
        /// These three links have internal setters; [JsonProperty] lets Json.NET fill them when
        /// deserializing.
        /// </summary>
        [JsonProperty]
        public UsuarioInfo Usuario { get; internal set; }

        [JsonProperty]
        public ContribuyenteInfo Contribuyente { get; internal set; }

        [JsonProperty]
        public BeneficiarioInfo Beneficiario { get; internal set; }

        public List<ParametroValor> Parametros { get; set; }

        /// <summary>
        /// Creates the composed objects first, so Contribuyente exists before its origin is set.
        /// Every string property and the parameter list also get a non-null start.
        /// </summary>
        public ProveedorInfo()
        {
            Beneficiario = new BeneficiarioInfo();

            Contribuyente = new ContribuyenteInfo();

            Usuario = new UsuarioInfo();

            // Must follow the ContribuyenteInfo creation above, or this assignment would hit a
            // null reference.
            Contribuyente.IdContribuyenteOrigen = 2;

            Nombre = string.Empty;

            Domicilio = new DomicilioInfo();

            Fax = string.Empty;

            Celular = string.Empty;

            Telefono = string.Empty;

            Correo = string.Empty;

            PaginaWeb = string.Empty;

            Parametros = new List<ParametroValor>();
        }
    }

    public class ProveedorPreRegistro
    {
        public int IdPreRegistro { get; set; }
        public System.DateTime Fecha { get; set; }
        public string RFC { get; set; }
        public string NombreComercial { get; set; }
        public string RazonSocial { get; set; }
        public string Correo { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// IdProveedor and FechaRegistro have internal setters and no JsonProperty. Code outside
        /// this assembly can read them but not assign them, and Json.NET leaves them unset by
        /// default.
        /// </summary>
        public int IdProveedor { get; internal set; }
        public System.DateTime FechaRegistro { get; internal set; }
        public ProveedorPreRegistro() { }
    }
}
