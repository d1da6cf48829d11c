/*
 * Loads and saves software records under "Softwares" together with their licence, their
 * activations and their requirements. GetDetail reads the row, fills the nested licence through
 * LicenciaService, and then fetches both child lists with fxActivaciones and fxRequerimientos.
 * Update reverses that path. It saves the licence first so its Identity can go into @IdLicencia,
 * runs the base save, and then has ActivacionesUpdate and RequerimientosUpdate apply each child
 * row's State against the saved software's Identity. Every procedure and function call here uses
 * the constructor's Connection and Transaction, which nested services share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Business.Inventario;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class SoftwareService : CatalogService<SoftwareInfo>
    {
        #region Miembros

        /// <summary>
        /// Applies pending activation changes for one software according to each item's State.
        /// DELETED rows go to ActivacionesDEL, and ADDED and MODIFIED rows go to ActivacionesUPD;
        /// rows with any other State, or with a differently cased one, are ignored. Deletes run
        /// first, so a key that is marked DELETED and re-added in the same list ends up present. A
        /// null list throws inside the try and comes back as a BusinessException.
        /// </summary>
        public void ActivacionesUpdate(int idSoftware, List<Activacion> activaciones)
        {
            try
            {
                activaciones.FindAll(i => i.State == "DELETED")
                    .ForEach(i =>
                             {
                                 // A new StoredProcedure is built for each item so parameters
                                 // never pile up across iterations. An activation is identified by
                                 // IdSoftware, IdDestinatario and TipoDestino together.
                                 StoredProcedure sp = new StoredProcedure("Maintenance", "ActivacionesDEL", Connection, Transaction);
                                 sp.Parameters.Add("@IdSoftware", DbType.Int32).Value = idSoftware;
                                 sp.Parameters.Add("@IdDestinatario", DbType.Int32).Value = i.IdDestinatario;
                                 sp.Parameters.Add("@TipoDestino", DbType.String).Value = i.TipoDestino;
                                 sp.Execute();
                             });

                activaciones.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED")
                    .ForEach(i =>
                             {
                                 StoredProcedure sp = new StoredProcedure("Maintenance", "ActivacionesUPD", Connection, Transaction);
                                 sp.Parameters.Add("@IdSoftware", DbType.Int32).Value = idSoftware;
                                 sp.Parameters.Add("@IdDestinatario", DbType.Int32).Value = i.IdDestinatario;
                                 sp.Parameters.Add("@TipoDestino", DbType.String).Value = i.TipoDestino;
                                 // The acting user comes from the current session. If Session or
                                 // its User is null, the resulting exception is wrapped as a
                                 // BusinessException like any other failure here.
                                 sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                                 sp.Execute();
                             });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar las activaciones.", exception);
            }
        }

        /// <summary>
        /// Uses the same two-pass scheme as ActivacionesUpdate, but requirements are keyed only by
        /// IdRequerimiento. Deletes send just that id, while ADDED and MODIFIED rows send it to
        /// RequerimientosUPD together with the software id, name, description and Orden.
        /// </summary>
        public void RequerimientosUpdate(int idSoftware, List<Requerimiento> requerimientos)
        {
            try
            {
                requerimientos.FindAll(i => i.State == "DELETED")
                    .ForEach(i =>
                             {
                                 StoredProcedure sp = new StoredProcedure("Maintenance", "RequerimientosDEL", Connection, Transaction);
                                 sp.Parameters.Add("@IdRequerimiento", DbType.Int32).Value = i.IdRequerimiento;
                                 sp.Execute();
                             });

                requerimientos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED")
                    .ForEach(i =>
                             {
                                 StoredProcedure sp = new StoredProcedure("Maintenance", "RequerimientosUPD", Connection, Transaction);
                                 sp.Parameters.Add("@IdRequerimiento", DbType.Int32).Value = i.IdRequerimiento;
                                 sp.Parameters.Add("@IdSoftware", DbType.Int32).Value = idSoftware;
                                 sp.Parameters.Add("@Nombre", DbType.String).Value = i.Nombre;
                                 sp.Parameters.Add("@Descripcion", DbType.String).Value = i.Descripcion;
                                 sp.Parameters.Add("@Orden", DbType.Int32).Value = i.Orden;
                                 sp.Execute();
                             });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar los requerimientos.", exception);
            }
        }

        /// <summary>
        /// Reads the activations of one software through fxActivaciones and maps them by column to
        /// Activacion. Any error comes back as a BusinessException with the cause inside.
        /// </summary>
        public List<Activacion> getActivaciones(int idSoftware)
        {
            List<Activacion> list = new List<Activacion>();
            try
            {
                FunctionSQL func =
                    new FunctionSQL("Maintenance", "fxActivaciones", Connection, Transaction);
                func.Parameters.Add("@IdSoftware", DbType.Int32).Value = idSoftware;
                DataTable table = new DataTable();
                func.Fill(table);
                list = table.ToList<Activacion>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar activaciones.", exception);
            }
            return list;
        }

        /// <summary>
        /// Reads requirements the same way through fxRequerimientos and maps them to Requerimiento.
        /// </summary>
        public List<Requerimiento> getRequerimientos(int idSoftware)
        {
            List<Requerimiento> list = new List<Requerimiento>();
            try
            {
                FunctionSQL func =
                    new FunctionSQL("Maintenance", "fxRequerimientos", Connection, Transaction);
                func.Parameters.Add("@IdSoftware", DbType.Int32).Value = idSoftware;
                DataTable table = new DataTable();
                func.Fill(table);
                list = table.ToList<Requerimiento>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar requerimientos.", exception);
            }
            return list;
        }

        #endregion

        #region Miembros de IRequestHandler<X, List<T>>

        /// <summary>
        /// Returns the branch-filtered list from fxSoftwaresCBO for selection lists, with the same
        /// wrap-and-rethrow error handling.
        /// </summary>
        public List<SoftwareItem> LoadList(int idSucursal)
        {
            List<SoftwareItem> list = new List<SoftwareItem>();
            try
            {
                DataTable table = new DataTable();
                FunctionSQL func =
                    new FunctionSQL("Maintenance", "fxSoftwaresCBO", Connection, Transaction);
                func.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                func.Fill(table);
                list = table.ToList<SoftwareItem>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al obtener la lista de softwares.", exception);
            }

            return list;
        }

        #endregion

        #region Constructores

        public SoftwareService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Softwares", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SoftwareService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SoftwareService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal SoftwareService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, Software>

        public override void GetDetail(int idSoftware, SoftwareInfo software, bool checkStatus)
        {
            base.GetDetail(idSoftware, software, checkStatus);
            software.IdLicencia = (int)ItemInfo["IdLicencia"];
            software.Plataforma = ItemInfo["Plataforma"].ToString();
            software.NoVersion = ItemInfo["NoVersion"].ToString();
            software.LinkDescarga = ItemInfo["LinkDescarga"].ToString();
            software.LinkSoporte = ItemInfo["LinkSoporte"].ToString();
            // The column name IdSoftwarePrececesor is matched exactly as spelled, both here and in
            // the @IdSoftwarePrececesor parameter of Update.
            software.IdSoftwarePrececesor = (int)ItemInfo["IdSoftwarePrececesor"];

            // The licence is loaded with checkStatus false. Both child lists are then replaced
            // with fresh query results, so any in-memory entries on the passed object are
            // discarded.
            LicenciaService licenciaService = new LicenciaService(SessionID, Connection, Transaction);
            licenciaService.GetDetail(software.IdLicencia, software.Licencia, false);

            software.Activaciones = getActivaciones(idSoftware);
            software.Requerimientos = getRequerimientos(idSoftware);
        }

        #endregion

        #region Miembros de IRequestHandler<Software, Software>

        public override SoftwareInfo Update(SoftwareInfo software)
        {
            LicenciaService licenciaService = new LicenciaService(SessionID, Connection, Transaction);
            // The licence is saved before the software so its Identity is available for
            // @IdLicencia. The returned licence object replaces the one the caller passed.
            software.Licencia = licenciaService.Update(software.Licencia);
            software.IdLicencia = software.Licencia.Identity;

            SPUpdate.Parameters.Add("@IdLicencia", DbType.Int32).Value = software.IdLicencia;
            SPUpdate.Parameters.Add("@Plataforma", DbType.String).Value = software.Plataforma;
            SPUpdate.Parameters.Add("@NoVersion", DbType.String).Value = software.NoVersion;
            SPUpdate.Parameters.Add("@LinkDescarga", DbType.String).Value = software.LinkDescarga;
            SPUpdate.Parameters.Add("@LinkSoporte", DbType.String).Value = software.LinkSoporte;
            SPUpdate.Parameters.Add("@IdSoftwarePrececesor", DbType.Int32).Value = software.IdSoftwarePrececesor;

            SoftwareInfo info = new SoftwareInfo();

            info = base.Update(software);

            // Child rows are written only after base.Update and use info.Identity, so their rows
            // are stored against the Identity of the object that save returned rather than the
            // caller's. If either child update throws, the exception escapes after the main row
            // has already been written.
            ActivacionesUpdate(info.Identity, software.Activaciones);
            RequerimientosUpdate(info.Identity, software.Requerimientos);

            return info;
        }

        protected override bool ValidateInfo(SoftwareInfo software)
        {
            return base.ValidateInfo(software);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, Software>

        public override SoftwareInfo Create()
        {
            return new SoftwareInfo();
        }

        #endregion
    }
}
