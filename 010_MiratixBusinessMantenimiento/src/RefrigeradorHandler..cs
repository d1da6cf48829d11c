/*
 * Loads and saves refrigerator records under "Refrigeradores", each tied to a general equipment
 * record handled by EquipoService. GetDetail copies the refrigerator columns from ItemInfo and
 * then has EquipoService fill the nested Equipo object. Update runs the other way: it saves Equipo
 * first and stores the resulting Identity in IdEquipo, then adds the refrigerator's own parameters
 * and runs the base save. Both nested services get this service's session, connection and
 * transaction, so their work joins the same database context.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class RefrigeradorService : CatalogService<RefrigeradorInfo>
    {
        #region Constructores

        /// <summary>
        /// Connection and Transaction are set after the base constructor runs. They are null when
        /// one of the shorter overloads is used, because those overloads pass null down this chain.
        /// </summary>
        public RefrigeradorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Refrigeradores", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public RefrigeradorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RefrigeradorService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal RefrigeradorService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, Refrigerador>

        public override void GetDetail(int idRefrigerador, RefrigeradorInfo refrigerador, bool checkStatus)
        {
            base.GetDetail(idRefrigerador, refrigerador, checkStatus);

            // Each (int) and (DateTime) cast is an unboxing cast, so these columns must come back
            // non-null and of exactly that type or the load throws. The text fields use ToString
            // instead.
            refrigerador.IdEquipo = (int)ItemInfo["IdEquipo"];
            refrigerador.Capacidad = ItemInfo["Capacidad"].ToString();
            refrigerador.LogoEtiqueta = ItemInfo["LogoEtiqueta"].ToString();
            refrigerador.Puertas = (int)ItemInfo["Puertas"];
            refrigerador.ModeloBalastro = ItemInfo["ModeloBalastro"].ToString();
            refrigerador.FechaCompra = (DateTime)ItemInfo["FechaCompra"];
            refrigerador.CompresorSerie = ItemInfo["CompresorSerie"].ToString();
            refrigerador.CompresorCapacidad = ItemInfo["CompresorCapacidad"].ToString();
            refrigerador.MicroSerie = ItemInfo["MicroSerie"].ToString();
            refrigerador.NumeroParrillas = (int)ItemInfo["NumeroParrillas"];
            refrigerador.IdCuenta = (int)ItemInfo["IdCuenta"];

            // Equipo is filled last because it needs the IdEquipo read above. The nested load
            // passes checkStatus as false.
            EquipoService equipoService = new EquipoService(SessionID, Connection, Transaction);
            equipoService.GetDetail(refrigerador.IdEquipo, refrigerador.Equipo, false);
        }

        #endregion

        #region Miembros de IRequestHandler<Refrigerador, Refrigerador>

        public override RefrigeradorInfo Update(RefrigeradorInfo refrigerador)
        {
            EquipoService equipoService = new EquipoService(SessionID, Connection, Transaction);
            // The service type is forced to Refrigeracion whatever the caller set. The equipment
            // is then saved before the refrigerator so that its Identity can go into @IdEquipo
            // below. Reversing these steps would send the IdEquipo the caller passed in rather
            // than the one returned by the equipment save.
            refrigerador.Equipo.IdServicioTipo = ServicioTipo.Refrigeracion;
            refrigerador.IdEquipo = equipoService.Update(refrigerador.Equipo).Identity;

            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = refrigerador.IdEquipo;
            SPUpdate.Parameters.Add("@Capacidad", DbType.String).Value = refrigerador.Capacidad;
            SPUpdate.Parameters.Add("@LogoEtiqueta", DbType.String).Value = refrigerador.LogoEtiqueta;
            SPUpdate.Parameters.Add("@Puertas", DbType.Int32).Value = refrigerador.Puertas;
            SPUpdate.Parameters.Add("@ModeloBalastro", DbType.String).Value = refrigerador.ModeloBalastro;
            SPUpdate.Parameters.Add("@FechaCompra", DbType.DateTime).Value = refrigerador.FechaCompra;
            SPUpdate.Parameters.Add("@CompresorSerie", DbType.String).Value = refrigerador.CompresorSerie;
            SPUpdate.Parameters.Add("@CompresorCapacidad", DbType.String).Value = refrigerador.CompresorCapacidad;
            SPUpdate.Parameters.Add("@MicroSerie", DbType.String).Value = refrigerador.MicroSerie;
            SPUpdate.Parameters.Add("@NumeroParrillas", DbType.Int32).Value = refrigerador.NumeroParrillas;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = refrigerador.IdCuenta;

            return base.Update(refrigerador);
        }

        protected override bool ValidateInfo(RefrigeradorInfo refrigerador)
        {
            return base.ValidateInfo(refrigerador);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, Refrigerador>

        public override RefrigeradorInfo Create()
        {
            return new RefrigeradorInfo();
        }

        #endregion
    }
}
