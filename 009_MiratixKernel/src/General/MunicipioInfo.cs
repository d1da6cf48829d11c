/*
 * Data-contract record for a Municipio with Nombre, Referencia and IdEstado. It also holds an
 * EstadoInfo that MunicipioService.GetDetail fills in place, which in turn holds its own PaisInfo.
 */
using System.Runtime.Serialization;
using Miratix.Kernel.Business;
namespace Miratix.Kernel.General
{
    [DataContract]
    public class MunicipioInfo:CatalogInfo
    {
        /// <summary>
        /// Internal so this assembly can reach the EstadoInfo behind the Estado getter, whose
        /// setter is private.
        /// </summary>
        internal EstadoInfo _Estado;
        #region Attributes
        #endregion //Attributes
        #region Contructors
        public MunicipioInfo() : base()
		{
            // Created once and filled in place by GetDetail, since Estado has no public setter.
            _Estado = new EstadoInfo();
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
        public int IdEstado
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

        [DataMember]
        public EstadoInfo Estado
        {
            get
            {
                return this._Estado;
            }
            private set
            {
                this._Estado = value;
            }
        }
        
        #endregion Properties
    }
}
