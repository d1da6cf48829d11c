/*
 * Carries one Caja record: name, default chequera id, account id and a DataTable of linked
 * chequeras that CajaService fills on load and reads on save.
 */
using System;


using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Tesoreria
{
    [Serializable]
    public class CajaInfo : CatalogInfo
    {

        public string Nombre
        {
            get;
            set;
        }

        public int IdChequeraDefault
        {
            get;
            set;
        }

        public int IdCuenta
        {
            get;
            set;
        }

        public DataTable CajasChequeras
        {
            get;
            internal set;
        }

        public CajaInfo()
        {
            Nombre = string.Empty;
            // The empty table lets CajaService.Update loop over a new Caja's rows without a null
            // check.
            CajasChequeras = new DataTable();
        }
    }
}
