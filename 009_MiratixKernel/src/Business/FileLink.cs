/*
 * Holds the address, file name and content type needed to present a linked file.
 */
using System;

namespace Miratix.Kernel.Business
{
    public class FileLink
    {
        public string Uri { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }
}
