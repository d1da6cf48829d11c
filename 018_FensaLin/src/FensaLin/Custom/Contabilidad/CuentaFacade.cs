/*
 * Runs the account-import stored procedure for one company id on a new connection with no
 * transaction. Any failure is wrapped in a BusinessException, and the connection is closed
 * afterwards whether the import succeeds or fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Miratix.Kernel;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Custom;

namespace FensaLin.Custom.Contabilidad
{
    public class CuentaFacade : Miratix.Kernel.Facade
    {
        public void ImportarCuentas(int IdEmpresa)
        {
            try
            {
                base.Connection = DataServices.OpenConnection();
                StoredProcedure sp = new StoredProcedure("Accounting", "CuentasImportarZALTEZA", base.Connection);
                sp.CommandTimeOut = 0;

                sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                sp.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Problemas al importar las cuentas", ex); }
            finally { base.Connection.Close(); }
        }
    }
}
