using Miratix.Kernel.BPM;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Represents a document container node.
    /// </summary>
    public class ContainerNode
    {
        /// <summary>
		/// Initializes a new instance of 'ContainerNode'.
		/// </summary>
		public ContainerNode()
        {
            // Children starts empty rather than null, so tree walkers can iterate it without a
            // null check.
            this.Children = new List<ContainerNode>();
        }

        /// <summary>
        /// Gets or sets the container information.
        /// </summary>
        public ContenedorInfo Info { get; set; }
        /// <summary>
        /// Gets or sets children nodes.
        /// </summary>
        public List<ContainerNode> Children { get; internal set; }
    }
}
