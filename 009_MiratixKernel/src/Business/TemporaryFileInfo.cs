/*
 * Describes a temporary file held in memory: its id, content type, extension and raw bytes, plus
 * the URI and path assigned to it.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Kernel.Business
{
    public class TemporaryFileInfo
    {
        [JsonProperty]
        public System.Guid ID { get; internal set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public Byte[] Content { get; set; }

        [JsonProperty]
        public string FileUri { get; internal set; }

        [JsonProperty]
        public string FilePath { get; internal set; }

        /// <summary>
        /// ID starts as Guid.Empty; FilePath, ContentType and Content are left null.
        /// </summary>
        public TemporaryFileInfo()
        {
            this.ID = Guid.Empty;

            this.FileUri = String.Empty;
            this.Extension = String.Empty;
        }
    }
}
