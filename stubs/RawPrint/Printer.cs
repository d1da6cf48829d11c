// Sustituto de RawPrint (envío de bytes en crudo al spooler de Windows, no servido): escribe los bytes de cada
// trabajo a un archivo en la carpeta Print bajo la carpeta de datos del servidor (Miratix.Kernel.Server.ApplicationDataFolder),
// un subdirectorio por impresora.
using System;
using System.IO;

namespace RawPrint
{
    public interface IPrinter
    {
        void PrintRawStream(string printerName, Stream stream, string documentName, bool paused);
    }

    public class Printer : IPrinter
    {
        public void PrintRawStream(string printerName, Stream stream, string documentName, bool paused)
        {
            string folder = Path.Combine(DataFolder(), "Print", Sanitize(printerName));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Sanitize(documentName));
            using (FileStream fs = new FileStream(file, FileMode.CreateNew))
            {
                stream.CopyTo(fs);
            }
        }

        // La carpeta de datos del servidor la fija Server.Initialize; este ensamblado no puede referenciar el kernel.
        private static string DataFolder()
        {
            Type server = Type.GetType("Miratix.Kernel.Server, Miratix.Kernel");
            string folder = server?.GetProperty("ApplicationDataFolder")?.GetValue(null) as string;
            return String.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
        }

        private static string Sanitize(string name)
        {
            name = Path.GetFileName((name ?? String.Empty).Replace('\\', '/'));
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Length == 0 ? "default" : name;
        }
    }
}
