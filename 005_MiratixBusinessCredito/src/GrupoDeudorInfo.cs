using System.Collections.Generic;

using FI = Miratix.Kernel.Business.CatalogInfo;
using Miratix.Kernel.Security;
using Miratix.Kernel.General;
using Miratix.Kernel;
using Miratix.Business.Contabilidad;
using Miratix.Business;
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Informacion de la empresa sobre un grupo de deudores
    /// </summary>
    public class GrupoDeudorInfo : CatalogInfo
    {
        #region Atributos

            /// <summary>
            /// Contribuyente de la entidad.
            /// </summary>
            internal ContribuyenteInfo _Contribuyente;

        #endregion

        #region Constructores

           /// <summary>
           /// Inicializa una nueva instancia de <see cref="GrupoDeudorInfo"/>
           /// </summary>
            public GrupoDeudorInfo()
            {
                //Inicializa los campos nuevos a vacios
                this.Nombre = string.Empty;
           
                // Inicializarlos los objetos
                this._Contribuyente = new ContribuyenteInfo();
                // This starts empty so UpdateAutoCobrosTipos can filter it on a new group without
                // a null check. Contribuyente likewise never starts as null.
                this.PerfilesAutoCobro = new List<DeudorPerfilAutocobro>();
            }

        #endregion

        #region Prpoiedades


            /// <summary>
            /// Nombre del Grupo de Deudores.
            /// </summary>
            public string Nombre { get; set; }

            /// <summary>
            /// Serie de documentos que irá el certificado fiscal.
            /// </summary>
            public int IdCFDSerie { get; set; }

            /// <summary>
            /// Limite de crédito del grupo de deudores.
            /// </summary>
            public decimal LimiteCredito { get; set; }


            /// <summary>
            /// Limite de prétamo del grupo de deudores.
            /// </summary>
            public decimal AdeudoPrestamo { get; set; }

            /// <summary>
            /// Tipo de nota del grupo de deudores
            /// </summary>
            public int IdNotaTipo { get; set; }

            /// <summary>
            /// Dias de crédito.
            /// </summary>
            public int DiasCredito { get; set; }

            /// <summary>
            /// ID de la cuenta contable del grupo de deudores.
            /// </summary>
            public int IdCuenta { get; set; }

            /// <summary>
            /// Informacion del contribuyente de  grupo deudores
            /// </summary>
            public ContribuyenteInfo Contribuyente
            {
                // This property is read-only from outside. Services in this assembly replace the
                // contributor through the internal _Contribuyente field, as Update and
                // Create(json) do. Nombre starts empty, and RV stays null until it is loaded.
                get { return this._Contribuyente; }
            }

            /// <summary>
            /// Indica serie de documentos tiene desgloce de IEPS.
            /// </summary>
            public bool DesgloseIEPS { get; set; }

            /// <summary>
            /// Informacion del contribuyente de  grupo deudores.
            /// </summary>
            public int IdContribuyente { get; set; }

            /// <summary>
            /// RV del grupo de deudores.
            /// </summary>
            public byte[] RV { get; set; }

            /// <summary>
            /// Lista de perfiles seleccionados del grupo
            /// </summary>
            public List<DeudorPerfilAutocobro> PerfilesAutoCobro { get; set; }

        #endregion


    }
}
