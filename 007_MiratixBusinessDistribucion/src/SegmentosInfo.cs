/*
 * Holds a Segmentos catalog record with Nombre, which starts empty, and IdCuenta. With OptOut,
 * Json.NET serializes all its public members.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SegmentosInfo : CatalogInfo
    {
        public SegmentosInfo()
        {
            this.Nombre = String.Empty;
        }

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
    }
}
