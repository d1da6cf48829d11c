/*
 * Reads and saves owners kept in the Propietarios table, each linked to a contact record handled
 * by PersonaService. LoadList runs fxPropietariosCBO for one branch and maps the rows to
 * PropietarioItem. GetDetail reads the owner's columns and loads the linked Persona only when
 * IdContacto is positive. Update copies the owner's name onto the Persona, saves the Persona,
 * stores its Identity as IdContacto and then binds both owner columns before the base save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
    public class PropietarioService : CatalogService<PropietarioInfo>
    {
        #region Funciones de Negocio
        /// <summary>
        /// Obtiene la lista de propietarios
        /// </summary>
        public List<PropietarioItem> LoadList(int idSucursal)
        {
            // Starts empty and is replaced by the mapped rows on success; any failure throws, so
            // this initial list is never returned.
            var listPropietario = new List<PropietarioItem>();
            try
            {
                var dtPropietario = new DataTable();

                var fPropietario = new FunctionSQL("Maintenance", "fxPropietariosCBO", Connection, Transaction);
                fPropietario.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                fPropietario.Fill(dtPropietario);

                listPropietario = dtPropietario.ToList<PropietarioItem>();
            }
            catch (Exception ex)
            {
                // Wraps any exception from the query or the mapping in a BusinessException that
                // keeps the original inside.
                throw new BusinessException("Error al obtener la lista de propietarios.", ex);
            }

            return listPropietario;
        }
        #endregion Funciones de Negocio

        #region Constructores
        /// <summary>
        /// The shorter constructors chain here, e.g. PropietarioService(id) becomes (id, null,
        /// null); the base is given schema Maintenance and table Propietarios.
        /// </summary>
        public PropietarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Propietarios", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PropietarioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public PropietarioService(Guid sessionID) : this(sessionID, null){}

        internal PropietarioService() : this(Guid.Empty){}
        #endregion Constructores
        
        #region Métodos y Funciones

        public override void GetDetail(int idPropietario, PropietarioInfo propietario, bool checkStatus)
        {
            base.GetDetail(idPropietario, propietario, checkStatus);

            propietario.Nombre = ItemInfo["Nombre"].ToString();
            propietario.IdContacto = (int)ItemInfo["IdContacto"];

            // An IdContacto of 0 or less skips the PersonaService read and leaves
            // propietario.Persona as it was.
            if (propietario.IdContacto > 0)
            {
                var contacto = new PersonaService(SessionID, Connection, Transaction);
                contacto.GetDetail(propietario.IdContacto, propietario.Persona, false);
            }
        }

        public override PropietarioInfo Update(PropietarioInfo propietario)
        {
            // The owner's name is copied onto the Persona first, so the contact saved below
            // carries the same Nombre as the owner.
            propietario.Persona.Nombre = propietario.Nombre;

            // The Persona is saved on every Update, with no check on IdContacto, and its returned
            // Identity becomes the owner's IdContacto, e.g. a contact saved as 12 is bound as
            // @IdContacto 12.
            var contacto = new PersonaService(SessionID, Connection, Transaction);
            var contactoInfo = contacto.Update(propietario.Persona);
            propietario.IdContacto = contactoInfo.Identity;

            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = propietario.Nombre;
            // Bound after the contact save so the value is the Identity returned above, not
            // whatever IdContacto held on entry.
            SPUpdate.Parameters.Add("@IdContacto", DbType.Int32).Value = propietario.IdContacto;

            return base.Update(propietario);
        }

        protected override bool ValidateInfo(PropietarioInfo propietario)
        {
            return base.ValidateInfo(propietario);
        }

        public override PropietarioInfo Create()
        {
            return new PropietarioInfo();
        }

        #endregion Métodos y Funciones
    }
}
