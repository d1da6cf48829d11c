// Sustituto de Chilkat.Zip / Chilkat.ZipEntry (librería Chilkat, no servida) sobre System.IO.Compression.
// Sólo los miembros que llama Miratix.Kernel.Business.FileService. UnlockComponent es una comprobación de licencia:
// siempre contesta false (no hay clave).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Chilkat
{
    public class Zip
    {
        private ZipArchive archive;

        public string LastErrorText { get; private set; } = String.Empty;

        /// <summary>
        /// Licencia del componente: sin código de desbloqueo válido, siempre false.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            this.LastErrorText = "Código de desbloqueo no válido.";
            return false;
        }

        public bool OpenFromMemory(byte[] data)
        {
            try
            {
                this.archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                return true;
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is ArgumentException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Primera entrada cuyo nombre coincide con el patrón (comodines * y ?), o null.
        /// </summary>
        public ZipEntry FirstMatchingEntry(string pattern)
        {
            return ZipEntry.Find(this.archive, pattern, 0);
        }

        private string newZipPath;
        private readonly List<KeyValuePair<string, byte[]>> newEntries = new List<KeyValuePair<string, byte[]>>();

        /// <summary>
        /// Sin efecto: las entradas agregadas con AppendData ya llevan sólo su nombre.
        /// </summary>
        public bool DiscardPaths { get; set; }

        /// <summary>
        /// Empieza un zip nuevo (en memoria) que WriteZipAndClose escribe en la ruta dada.
        /// </summary>
        public bool NewZip(string zipPath)
        {
            this.newZipPath = zipPath;
            this.newEntries.Clear();
            return true;
        }

        public bool AppendData(string fileName, byte[] data)
        {
            // The array is kept by reference until WriteZipAndClose, so changing it before then
            // changes the written entry, whereas Chilkat takes its own copy of the bytes when
            // AppendData is called.
            this.newEntries.Add(new KeyValuePair<string, byte[]>(fileName, data));
            return true;
        }

        public bool WriteZipAndClose()
        {
            try
            {
                using (FileStream fs = new FileStream(this.newZipPath, FileMode.Create))
                using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    foreach (KeyValuePair<string, byte[]> entry in this.newEntries)
                    {
                        using (Stream s = zip.CreateEntry(entry.Key).Open())
                            s.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
                this.newEntries.Clear();
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                this.LastErrorText = ex.Message;
                return false;
            }
        }

        public void CloseZip()
        {
            if (this.archive != null)
                this.archive.Dispose();
            this.archive = null;
        }
    }

    public class ZipEntry
    {
        private readonly ZipArchive archive;
        private readonly int index;

        private ZipEntry(ZipArchive archive, int index)
        {
            this.archive = archive;
            this.index = index;
        }

        public string FileName
        {
            get { return this.archive.Entries[this.index].FullName; }
        }

        public byte[] Inflate()
        {
            using (Stream s = this.archive.Entries[this.index].Open())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public ZipEntry NextMatchingEntry(string pattern)
        {
            return Find(this.archive, pattern, this.index + 1);
        }

        internal static ZipEntry Find(ZipArchive archive, string pattern, int start)
        {
            Regex regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            for (int i = start; i < archive.Entries.Count; i++)
            {
                if (regex.IsMatch(archive.Entries[i].FullName))
                    return new ZipEntry(archive, i);
            }
            return null;
        }
    }
}
