/*
 * Handles job positions as nodes of the "RH"/"Puestos" hierarchy and adds a department, an account
 * and a job-risk ID to what the base hierarchy handles. The constructors chain to the
 * three-argument form, which stores the connection and transaction. The shorter forms leave those
 * null, and the parameterless form uses an empty session. GetDetail reads the three extra fields
 * after the base load, and Update adds them as SPUpdate parameters before the base update runs.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Nodos de la jerarquía "RH"/"Puestos"; cada puesto guarda su departamento, su cuenta y su
    /// riesgo de puesto. Trabaja sobre la conexión y transacción recibidas en el constructor.
    /// </summary>
    public class PuestoService : HierarchyService<PuestoInfo>
    {
        #region Constructors
        internal PuestoService()
            : this(System.Guid.Empty)
        { }

        public PuestoService(System.Guid sessionID)
            : this(sessionID, null)
        { }

        public PuestoService(System.Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public PuestoService(System.Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "Puestos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        public override PuestoInfo Create()
        {
            return new PuestoInfo();
        }

        /// <summary>
        /// Crea y guarda de inmediato un nodo hijo con el nombre "Nuevo nodo".
        /// </summary>
        public override PuestoInfo Create(int idParent, int idCompany)
        {
            try
            {
                PuestoInfo info = new PuestoInfo();
                info.IdPadre = idParent;
                info.Nombre = "Nuevo nodo";
                info.IdCompany = idCompany;
                // A second service on the same connection and transaction does the save, so the
                // new node is written within the caller's transaction.
                PuestoService ps = new PuestoService(SessionID, this.Connection, this.Transaction);
                // The returned info replaces the local one; department, account and risk keep
                // whatever values a new PuestoInfo has.
                info = ps.Update(info);
                return info;
            }
            catch (Exception ex)
            {
                // Every failure is wrapped with this message, and the original exception is kept
                // as the inner exception.
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Puesto)", ex);
            }
        }

        public override void GetDetail(int itemID, PuestoInfo puesto, bool checkStatus)
        {
            base.GetDetail(itemID, puesto, checkStatus);

            // Relies on base.GetDetail having filled ItemInfo first; each column is unboxed as
            // int, so a null or non-integer value throws InvalidCastException.
            puesto.IdDepartamento = (int)this.ItemInfo["IdDepartamento"];
            puesto.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            puesto.IdRiesgoPuesto = (int)this.ItemInfo["IdRiesgoPuesto"];
        }

        public override PuestoInfo Update(PuestoInfo puesto)
        {
            // These parameters must be on SPUpdate before base.Update executes it, so they are
            // added first.
            this.SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = puesto.IdDepartamento;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = puesto.IdCuenta;
            this.SPUpdate.Parameters.Add("@IdRiesgoPuesto", DbType.Int32).Value = puesto.IdRiesgoPuesto;
            return base.Update(puesto);
        }
    }
}
