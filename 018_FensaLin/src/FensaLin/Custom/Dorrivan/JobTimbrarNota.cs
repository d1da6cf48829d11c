/*
 * Stamps orders through the shared base routine with anticipada set to false.
 */
using System.Data;
using Miratix.Kernel.Queue;
namespace FensaLin.Custom.Dorrivan
{
    public class JobTimbrarNota : JobTimbar
    {
        //-- Ejecutar job
        public override void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            //-- Procesar timbres de pedidos
            TimbrarPedido(job, connection, transaction,false);
        }
    }
}
