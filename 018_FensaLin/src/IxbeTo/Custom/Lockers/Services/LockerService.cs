/*
 * Catalog service for lockers, bound to "Lockers" under "fensalin", that adds three locker fields
 * to the base read and update. GetDetail lets the base load the row into ItemInfo and then copies
 * the extra columns. Update attaches the extra parameters to SPUpdate before the base runs it.
 */
using System;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Business.IxbeTo.Custom;

namespace IxbeTo.Custom.Lockers.Services
{
    public class LockerService : CatalogService<LockerInfo>
    {
        #region Constructores

        public LockerService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("fensalin", "Lockers", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public LockerService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public LockerService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Used by LockerFacade. Chains down to a Guid.Empty session with no connection and no
        /// transaction.
        /// </summary>
        internal LockerService()
            : this(Guid.Empty)
        { }

        #endregion

        #region Metodos sobreescritos

        public override void GetDetail(int idLocker, LockerInfo locker, bool checkStatus)
        {
            base.GetDetail(idLocker, locker, checkStatus);
            // These direct casts need each column to hold a non-null value of exactly this type; a
            // database null makes the cast throw.
            locker.Estatus = (bool)ItemInfo["Estatus"];
            locker.CantLlaves = (int)ItemInfo["CantLlaves"];
            locker.AdeudoLlaves = (bool)ItemInfo["AdeudoLlaves"];
        }

        public override LockerInfo Update(LockerInfo locker)
        {
            // These must be added before base.Update, which executes SPUpdate with its parameters.
            SPUpdate.Parameters.Add("@Estatus", DbType.Boolean).Value = locker.Estatus;
            SPUpdate.Parameters.Add("@CantLlaves", DbType.Int32).Value = locker.CantLlaves;
            SPUpdate.Parameters.Add("@AdeudoLlaves", DbType.Boolean).Value = locker.AdeudoLlaves;

            return base.Update(locker);
        }

        protected override bool ValidateInfo(LockerInfo locker)
        {
            return base.ValidateInfo(locker);
        }

        public override LockerInfo Create()
        {
            return new LockerInfo();
        }

        #endregion
    }
}
