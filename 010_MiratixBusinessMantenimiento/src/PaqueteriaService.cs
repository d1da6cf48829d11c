/*
 * Manages nodes of the Paqueterias table in the Maintenance schema as a hierarchy.
 * Create(idParent, idCompany) builds a child node named "Nuevo nodo" under the given parent and
 * saves it at once, so the caller gets back a node that has already gone through Update. GetDetail
 * and MapData both copy IdSoftware and Descripcion from ItemInfo after their base calls, and
 * Update binds those two columns on SPUpdate before the base save.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
    public class PaqueteriaService : HierarchyService<PaqueteriaInfo>
    {
        #region Constructores

        internal PaqueteriaService() : this(Guid.Empty)
        {
        }

        public PaqueteriaService(Guid sessionID) : this(sessionID, null)
        {
        }

        public PaqueteriaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// The shorter constructors chain here, e.g. PaqueteriaService(id) becomes (id, null,
        /// null); the base is given schema Maintenance and table Paqueterias.
        /// </summary>
        public PaqueteriaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Paqueterias", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        #endregion Constructores

        #region Métodos y Funciones

        public override PaqueteriaInfo Create()
        {
            return new PaqueteriaInfo();
        }

        public override PaqueteriaInfo Create(int idParent, int idCompany)
        {
            try
            {
                // Only the parent, the placeholder name and the company are set, so IdSoftware and
                // Descripcion are saved with whatever a new PaqueteriaInfo holds.
                var paqueteria = new PaqueteriaInfo
                {
                    IdPadre = idParent,
                    Nombre = "Nuevo nodo",
                    IdCompany = idCompany
                };

                // The save goes through a separate PaqueteriaService on the same SessionID,
                // Connection and Transaction, and its result replaces the local object so the
                // returned node is the saved one.
                var paqueteriaService = new PaqueteriaService(SessionID, Connection, Transaction);
                paqueteria = paqueteriaService.Update(paqueteria);

                return paqueteria;
            }
            catch (Exception ex)
            {
                // Any failure, the save included, reaches the caller as a BusinessException with
                // the original inside.
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Paqueteria)", ex);
            }
        }

        public override void GetDetail(int itemID, PaqueteriaInfo paqueteria, bool checkStatus)
        {
            base.GetDetail(itemID, paqueteria, checkStatus);

            paqueteria.IdSoftware = (int)ItemInfo["IdSoftware"];
            paqueteria.Descripcion = ItemInfo["Descripcion"].ToString();
        }

        protected override void MapData(PaqueteriaInfo paqueteria)
        {
            // Maps the same two columns as GetDetail; the two methods read identical fields and
            // are kept matching.
            base.MapData(paqueteria);

            paqueteria.IdSoftware = (int)ItemInfo["IdSoftware"];
            paqueteria.Descripcion = ItemInfo["Descripcion"].ToString();
        }

        public override PaqueteriaInfo Update(PaqueteriaInfo paqueteria)
        {
            SPUpdate.Parameters.Add("@IdSoftware", DbType.Int32).Value = paqueteria.IdSoftware;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = paqueteria.Descripcion;

            return base.Update(paqueteria);
        }

        #endregion Métodos y Funciones
    }
}
