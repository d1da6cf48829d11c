using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Kernel;
using Miratix.Kernel.Security;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Informacion sobre un deudor
    /// </summary>
    public class DeudorInfo : CatalogInfo, IClasificable
    {
        #region Contructores

            /// <summary>
            /// Inicializa una instancia de <see cref="DeudorInfo"/>
            /// </summary>
            public DeudorInfo()
            {
                //Inicializa los campos de texto
                this.Nombre = string.Empty;
                // Text fields start as empty strings, not null. Callers can read, compare or
                // concatenate them on a new instance without null checks.
                this.TipoDeudor = string.Empty;
                this.CodigoReferencia = string.Empty;
                this.CondicionesPago = string.Empty;
                // IdFormaPago is set to 0 explicitly. Ids not listed here, such as IdGrupoDeudor
                // and IdCuenta, get the same 0 from the language default, and so do the decimal
                // amounts.
                this.IdFormaPago = 0;
                this.CuentaPago = string.Empty;
                // These assignments match the bool default. FacturacionCategorizada and
                // AdministraSaldo are not listed, but they also start as false.
                this.Facturable = false;
                this.DesgloseIEPS = false;
                this.IdComprobanteAddenda = 0;
                this.IdComprobanteDestino = 0;
                // GLN fields start empty rather than null, so an empty string is what a new debtor
                // holds until a GLN is given.
                this.GLN = string.Empty;
                this.GLNTienda = string.Empty;
                this.GLNComprador = string.Empty;
                // NumProveedor is text, not a number, so it starts empty like the other strings.
                this.NumProveedor = string.Empty;

                //Inicializa los objetos
                this.Domicilio = new DomicilioInfo();
                // Nested objects are created up front so callers can set their properties
                // directly, without first checking for an instance or assigning one.
                this.Contribuyente = new ContribuyenteInfo();
                this.GrupoDeudor = new GrupoDeudorInfo();
                // Lists start empty, not null, so iteration and Add work on a new debtor. An empty
                // list stands for no classifications, mails or profiles.
                this.Clasificaciones = new List<ClasificacionValor>();
                this.ComprobantesCorreos = new List<ComprobanteCorreo>();
                // These are separate objects from Domicilio and Contribuyente, so a change to one
                // does not touch the other.
                this.DomicilioComprobante = new DomicilioComprobanteInfo();
                this.RazonSocialComprobante = new RazonSocialComprobanteInfo();
                // MetodoPago and RV are not set here, so both are null on a new instance until
                // they are assigned or loaded.
                this.PerfilesAutoCobro = new List<DeudorPerfilAutocobro>();
            }

        #endregion

        #region Propiedades

            /// <summary>
            /// Nombre del deudor
            /// </summary>
            public string Nombre { get; set; }

            /// <summary>
            /// ID Grupo de Deudor al que pertenece
            /// </summary>
            public int IdGrupoDeudor { get; set; }

            /// <summary>
            /// Tipo de deudor con el que se identifica a cuenta destino para diferenciar los depositos que el cliente deposita
            /// </summary>
            public string TipoDeudor { get; set; }

            /// <summary>
            /// ID Identificador unico del deudor en otros sistemas
            /// </summary>
            public int IdReferencia { get; set; }

            /// <summary>
            /// Referencia del identificador unico del deudor en otros sistemas
            /// </summary>
            public string CodigoReferencia { get; set; }

            /// <summary>
            /// Condiciones de pago escritas en plata con las que el deudor paga sus facturas
            /// </summary>
            public string CondicionesPago { get; set; }

            /// <summary>
            /// Total adeudo en credito
            /// </summary>
            public decimal AdeudoCredito { get; set; }

            /// <summary>
            /// Total adeudo en préstamo
            /// </summary>
            public decimal AdeudoPrestamo { get; set; }

            /// <summary>
            /// ID Tipo de nota con la que el deudor paga sus facturas
            /// </summary>
            public int IdNotaTipo { get; set; }

            /// <summary>
            /// Límite de crédito.
            /// </summary>
            public decimal LimiteCredito { get; set; }

            /// <summary>
            /// Días de crédito.
            /// </summary>
            public int DiasCredito { get; set; }

            /// <summary>
            /// ID Forma de pago
            /// </summary>
            public int IdFormaPago { get; set; }

            /// <summary>
            /// Cuenta donde se depositan los pagos del deudor donde debe estar dado de alta el cliente (cuenta bancaria)
            /// </summary>
            public string CuentaPago { get; set; }

            /// <summary>
            /// ID de la cuenta contable del deudor para crear polizas de ingreso.
            /// </summary>
            public int IdCuenta { get; set; }
        
            /// <summary>
            /// ID de la entidad fiscardel deudor.
            /// </summary>
            public int IdContribuyente { get; set; }

            /// <summary>
            /// Indica si se requiere generar un comprobante fiscal para este deudor.
            /// </summary>
            public bool Facturable { get; set; }

            /// <summary>
            /// Indica si se desglosa el IEPS en la nota o factura a este deudor
            /// </summary>
            public bool DesgloseIEPS { get; set; }

            /// <summary>
            /// ID de la serie de facturación para este deudor.
            /// </summary>
            public int IdCFDSerie { get; set; }

            /// <summary>
            /// ID Tipo de comprobante para la addenda este deudor.
            /// </summary>
            public int IdComprobanteAddenda { get; set; }

            /// <summary>
            /// ID Tipo de comprobante destino para la addenda este deudor.
            /// </summary>
            public int IdComprobanteDestino { get; set; }

            /// <summary>
            /// GLN del cliente
            /// </summary>
            public string GLN { get; set; }

            /// <summary>
            /// GLN de la tienda que aplica al comprobante digital 
            /// </summary>
            public string GLNTienda { get; set; }

            /// <summary>
            /// GLN del comprador
            /// </summary>
            public string GLNComprador { get; set; }
        
            /// <summary>
            ///  ID Numero de proveedor de donde la cadena asigna para identificar a cada una de sus tiendas
            /// </summary>
            public string NumProveedor { get; set; }

            /// <summary>
            /// Indica si se facturan todos los elementos del CFD en categorias independientes, cuotas de recuperacion.
            /// </summary>
            public bool FacturacionCategorizada { get; set; }

            /// <summary>
            /// Indica el deudor es manejado por saldo
            /// </summary>
            public bool AdministraSaldo { get; set; }

            /// <summary>
            /// Domicilio a quien se le hace el comprobante
            /// </summary>
            public DomicilioComprobanteInfo DomicilioComprobante { get; set; }

            /// <summary>
            /// Razón social a quien se le hace el comprobante
            /// </summary>
            public RazonSocialComprobanteInfo RazonSocialComprobante { get; set; }

            /// <summary>
            /// Domicilio
            /// </summary>
            public DomicilioInfo Domicilio { get; set; }

            /// <summary>
            /// Entidad fiscal del deudor.
            /// </summary>
            public ContribuyenteInfo Contribuyente { get; set; }

            /// <summary>
            /// Grupo de deudores al que pertenece
            /// </summary>
            public GrupoDeudorInfo GrupoDeudor { get; set; }

            /// <summary>
            /// Clasificaciones a las que pertenece el deudor.
            /// </summary>
            public List<ClasificacionValor> Clasificaciones { get; set; }

            /// <summary>
            /// Lista de correos de este deudor.
            /// </summary>
            public List<ComprobanteCorreo> ComprobantesCorreos { get; set; }

            /// <summary>
            /// Metodo de pago del deudor (SAT)
            /// </summary>
            public string MetodoPago { get; set; }

            /// <summary>
            /// Con este campo nos aseguramos que el reg no ha sido modificado desde otro cliente o sesion
            /// </summary>
            public byte[] RV { get; set; }

            /// <summary>
            /// Lista de perfiles seleccionados del deudor
            /// </summary>
            public List<DeudorPerfilAutocobro> PerfilesAutoCobro { get; set; }

        #endregion

    }
}
