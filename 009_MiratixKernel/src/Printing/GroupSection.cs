using System;
namespace Miratix.Kernel.Printing 
{

    /// <summary>
    /// Sección de grupo
    /// </summary>
    public class GroupSection : ReportSection
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public GroupSection(string name) : base(name)
        {
            // An empty field means no grouping columns; the group split would then yield a single
            // empty name.
            Field = String.Empty;
        }

        /// <summary>
        /// Campo para el grupo
        /// </summary>
        public string Field
        {
            get;
            set;
        }
    }
}
