/*
 * Manages the DispositivosNixtla catalog in the RH schema and the data linked to a device. The
 * catalog part adds Nombre, IMEI and CodigoEmpleado to the base load and save. Extra methods look
 * up a device ID from an IMEI and employee code, record a dated position for a device, and return
 * its stored positions as a table. All of them share the service's connection and transaction.
 */
using System.Data.SqlClient;
using Miratix.Kernel.Business;
using System;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.RH
{
    public class DispositivoNixtlaService : CatalogService<DispositivoNixtlaInfo>
    {
        /// <summary>
        /// Catalog identity is schema "RH", table "DispositivosNixtla". The shorter constructors
        /// chain here, passing null for whatever they omit.
        /// </summary>
        public DispositivoNixtlaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "DispositivosNixtla", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public DispositivoNixtlaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public DispositivoNixtlaService(Guid sessionID) : this(sessionID, null)
        {

        }

        internal DispositivoNixtlaService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idDispositivoNixtla, DispositivoNixtlaInfo dispositivoNixtla, bool checkStatus)
        {
            base.GetDetail(idDispositivoNixtla, dispositivoNixtla, checkStatus);
            dispositivoNixtla.Nombre = ItemInfo["Nombre"].ToString();
            dispositivoNixtla.IMEI = ItemInfo["IMEI"].ToString();
            dispositivoNixtla.CodigoEmpleado = ItemInfo["CodigoEmpleado"].ToString();
        }

        public override DispositivoNixtlaInfo Update(DispositivoNixtlaInfo dispositivoNixtla)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = dispositivoNixtla.Nombre;
            SPUpdate.Parameters.Add("@IMEI", DbType.String).Value = dispositivoNixtla.IMEI;
            SPUpdate.Parameters.Add("@CodigoEmpleado", DbType.String).Value = dispositivoNixtla.CodigoEmpleado;
            return base.Update(dispositivoNixtla);
        }

        protected override bool ValidateInfo(DispositivoNixtlaInfo dispositivoNixtla)
        {
            return base.ValidateInfo(dispositivoNixtla);
        }

        public override DispositivoNixtlaInfo Create()
        {
            return new DispositivoNixtlaInfo();
        }

        /// <summary>
        /// Returns the ID that the function finds for this IMEI and employee code pair.
        /// </summary>
        public int GetDispositivo(string imei, string codEmpleado)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxDispositivoNixtlaEmpleado", Connection, Transaction);
                fn.Parameters.Add("@IMEI", DbType.String).Value = imei;
                fn.Parameters.Add("@CodEmpleado", DbType.String).Value = codEmpleado;
                // The cast requires an integer scalar; a null result throws and is wrapped as a
                // BusinessException.
                return (int)fn.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el dispositivo a través del IMEI y el código del empleado", ex);
            }
        }

        /// <summary>
        /// Inserts one position reading for a device. Lat and lng go to the procedure as decimals.
        /// </summary>
        public void UpdateTransaccion(Guid sessionID, int idDispositivo, DateTime fecha, DateTime hora, decimal lat, decimal lng)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "DispositivosTransaccionesINS", Connection, Transaction);
                sp.Parameters.Add("@IdDispositivo", DbType.String).Value = idDispositivo;
                // Only the date part of fecha is sent, so 2024-03-05 14:30 is stored as 2024-03-05
                // 00:00. The full time of day travels in @Hora.
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                sp.Parameters.Add("@Hora", DbType.DateTime).Value = hora;
                sp.Parameters.Add("@Latitud", DbType.Decimal).Value = lat;
                sp.Parameters.Add("@Longitud", DbType.Decimal).Value = lng;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al registrar la transacción", ex);
            }
        }

        /// <summary>
        /// Returns the function's table unchanged. With no try block, database errors reach the
        /// caller unwrapped.
        /// </summary>
        public DataTable LoadPosiciones(int idDipositivo)
        {
            FunctionSQL fn = new FunctionSQL("RH", "fxDispositivoNixtlaPosiciones", Connection, Transaction);
            fn.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDipositivo;
            return fn.GetTable();
        }

    }
}
