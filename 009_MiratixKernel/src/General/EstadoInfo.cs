/*
 * Data-contract record for an Estado: its Nombre, Referencia and IdPais, plus a PaisInfo object
 * that EstadoService.GetDetail fills through the Pais getter.
 */
using System.Runtime.Serialization;
using Miratix.Kernel.Business;
namespace Miratix.Kernel.General
{
    [DataContract]
    public class EstadoInfo:CatalogInfo
    {
        /// <summary>
        /// Internal so code in this assembly can reach the PaisInfo directly; the Pais property
        /// setter is private.
        /// </summary>
        internal PaisInfo _Pais;
		#region Attributes
		#endregion //Attributes
		#region Contructors
		public EstadoInfo() : base()
		{
            // The country object is created here and replaced only on deserialization, so GetDetail
            // can fill it in place.
            _Pais  = new PaisInfo();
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
        public int IdPais
        {
            get;
            set;
        }
        /// <summary>
        /// The getter hands out the same PaisInfo each time, so callers outside this class can
        /// change its contents but cannot replace it.
        /// </summary>
        [DataMember]
        public PaisInfo Pais
        {
            get
            {
                return this._Pais;
            }
            private set
            {
                this._Pais = value;
            }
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
