/*
 * Defines an attribute that tags classes or properties with a settable name string.
 */
namespace Miratix.Business.Contabilidad {
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class AccountAttribute : Attribute {
        public string Name { get; set; }

        public AccountAttribute(string name) {
            this.Name = name;
        }

        /// <summary>
        /// Chains to the named constructor, so Name starts empty rather than null.
        /// </summary>
        public AccountAttribute() : this(string.Empty) { }
    }
}
