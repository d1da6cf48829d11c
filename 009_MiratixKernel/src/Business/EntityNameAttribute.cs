/*
 * Marks a property with a required name; Name stays settable after construction.
 */
using System;

namespace Miratix.Kernel.Business
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityNameAttribute : Attribute
    {
        public string Name { get; set; }
        public EntityNameAttribute(string name)
        {
            Name = name;
        }
    }
}
