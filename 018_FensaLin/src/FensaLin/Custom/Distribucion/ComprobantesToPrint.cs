/*
 * Loads receipt rows for one collection date by running one of two SQL table functions, chosen by
 * the connection name passed in. It opens a connection, fills a DataTable from the function and
 * maps each row to a comprobantePrint.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Queue;
using Miratix.Business.Distribucion;
using Newtonsoft.Json.Linq;

namespace FensaLin.Custom.Distribucion
{
    public class ComprobantesToPrint
    {
        /// <summary>
        /// Any failure while opening, querying or mapping is rethrown as a BusinessException with
        /// the original as inner exception. In both cases the finally block hands the connection to
        /// DataServices.CloseConnection, so the caller never owns it.
        /// </summary>
        public List<comprobantePrint> ComprobantesList(Guid sessionID, DateTime FechaCobro, string conexion)
        {
            List < comprobantePrint > blocks = null;
            IDbConnection connection = null;

            try
            {
                DataTable pedidos = new DataTable();
                connection = DataServices.OpenConnection();
                FunctionSQL function;
                // Only an exact, case-sensitive "ZALTEZA" selects fxComprobantesDorrivan. Any other
                // value, including null, selects the Prestadora function.
                if (conexion == "ZALTEZA")
                {
                    function = new FunctionSQL("Distribution", "fxComprobantesDorrivan", connection);
                }
                else
                {
                    function = new FunctionSQL("Distribution", "fxComprobantesDorrivanPrestadora", connection);
                }
                // DbType.DateTime keeps the time of day, so FechaCobro reaches the function
                // exactly as the caller built it.
                function.Parameters.Add("@FechaCobro", DbType.DateTime).Value = FechaCobro;
                function.Fill(pedidos);
                blocks = DataTableUtils.ToList<comprobantePrint>(pedidos);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el listado de comprobantes", ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
            // blocks is null only when an exception occurred, and in that case the method has
            // already thrown instead of reaching this return.
            return blocks;
        }

    }
}
