/*
 * Locker catalog item that adds Estatus, CantLlaves and AdeudoLlaves. LockerService reads them in
 * GetDetail and sends them in Update, and OptOut includes them all in JSON.
 */
using Miratix.Kernel.Business;

using Newtonsoft.Json;

namespace Miratix.Business.IxbeTo.Custom
{
    [JsonObject(MemberSerialization.OptOut)]
    public class LockerInfo : CatalogInfo
    {
        #region Constructor

        public LockerInfo() { }

        #endregion

        #region Propiedades

        public bool Estatus { get; set; }
        public int CantLlaves { get; set; }
        public bool AdeudoLlaves { get; set; }
        

        #endregion
    }
}
