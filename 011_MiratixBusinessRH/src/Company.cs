/*
 * Reads and saves company records through database functions and stored procedures, using whatever
 * connection and transaction the service was built with. CompaniaService extends the generic
 * catalog service. Its GetDetail fills the base fields, adds the company columns, then copies tax
 * name, RFC and fiscal regime from the accounting company record. Its Update adds its own
 * parameters to the update procedure before the base save runs. Per-company key/value parameters
 * are read, upserted and deleted by separate methods. CompaniaFacade opens a connection per call
 * and builds a fresh service on it.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.RH
{
    public class CompaniaService : CatalogService<CompaniaInfo>
    {
        /// <summary>
        /// Resolves the company id with fxCompaniaEmpresaAdam from the ADAM company id, code and
        /// branch, then loads the full detail with status checking. A result of 0 means no match.
        /// That BusinessException is also caught by the general catch below, so callers get the
        /// generic query message with the not-found exception as its inner exception.
        /// </summary>
        public CompaniaInfo GetCompaniaByEmpresaAdam(int idEmpresaAdam, string codigo, int idSucursal)
        {
            var result = new CompaniaInfo();
            try
            {
                FunctionSQL fxCompaniaEmpresaAdam = new FunctionSQL("RH", "fxCompaniaEmpresaAdam", Connection, Transaction);
                fxCompaniaEmpresaAdam.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = idEmpresaAdam;
                fxCompaniaEmpresaAdam.Parameters.Add("@Codigo", DbType.String).Value = codigo;
                fxCompaniaEmpresaAdam.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                int identity = (int)fxCompaniaEmpresaAdam.GetScalar();

                if (identity == 0)
                {
                    throw new BusinessException("No se encontró la compañia");
                }

                this.GetDetail(identity, result, true);                
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consulta la compania", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the fxCompaniasCBO table unchanged; no mapping or filtering happens here.
        /// </summary>
        public DataTable LoadCBO()
        {
            try
            {
                FunctionSQL fxCompaniasCBO = new FunctionSQL("RH", "fxCompaniasCBO", Connection, Transaction);
              
                return fxCompaniasCBO.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al cargar las compañias", ex);
            }
          
        }

        /// <summary>
        /// Lists the companies linked to one ADAM company id as an unmapped table. Any error is
        /// wrapped in a BusinessException.
        /// </summary>
        public DataTable LoadCompaniasByEmpresaAdam(int idEmpresaAdam)
        {
            try
            {
                FunctionSQL fxCompaniasByEmpresaAdam = new FunctionSQL("RH", "fxCompaniasByEmpresaAdam", Connection, Transaction);
                fxCompaniasByEmpresaAdam.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = idEmpresaAdam;
                return fxCompaniasByEmpresaAdam.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultas las compañias de ADAM", ex);
            }

        }



        #region Extensiones de parámetros
        /// <summary>
        /// Consulta los parámetros que contiene la compañia
        /// </summary>
        public List<ParametroItem> GetParametros(int idCompania)
        {
            try
            {
                FunctionSQL fxCompaniasParametrosByCompania = new FunctionSQL("RH", "fxCompaniasParametrosByCompania", Connection, Transaction);
                fxCompaniasParametrosByCompania.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                // Each returned row becomes one ParametroItem through DataTableUtils.ToList.
                var result = fxCompaniasParametrosByCompania.GetTable();
                return DataTableUtils.ToList<ParametroItem>(result);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los parámetros de la compania", ex);
            }
        }

        /// <summary>
        /// Actualiza un parámetro de la compañia
        /// </summary>
        public void UpdateParameter(int idCompania, ParametroItem item)
        {
            try
            {
                StoredProcedure spCompaniasParametrosUPD = new StoredProcedure("RH", "CompaniasParametrosUPD", Connection, Transaction);
                // @ID is InputOutput: the caller's ID goes in, and the value read back after
                // Execute overwrites item.ID. As a result, the same ParametroItem holds the stored
                // row's ID afterwards.
                spCompaniasParametrosUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                spCompaniasParametrosUPD.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                spCompaniasParametrosUPD.Parameters.Add("@Path", DbType.String).Value = item.Path;
                spCompaniasParametrosUPD.Parameters.Add("@Key", DbType.String).Value = item.Key;
                spCompaniasParametrosUPD.Parameters.Add("@Value", DbType.String).Value = item.Value;
                spCompaniasParametrosUPD.Execute();
                item.ID = (int)spCompaniasParametrosUPD.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parametro", ex);
            }
        }

        /// <summary>
        /// Deletes one parameter row by its own ID, not by company id.
        /// </summary>
        public void DeleteParameter(int idCompaniaParametro)
        {
            try
            {
                StoredProcedure spCompaniasParametrosDEL = new StoredProcedure("RH", "CompaniasParametrosDEL", Connection, Transaction);
                spCompaniasParametrosDEL.Parameters.Add("@ID", DbType.Int32).Value = idCompaniaParametro;
                spCompaniasParametrosDEL.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parametro", ex);
            }
        }

        #endregion
        #region [ Constructors ]

        /// <summary>
        /// Binds the service to the caller's connection and transaction so its SQL calls run on
        /// them. The shorter constructors below chain down to this one, passing null for the
        /// missing transaction and connection.
        /// </summary>
        public CompaniaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "Companias", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public CompaniaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }

        public CompaniaService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Used by CompaniaFacade's constructor with Guid.Empty and no connection. The facade's
        /// LoadCBO replaces it with a service bound to a real connection.
        /// </summary>
        internal CompaniaService()
            : this(Guid.Empty)
        {

        }

        #endregion

        /// <summary>
        /// The base GetDetail runs first, and the company columns are read from ItemInfo
        /// afterwards, so this order must stay. The accounting EmpresaService shares this service's
        /// session, connection and transaction and is looked up by compania.IdCompany. Its cached
        /// record supplies RazonSocial, RfcEmisor and RegimenFiscal, which Update never writes
        /// back.
        /// </summary>
        public override void GetDetail(int idCompania, CompaniaInfo compania, bool checkStatus)
        {
            base.GetDetail(idCompania, compania, checkStatus);
            compania.Nombre = ItemInfo["Nombre"].ToString();
            compania.IdEmpresaAdam = (int)ItemInfo["IdEmpresaAdam"];
            compania.RegistroPatronal = ItemInfo["RegistroPatronal"].ToString();

            Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(this.SessionID, this.Connection, this.Transaction);
            var empresaInfo = empresaService.GetDetailFromCache(compania.IdCompany);
            compania.RazonSocial = empresaInfo.Contribuyente.RazonSocial;
            compania.RfcEmisor = empresaInfo.Contribuyente.RFC;
            compania.RegimenFiscal = empresaInfo.IdRegimenFiscal;
        }

        /// <summary>
        /// The three company columns are added to SPUpdate before base.Update is called. RfcEmisor,
        /// RazonSocial and RegimenFiscal are not sent, because they come from the accounting
        /// record. ClearCache runs with the saved identity after the save.
        /// </summary>
        public override CompaniaInfo Update(CompaniaInfo compania)
        {            
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = compania.Nombre;
            this.SPUpdate.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = compania.IdEmpresaAdam;
            this.SPUpdate.Parameters.Add("@RegistroPatronal", DbType.String).Value = compania.RegistroPatronal;            
            var result = base.Update(compania);
            base.ClearCache(result.Identity);
            return result;
        }

        protected override bool ValidateInfo(CompaniaInfo compania)
        {
            return base.ValidateInfo(compania);
        }


        /// <summary>
        /// Returns an empty CompaniaInfo with blank strings and an empty parameter list.
        /// </summary>
        public override CompaniaInfo Create()
        {
            return new CompaniaInfo();
        }
    }

    public class CompaniaFacade : CatalogFacade<CompaniaInfo, CompaniaService>
    {
        public DataTable LoadCBO(Guid sessionID)
        {
            // The session is checked before the try, so a failure there reaches the caller
            // directly instead of going through HandlException. The connection is closed in
            // finally whatever happens. result starts as an empty table and is returned unchanged
            // if the service call never assigns it.
            this.ValidateSession(sessionID);
            var result = new DataTable();
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new CompaniaService(sessionID, this.Connection, this.Transaction);
                result = this.Service.LoadCBO();                
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }

        public CompaniaFacade() : base(new CompaniaService()) { }
    }

    /// <summary>
    /// Opt-out serialization: every public property is serialized unless marked otherwise.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CompaniaInfo : CatalogInfo, IParametrizable
    {
        public CompaniaInfo()
        {
            this.Nombre = string.Empty;
            this.RegistroPatronal = string.Empty;
            this.RfcEmisor = string.Empty;
            this.RazonSocial = string.Empty;
            this.Parametros = new List<ParametroValor>();
        }

        public string Nombre { get; set; }

        public int IdEmpresaAdam { get; set; }

        public string RegistroPatronal { get; set; }

        public string RfcEmisor { get; set; }

        public int RegimenFiscal { get; set; }

        public string RazonSocial { get; set; }

        /// <summary>
        /// GetDetail in this class does not set it, so it stays the empty list from the constructor
        /// unless a caller fills it.
        /// </summary>
        public List<ParametroValor> Parametros { get;  set; }
    }
}
