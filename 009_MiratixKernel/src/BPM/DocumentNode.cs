using Miratix.Kernel.Business;
using Miratix.Kernel.BPM;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Represents a document node.
    /// </summary>
    public class DocumentNode
    {
        /// <summary>
		/// Initializes a new instance of 'DocumentNode'.
		/// </summary>
		public DocumentNode()
        {
            // Children starts empty so leaf nodes need no null handling.
            this.Children = new List<DocumentNode>();
        }

        /// <summary>
        /// Gets or sets the field information.
        /// </summary>
        public CampoInfo FieldInfo { get; set; }
        /// <summary>
        /// Gets or sets the field value.
        /// </summary>
        public IFieldValue FieldValue { get; set; }
        /// <summary>
        /// Gets or sets child nodes.
        /// </summary>
        public List<DocumentNode> Children { get; internal set; }
    }
}
