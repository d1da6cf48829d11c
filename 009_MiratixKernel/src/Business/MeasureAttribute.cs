/*
 * Marks a property as a measure, optionally named.
 */
using System;

namespace Miratix.Kernel.Business
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MeasureAttribute : Attribute
    {
        public string Name { get; set; }
        /// <summary>
        /// Unlike DetailsAttribute, this leaves Name null.
        /// </summary>
        public MeasureAttribute()
        {
        }
        public MeasureAttribute(string name)
        {
            Name = name;
        }
    }
}
