/*
 * Reads and saves company records, and supplies the company and branch lists used for selection
 * and for filtering by user or process. Each list method runs a named SQL table function on the
 * service's Connection and Transaction. Most of them sort by Nombre, then either map the rows to
 * item objects or return the table as is. Any failure is rethrown as a BusinessException with a
 * Spanish message, keeping the original as the inner exception. GetDetail, Update, ValidateInfo
 * and Create extend the generic catalog service for the Empresas table. Loading fills the address,
 * logo file and town, and saving stores a new logo before the row so the logo's ID can go into the
 * update.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Security
{
    public class EmpresaService : CatalogService<EmpresaInfo>
    {
        /// <summary>
        /// Returns every row of fxEmpresasCBO sorted by Nombre, mapped to EmpresaItem.
        /// </summary>
        public List<EmpresaItem> LoadList()
        {
            List<EmpresaItem> list = null;
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxEmpresasCBO", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                DataTable table = fn.GetTable();
                list = Common.DataTableUtils.ToList<EmpresaItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de empresas.", ex);
            }
            return list;
        }
        /// <summary>
        /// Returns the companies linked to the given user through fxEmpresasByUsuario, sorted by
        /// Nombre.
        /// </summary>
        public List<EmpresaItem> LoadList(int idUsuario)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxEmpresasByUsuario", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable table = fn.GetTable();
                List<EmpresaItem> list = Common.DataTableUtils.ToList<EmpresaItem>(table);
                return list;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de empresas.", ex);
            }
        }
        /// <summary>
        /// Unlike the other overloads, this one returns the raw DataTable from
        /// fxEmpresasProcesoCBO, filtered by both user and process, so callers read its columns
        /// directly.
        /// </summary>
        public DataTable LoadList(int idUsuario, int idProceso)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxEmpresasProcesoCBO", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fn.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                DataTable table = fn.GetTable();
                return table;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de empresas.", ex);
            }
        }
        public List<SucursalItem> LoadSucursalList(int idEmpresa)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxSucursalesEmpresa", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                fn.Parameters.Add("@Idempresa", DbType.Int32).Value = idEmpresa;
                DataTable table = fn.GetTable();
                return Common.DataTableUtils.ToList<SucursalItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de sucursales.", ex);
            }
        }
        /// <summary>
        /// Calls the same function as the parameterless LoadList but sets no SortExpression, so
        /// rows come back in whatever order the function yields.
        /// </summary>
        public List<EmpresaItem> LoadCBO()
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxEmpresasCBO", this.Connection, this.Transaction);
                DataTable table = fn.GetTable();
                return DataTableUtils.ToList<EmpresaItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de empresas", ex);
            }
        }

        /// <summary>
        /// Each shorter constructor fills the missing pieces with Guid.Empty or null and ends in
        /// the four-argument one, which binds the base catalog to schema dbo, table Empresas.
        /// </summary>
        internal EmpresaService() : this(Guid.Empty) { }
        public EmpresaService(Guid sessionID) : this(sessionID, null) { }
        public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Empresas", sessionID)
        {
            // Connection and Transaction are used by every query here and are also handed to the
            // FileService and PoblacionService created in GetDetail and Update, so those services
            // work on the same ones.
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {
            // The lines below read the row by column name from base.ItemInfo, so the base call has
            // to come first.
            base.GetDetail(idEmpresa, empresa, checkStatus);
            empresa.Nombre = base.ItemInfo["Nombre"].ToString();
            // NombreLargo is read from its own column.
            empresa.NombreLargo = base.ItemInfo["NombreLargo"].ToString();
            empresa.Domicilio.Calle = base.ItemInfo["Calle"].ToString();
            empresa.Domicilio.NumeroExterior = base.ItemInfo["NumExt"].ToString();
            empresa.Domicilio.NumeroInterior = base.ItemInfo["NumInt"].ToString();
            empresa.Domicilio.Colonia = base.ItemInfo["Colonia"].ToString();
            empresa.Domicilio.CodigoPostal = base.ItemInfo["CP"].ToString();
            // This direct cast needs IdPoblacion to be an int in the row; a value of 0 or less
            // leaves Poblacion unset below.
            empresa.Domicilio.IdPoblacion = (int)ItemInfo["IdPoblacion"];
            // The Logo column holds a GUID as text, and Guid.Empty means there is no logo, so
            // FileService is only created for a real file id. Text that is not a GUID makes
            // Guid.Parse throw.
            if (Guid.Parse(ItemInfo["Logo"].ToString()) != Guid.Empty)
            {
                FileService fileService = new FileService(this.SessionID, Connection, Transaction);
                empresa.Logo = fileService.Load(Guid.Parse(ItemInfo["Logo"].ToString()));
            }
            // The town is looked up only for a positive id, through
            // PoblacionService.GetDetailFromCache.
            if (empresa.Domicilio.IdPoblacion > 0)
            {
                PoblacionService poblacionService = new PoblacionService(this.SessionID, Connection, Transaction);
                empresa.Domicilio.Poblacion = poblacionService.GetDetailFromCache(empresa.Domicilio.IdPoblacion);
            }
        }
        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            // A logo that is not yet stored is tagged with owner dbo-Empresas, saved first and
            // replaced by the saved copy, so its ID is known when @Logo is set below.
            if (empresa.Logo.IsNew())
            {
                empresa.Logo.Owner = "dbo-Empresas";
                var fileService = new FileService(this.SessionID, Connection, Transaction);
                empresa.Logo = fileService.Save(empresa.Logo);
            }
            // These parameters are added to SPUpdate before base.Update is called, so the base
            // update receives the entity with the company values already attached.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = empresa.Nombre;
            // @NombreLargo is filled from NombreLargo.
            SPUpdate.Parameters.Add("@NombreLargo", DbType.String).Value = empresa.NombreLargo;
            SPUpdate.Parameters.Add("@Logo", DbType.Guid).Value = empresa.Logo.ID;
            SPUpdate.Parameters.Add("@Calle", DbType.String).Value = empresa.Domicilio.Calle;
            SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = empresa.Domicilio.NumeroExterior;
            SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = empresa.Domicilio.NumeroInterior;
            SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = empresa.Domicilio.Colonia;
            SPUpdate.Parameters.Add("@CP", DbType.String).Value = empresa.Domicilio.CodigoPostal;
            SPUpdate.Parameters.Add("@IdPoblacion", DbType.String).Value = empresa.Domicilio.IdPoblacion;
            return base.Update(empresa);
        }
        protected override bool ValidateInfo(EmpresaInfo info)
        {
            // Only an exactly empty Nombre is rejected here; base validation runs once this check
            // passes.
            if (info.Nombre == string.Empty)
                throw new BusinessException("El nombre de la empresa es un campo requerido.");
            return base.ValidateInfo(info);
        }
        public override EmpresaInfo Create()
        {
            return new EmpresaInfo();
        }
    }
}
