/*
 * Catalog entry that pairs a private key file and its password with a certificate file. The
 * constructor builds both files with the same two arguments, so a new entry always has file
 * objects to fill. NumeroSerie, ValidFrom and ValidTo have internal setters, so outside code
 * cannot change them; their JsonProperty attributes still let Json.NET fill them when
 * deserializing.
 */
using System;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class CFDCertificadoInfo : CatalogInfo
    {
        public string Nombre { get; set; }

        public FileInfo LlavePrivada { get; set; }

        public string PasswordPK { get; set; }

        public FileInfo Certificado { get; set; }

        [JsonProperty]
        public string NumeroSerie { get; internal set; }

        [JsonProperty]
        public DateTimeOffset ValidFrom { get; internal set; }

        [JsonProperty]
        public DateTimeOffset ValidTo { get; internal set; }

        public CFDCertificadoInfo()
        {
            LlavePrivada = new FileInfo("binary", "accounting-certificados");
            Certificado = new FileInfo("binary", "accounting-certificados");
        }
    }
}
