/*
 * Manages software contact records under "SoftwaresContactos", each pointing at a person record
 * kept by PersonaService. GetDetail loads the contact's own columns and then, when IdContacto is
 * positive, the linked person. Update saves the person first, after copying the contact's Nombre
 * onto it, and uses the returned Identity as IdContacto before the base save.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
    public class SoftwareContactoService : CatalogService<SoftwareContactoInfo>
    {
        #region Constructores

        public SoftwareContactoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "SoftwaresContactos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SoftwareContactoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SoftwareContactoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal SoftwareContactoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, SoftwareContacto>

        public override void GetDetail(int idSoftwareContacto, SoftwareContactoInfo softwareContacto, bool checkStatus)
        {
            base.GetDetail(idSoftwareContacto, softwareContacto, checkStatus);

            softwareContacto.Nombre = ItemInfo["Nombre"].ToString();
            // Both ids are unboxed as int, so the columns must not be DBNull.
            softwareContacto.IdContacto = (int)ItemInfo["IdContacto"];
            softwareContacto.IdSoftware = (int)ItemInfo["IdSoftware"];

            // An IdContacto of 0 or below means no linked person, so the nested Persona is left as
            // it was. For example, IdContacto 0 skips PersonaService entirely.
            if (softwareContacto.IdContacto > 0)
            {
                PersonaService personaService = new PersonaService(SessionID, Connection, Transaction);
                personaService.GetDetail(softwareContacto.IdContacto, softwareContacto.Persona, false);
            }
        }

        #endregion

        #region Miembros de IRequestHandler<SoftwareContacto, SoftwareContacto>

        public override SoftwareContactoInfo Update(SoftwareContactoInfo softwareContacto)
        {
            // Nombre is copied to the person so both records carry the same name. The person is
            // saved even when IdContacto was 0, so every contact saved here ends up pointing at
            // the Identity returned for that person.
            softwareContacto.Persona.Nombre = softwareContacto.Nombre;
            PersonaService personaService = new PersonaService(SessionID, Connection, Transaction);
            PersonaInfo persona = personaService.Update(softwareContacto.Persona);
            softwareContacto.IdContacto = persona.Identity;

            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = softwareContacto.Nombre;
            SPUpdate.Parameters.Add("@IdContacto", DbType.Int32).Value = softwareContacto.IdContacto;
            SPUpdate.Parameters.Add("@IdSoftware", DbType.Int32).Value = softwareContacto.IdSoftware;

            return base.Update(softwareContacto);
        }

        protected override bool ValidateInfo(SoftwareContactoInfo softwareContacto)
        {
            return base.ValidateInfo(softwareContacto);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, SoftwareContacto>

        public override SoftwareContactoInfo Create()
        {
            return new SoftwareContactoInfo();
        }

        #endregion
    }
}
