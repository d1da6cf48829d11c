/*
 * Describes one print request and sends it to a printer according to ContentType. For "url" the
 * file is fetched from Server.HostingUrl joined to FileName with "/". It is then sent as raw bytes
 * to PrinterName or, when UseAcrobatReader is set, saved to a temporary file and handed to the
 * shell "print" verb. For "base64" the Content string is decoded and sent as raw bytes. Print does
 * not throw on these paths: the outcome is left in Status ("P" or "E") and PrintError, and each
 * error is also written to the event log under the source "Print Service".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using RawPrint;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Permite la impresión de un archivo
    /// </summary>
    public class PrintJob
    {

        /// <summary>
        /// Nombre del archivo
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Formato de contenido
        /// </summary>
        public string FileExtension
        {
            get;
            set;
        }

        /// <summary>
        /// Contenido en base64
        /// </summary>
        public string Content
        {
            get;
            set;
        }

        /// <summary>
        /// Tipo de contenido
        /// </summary>
        public string ContentType
        {
            get;
            set;
        }

        /// <summary>
        /// Fecha y hora de creación
        /// </summary>
        public DateTime Created
        {
            get;
            // Only the constructor sets this, so it records when the object was created, in local
            // time.
            private set;
        }

        /// <summary>
        /// Estatus del trabajo de impresión (P: Procesado, E: Error)
        /// </summary>
        public string Status
        {
            get; set;
        }

        /// <summary>
        /// Longitud del contenido
        /// </summary>
        public long ContentLength
        {
            get;
            set;
        }

        /// <summary>
        /// Nombre de la impresora
        /// </summary>
        public string PrinterName
        {
            get;
            set;
        }

        /// <summary>
        /// Errorres ocurridos al imprimir
        /// </summary>
        public string PrintError
        {
            get;
            set;
        }

        /// <summary>
        /// Especifica si debe utilizar acrobat reader para la impresión de archivos .pdf
        /// </summary>
        public bool UseAcrobatReader
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PrintJob()
        {
            Created = DateTime.Now;
            UseAcrobatReader = false;
        }

        /// <summary>
        /// Imprime
        /// </summary>
        public void Print()
        {
            // Matching is exact and case-sensitive. Only "url" and "base64" send anything; any
            // other value, including null, leaves Status unchanged.
            switch (ContentType)
            {
                case "url":
                    PrintFile();
                    break;
                case "text":
                    break;
                case "base64":
                    PrintBase64();
                    break;
            }
            
        }

        private void PrintText()
        {
            try
            {

                StreamReader sr = new StreamReader(Server.HostingUrl + "/" + FileName);

            }
            catch (Exception ex)
            {
                Status = "E";
                PrintError = ex.Message;
                EventLog.WriteEntry("Print Service", ex.ToString());
            }
        }

        private void PrintFile()
        {
            try
            {
                if (UseAcrobatReader)
                {
                    PrintFileFromAcrobat();
                }
                else
                {
                    using (WebClient wc = new WebClient())
                    {
                        // The whole file is downloaded into memory before printing.
                        byte[] ret = wc.DownloadData(Server.HostingUrl + "/" + FileName);

                        using (MemoryStream stream = new MemoryStream(ret))
                        {

                            IPrinter printer = new Printer();
                            // The bytes reach the printer unchanged, so the file must already be
                            // in a format the printer understands. FileName is passed as the spool
                            // document name.
                            printer.PrintRawStream(PrinterName, stream, FileName, false);

                            // This line is reached only after PrintRawStream returns without
                            // throwing.
                            Status = "P";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // On the shell path, ex is the wrapper thrown by PrintFileFromAcrobat, so
                // PrintError holds the wrapper's message rather than the underlying one.
                Status = "E";
                PrintError = ex.Message;
                EventLog.WriteEntry("Print Service", ex.ToString());
            }
        }

        /// <summary>
        /// Imprime archivo PDF a través de acrobat
        /// </summary>
        private void PrintFileFromAcrobat()
        {

            try
            {
                // obtener la dirección temporal
                string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                // With FileExtension "pdf" this gives <BaseDirectory>\Temp//<new GUID>.pdf, so
                // FileExtension is expected without a leading dot. A fresh GUID for each call
                // keeps concurrent jobs from overwriting each other's file.
                string sFileName = sPath + "//" + Guid.NewGuid().ToString() + "." + FileExtension;

                // verificar si existe directorio temporal, si no, crearlo
                if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);

                using (WebClient wc = new WebClient())
                {
                    // The file has to be on disk because the shell print verb works on a path, not
                    // on a stream.
                    wc.DownloadFile(Server.HostingUrl + "/" + FileName, sFileName);
                }

                // ejecutar el programa
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    Verb = "print",
                    CreateNoWindow = true,
                    FileName = sFileName,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process p = new Process();
                p.StartInfo = psi;
                // The "print" verb asks the program associated with the file's extension to print
                // it.
                p.Start();
                // WaitForInputIdle throws if the started process has no graphical interface; that
                // error lands in the catch below.
                p.WaitForInputIdle();
                // The half-second pause gives the program time to hand the document to the spooler
                // before it is closed. If CloseMainWindow returns false, no main window took the
                // close request, so the process is killed.
                Thread.Sleep(500);
                if (false == p.CloseMainWindow())
                {
                    p.Kill();
                }

            }
            catch(Exception ex)
            {
                throw new Exception("Error al imprimir el archivo PDF a través de Acrobat", ex);
            }

        }

        private void PrintBase64()
        {
            try
            {
                // Invalid base64 throws a FormatException here, which the catch records as Status
                // "E".
                byte[] fileData = Convert.FromBase64String(Content);

                using (MemoryStream stream = new MemoryStream(fileData))
                {

                    IPrinter printer = new Printer();
                    printer.PrintRawStream(PrinterName, stream, FileName, false);

                    Status = "P";
                }

            }
            catch (Exception ex)
            {
                Status = "E";
                PrintError = ex.Message;
                EventLog.WriteEntry("Print Service", ex.ToString());
            }

        }

    }
}
