/*
 * Builds the print file for a batch of cheque payments. Execute deserializes the payment ids and
 * the print batch id and gets the printable text for all payments in one call. It takes the print
 * format from the chequebook of the first payment and adds one spooler entry per payment with that
 * format. It then writes the text to a temporary file on the file server and attaches that file to
 * the print batch. Enqueue throws, so this class does not queue jobs of its own.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Miratix.Business.Tesoreria
{
    public class JobImprimirCheques : IQueueable
    {
        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {

            try
            {
                this.Connection = connection;
                this.Transaction = transaction;
                this.Session = job.Session;
                string cheque = "";
                int formato = 0;
                // Parameters needs idPagos and the inherited IdLoteImpresion. If idPagos is empty,
                // idPagos[0] below throws, and the catch wraps that error.
                Parameters parameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);

                PagoService serviciopago = new PagoService(this.Session.SessionID, this.Connection, this.Transaction);
                // The whole batch of cheques becomes a single text, which is later written to one
                // file.
                cheque = serviciopago.TextoCheques(parameters.idPagos);

                Kernel.Printing.SpoolerService spoolerservice;
                Kernel.Printing.SpoolerInfo spoolerinfo;
                PagoInfo pagoinfo;
                ChequeraService chequeraservice = new ChequeraService(this.Session.SessionID, this.Connection, this.Transaction);
                ChequeraInfo chequera = new ChequeraInfo();

                serviciopago = new PagoService(this.Session.SessionID, this.Connection, this.Transaction);
                pagoinfo = new PagoInfo();
                pagoinfo = serviciopago.GetDetail(parameters.idPagos[0]);
                chequeraservice.GetDetail(pagoinfo.IdChequera, chequera);
                // Only the first payment's chequebook is checked, so every spooler entry gets that
                // chequebook's format, even when other payments use another chequebook.
                formato = chequera.IdFormato;

                foreach (string pago in parameters.idPagos)
                {
                    spoolerservice = new Kernel.Printing.SpoolerService(this.Session.SessionID, this.Connection, this.Transaction);
                    spoolerinfo = new Kernel.Printing.SpoolerInfo();

                    serviciopago = new PagoService(this.Session.SessionID, this.Connection, this.Transaction);
                    pagoinfo = new PagoInfo();
                    pagoinfo = serviciopago.GetDetail(pago);

                    // Each entry keeps no content of its own and points to its payment through its
                    // Identity and FechaSys.
                    spoolerinfo.Contenido = "";
                    spoolerinfo.Referencia = pagoinfo.Identity;
                    spoolerinfo.FechaReferencia = pagoinfo.FechaSys;
                    spoolerinfo.IdFormato = formato;
                    spoolerinfo.Observaciones = "Impresión de cheque";
                    spoolerservice.Update(spoolerinfo);
                }

                Guid guid = default(Guid);
                guid = Guid.NewGuid();

                TextWriter archivo = null;
                // A new Guid for the file name keeps concurrent jobs from writing to the same
                // temporary file.
                archivo = File.CreateText(FileServerPath.ToString() + "/" + "_temp_" + "/" + guid + Convert.ToString('.') + "txt");
                archivo.Write(cheque);
                archivo.Close();

                FileLink filelink = new FileLink();
                // The link stores the path relative to FileServerPath, with a backslash, and not
                // the absolute path used to write the file.
                filelink.Uri = "_temp_" + "\\" + guid + Convert.ToString('.') + "txt";
                filelink.FileName = guid + ".txt";

                LoteImpresionService loteimprimirservice = new LoteImpresionService(this.Session.SessionID, this.Connection, this.Transaction);

                List<string> t = new List<string>();
                t.Add(filelink.Uri);
                loteimprimirservice.SetFiles(parameters.IdLoteImpresion, t);

            }
            catch (Exception ex)
            {
                // Every failure is wrapped here, even a BusinessException thrown by the services.
                throw new BusinessException("Error al generar el archivo de impresión de los cheques", ex);
            }

        }
        /// <summary>
        /// Carries the payment ids on top of the print batch fields inherited from
        /// LoteImpresionParameters.
        /// </summary>
        public class Parameters : LoteImpresionParameters
        {
            public List<string> idPagos
            {
                get;
                set;
            }
        }
    }
}
