/*
 * Describes a license. It holds system and type ids, acquisition, activation and expiry dates,
 * sub-brand, serial, Clabe, activation count, owner and receipt data, plus attached documents and
 * embedded SistemaInfo and TipoLicenciaInfo objects. The constructor sets the strings to empty and
 * creates the list and both embedded objects.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class LicenciaInfo : CatalogInfo
    {
        #region Propiedades
        public int IdSistema { get; set; }
        public int IdTipoLicencia { get; set; }
        public DateTime Adquisicion { get; set; }
        public DateTime Activacion { get; set; }
        public DateTime Vencimiento { get; set; }
        public int IdSubMarca { get; set; }
        public string NumSerie { get; set; }
        public string Clabe { get; set; }
        public int CantActivacion { get; set; }
        public int IdPropietario { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }

        public List<LicenciaDocumento> Documentos { get; set; }

        [Newtonsoft.Json.JsonProperty()]
        public SistemaInfo Sistema { get; internal set; }
        [Newtonsoft.Json.JsonProperty()]
        public TipoLicenciaInfo TipoLicencia { get; internal set; }
        #endregion

        #region COnstructor
        public LicenciaInfo()
        {
            NumSerie = string.Empty;
            Clabe = string.Empty;
            IdComprobante = string.Empty;

            // FechaComprobante starts at the fixed value built here, while Adquisicion, Activacion
            // and Vencimiento keep DateTime.MinValue. Code that tests for an unset date must
            // therefore compare each field with its own default.
            FechaComprobante = new System.DateTime(1900, 1, 1);

            Documentos = new List<LicenciaDocumento>();

            Sistema = new SistemaInfo();
            TipoLicencia = new TipoLicenciaInfo();
        }
        #endregion
    }
}
