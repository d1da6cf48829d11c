/*
 * Data-contract record for a Pais with a Nombre that starts empty and a Referencia left null until
 * set; PaisService.GetDetail fills both from its row.
 */
using System.Runtime.Serialization;
using Miratix.Kernel.Business;
namespace Miratix.Kernel.General
{
    [DataContract]
    public class PaisInfo:CatalogInfo
    {
        
		#region Attributes
		#endregion //Attributes
		#region Contructors
		public PaisInfo() : base()
		{
			Nombre = string.Empty;
		}
		#endregion //Contructors
		#region Properties
        [DataMember]
		public string Nombre
        {
            get;
            set;
        }
        
        [DataMember]
        public string Referencia
        {
            get;
            set;
        }
        
		#endregion Properties
    }
}
