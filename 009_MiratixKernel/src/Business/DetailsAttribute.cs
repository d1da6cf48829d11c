/*
 * Marks properties with a text name that reflection can read back.
 */
using System;

namespace Miratix.Kernel.Business
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DetailsAttribute : Attribute
    {
        public string Name { get; set; }
        public DetailsAttribute(string name)
        {
            Name = name;
        }
        /// <summary>
        /// Chains to the named constructor, so Name is empty, not null.
        /// </summary>
        public DetailsAttribute() :this(string.Empty)
        {
        }
    }
}
