/*
 * Stamps orders through the shared base routine with anticipada set to true.
 */
using System.Data;
using Miratix.Kernel.Queue;

namespace FensaLin.Custom.Dorrivan
{
    public class JobTimbrarPedido : JobTimbar
    {
        //-- Ejecutar job
        public override void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            //-- Procesar timbres de pedidos
            TimbrarPedido(job, connection, transaction,true);
        }
    }
}
