/*
 * Models an access entry for a branch that can be applied or cancelled, granted either to one user
 * or to one group. Each subclass reports its own id through GetIdentity, so callers should hold an
 * AccessUser or AccessGroup rather than the base type.
 */
using System;

namespace Miratix.Kernel.Business
{
    public class AccessStep : TrackableItem
    {
        public int ID { get; set; }

        public int IdBranch { get; set; }

        public bool Apply { get; set; }

        public bool Cancel { get; set; }

        /// <summary>
        /// The base version throws; AccessUser overrides it to return IdUser and AccessGroup to
        /// return IdGroup.
        /// </summary>
        public virtual int GetIdentity()
        {
            throw new Exception("Metho not implemented");
        }
    }

    public class AccessUser : AccessStep
    {
        public int IdUser { get; set; }
        public Miratix.Kernel.Security.UsuarioInfo User { get; set; }
        public string Branch { get; set; }

        public AccessUser() 
        {
            this.Branch = String.Empty;
        }

        public override int GetIdentity()
        {
            return IdUser;
        }
    }

    public class AccessGroup : AccessStep
    {
        public int IdGroup { get; set; }
        public Miratix.Kernel.Security.GrupoInfo Group { get; set; }

        public override int GetIdentity()
        {
            return IdGroup;
        }
    }

}
