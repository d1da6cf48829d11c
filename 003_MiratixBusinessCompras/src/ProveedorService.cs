/*
 * Handles suppliers in the purchasing catalog on top of a generic catalog base. It covers supplier
 * detail and saving, contacts, the per-article and per-service supplier terms with their
 * cost-change rule, paged searches by article, service or purchase zone, supplier portal
 * registration and login, and pre-registrations. Almost every method builds a FunctionSQL (read)
 * or StoredProcedure (write) on the Connection and Transaction set by the constructor, binds typed
 * parameters and wraps any failure in a BusinessException. Helper services built inside the
 * methods (contributor, beneficiary, user, person, article, zone, job) get the same session,
 * connection and transaction, so their writes share this service's transaction. Percentages are
 * kept as fractions in the database and as whole percents on the info objects, multiplied by 100
 * on read and divided by 100 on write.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using System.Collections.Generic;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Supplier service bound to the "Purchasing" schema and "Proveedores" catalog through the base
    /// constructor; GetDetail, Update, ValidateInfo and Create override the catalog hooks, and the
    /// remaining public methods are extra queries and commands on the same connection.
    /// </summary>
    public class ProveedorService : CatalogService<ProveedorInfo>
    {
        /// <summary>Esquema del catálogo ("Purchasing").</summary>
        protected string DbSchema { get { return _CatalogSchema; } }

        /// <summary>
        /// Returns the supplier list filtered by the current user and branch from the session; the
        /// function runs on Connection alone, without joining Transaction.
        /// </summary>
        public DataTable LoadList()
        {
            DataTable table = new DataTable();
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedoresLST", Connection);
                // The user and branch come from the session rather than from arguments, so callers
                // cannot ask for another user's list through this method.
                sqlStatement.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                sqlStatement.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                table = sqlStatement.GetTable();
            }
            catch (Exception ex)
            {
                // The caught exception is concatenated into the message text instead of being
                // passed as inner exception, so callers see one BusinessException whose message
                // carries the original error's text.
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return table;
        }

        /// <summary>
        ///     Consulta si existe un proveedor utilizando su RFC
        /// </summary>
        /// <param name="IdEmpresa">Empresa a la que pertenece el proveedor</param>
        /// <param name="rfc">RFC del provedor</param>
        /// <returns>Retorna true si exite ó false si no</returns>
        public bool ExistsByRFC(int IdEmpresa, string rfc)
        {
            // Asks the database whether a supplier with this RFC exists in the given company; the
            // scalar is unboxed straight to bool, so a null or non-boolean result throws inside
            // the try and reaches the caller wrapped.
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorExistsByRFC", Connection, Transaction);
                sqlStatement.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                sqlStatement.Parameters.Add("@RFC", DbType.String).Value = rfc;
                return (bool)sqlStatement.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del proveedor a través de su RFC.", ex);
            }
        }
                       
        /// <summary>
        /// Resolves a supplier by company and RFC in two steps: a function returns the supplier id,
        /// then the id-based GetDetail fills a fresh ProveedorInfo.
        /// </summary>
        public ProveedorInfo GetDetail(int idEmpresa, string rfc)
        {                                                  
            ProveedorInfo proveedor = new ProveedorInfo();
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorIDByRFC", Connection, Transaction);
                sqlStatement.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                sqlStatement.Parameters.Add("@RFC", DbType.String).Value = rfc;                                               
                // The function returns the id as a scalar; an id of zero or less is treated as
                // "not found".
                int idProveedor = (int)sqlStatement.GetScalar();
                
                if (idProveedor > 0)
                {
                    // checkStatus is false, so the lookup by RFC loads the supplier whatever its
                    // status.
                    GetDetail(idProveedor, proveedor, false);
                }
                else
                    throw new BusinessException("No se encontró un proveedor con el RFC: " + rfc);
                
            }
            catch (Exception ex)
            {                
                throw new BusinessException("Error al cargar la información del proveedor con RFC:", ex);
            }
             return proveedor;
        }

        /// <summary>
        /// Returns true when the accounting function counts at least one match for this RFC in the
        /// company; used by ValidateInfo to block saving suppliers whose RFC is on that list.
        /// </summary>
        private bool IsEfo(string RFC, int idEmpresa)
        {
            // This query names the "Accounting" schema directly instead of DbSchema, and joins the
            // current Transaction so it sees uncommitted changes in the same unit of work.
            FunctionSQL getSQL = new FunctionSQL("Accounting", "fxContribuyenteEFO", Connection, Transaction);
            getSQL.Parameters.Add("@RFC", DbType.String).Value = RFC;
            getSQL.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
            return (int)getSQL.GetScalar() > 0;
        }

        #region UpdateContacto
        /// <summary>
        /// Creates or edits a contact person and links it to the supplier: the person is saved
        /// first through PersonaService, then ProveedoresContactosINS records the supplier–person
        /// pair with the current user as updater.
        /// </summary>
        public void UpdateContacto(Guid sessionID, int idProveedor, int idPersona, string nombre, string apellidoPat, string apellidoMat,
                                   string telOficina, string celular, string correo)
        {
            try
            {
                PersonaInfo persona = new PersonaInfo();
                PersonaService personaService = new PersonaService(sessionID, Connection, Transaction);

                // A positive id loads the existing person so unchanged fields survive the save;
                // otherwise a blank person is stamped with the session's company before the fields
                // are set.
                if (idPersona > 0)  	
                {
                    personaService.GetDetail(idPersona, persona, false);
                }
                else
                    persona.IdCompany = Session.User.IdCompany;
                persona.Nombre = nombre;
                persona.ApellidoPaterno = apellidoPat;
                persona.ApellidoMaterno = apellidoMat;
                persona.TelefonoOficina = telOficina;
                persona.Celular = celular;
                persona.Correo = correo;

                // PersonaService.Update returns the saved person, which is reassigned so its
                // Identity is available for the link row.
                persona = personaService.Update(persona);
                // Only a zero id is swapped for the identity Update assigned; an existing positive
                // id is sent to the link procedure as it came in.
                if (idPersona == 0) 
                {
                    idPersona = persona.Identity;
                }

                // The link is written after the person is saved because it needs the person's id;
                // both writes run on the same transaction.
                StoredProcedure spUpdate = new StoredProcedure(DbSchema, "ProveedoresContactosINS", Connection, Transaction);
                spUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                spUpdate.Parameters.Add("@IdPersona", DbType.Int32).Value = idPersona;
                
                spUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spUpdate.Execute();                                                                
            }
            catch (Exception ex)
            {
                // As in LoadList, the inner exception is flattened into the message text rather
                // than kept as InnerException.
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
        }
        #endregion

        /// <summary>
        /// Carga la lista de contactos del proveedor
        /// </summary>
        public DataTable LoadListContacto(int idProveedor)
        {
            DataTable table = new DataTable();
            try
            {
                // Lists the contacts linked to one supplier; runs on Connection only, outside
                // Transaction.
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedoresContactosLST", Connection);
                sqlStatement.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                table = sqlStatement.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los contactos del proveedor" + ex);
            }
            return table;
        }


        #region RemoverContacto
        /// <summary>
        /// Removes a contact in two writes on the same transaction: the person record is deleted
        /// first, then the ProveedoresContactosDEL row linking it to the supplier.
        /// </summary>
        public void RemoverContacto(Guid sessionID, int idProveedor, int idPersona)
        {
            try
            {
                PersonaService personaService = new PersonaService(sessionID, Connection, Transaction);
                // The person is deleted by id alone, so a person linked to other suppliers is
                // deleted for them as well; only the link row for this supplier is removed
                // afterwards.
                personaService.Delete(idPersona);

                StoredProcedure spUpdate = new StoredProcedure(DbSchema, "ProveedoresContactosDEL", Connection, Transaction);
                spUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                spUpdate.Parameters.Add("@IdPersona", DbType.Int32).Value = idPersona;
                spUpdate.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el contactao del proveedor" + ex);
            }
        }

        #endregion

        #region Métodos 

        /// <summary>
        /// Lists the articles a supplier offers, filtered by cost center, through
        /// fxArticulosByProveedor on Connection only.
        /// </summary>
        public DataTable LoadArticuliculos(int idProveedor, int idCentroCosto)
        { 
            DataTable table = new DataTable();
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxArticulosByProveedor", Connection);
                sqlStatement.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                sqlStatement.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                table = sqlStatement.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los artículos del proveedor " + ex);
            }
            return table;
        }

        /// <summary>
        /// Loads one supplier-article term row into a ProveedorArticulo, mapping each column by
        /// name and casting directly, so a DBNull in any of these columns makes the cast throw and
        /// surfaces as the generic load error.
        /// </summary>
        public ProveedorArticulo GetDetailProveedorArticulo(int idProveedorArticulo)
        {
            try
            {
                FunctionSQL detail = new FunctionSQL(DbSchema, "fxProveedoresArticulosSEL", Connection, Transaction);
                detail.Parameters.Add("@IdProveedorArticulo", DbType.Int32).Value = idProveedorArticulo;
                DataTable dtResult = detail.GetTable();


                // An empty result is reported with its own message; the BusinessException catch
                // below rethrows it unchanged instead of wrapping it.
                if (dtResult.Rows.Count == 0)
                    throw new BusinessException("Error no se encontró el artículo del proveedor");

                DataRow myRow = dtResult.Rows[0];
                ProveedorArticulo proveedorArticulo = new ProveedorArticulo();
                proveedorArticulo.IdProveedorArticulo = (int)myRow["IdProveedorArticulo"];
                proveedorArticulo.IdProveedor = (int)myRow["IdProveedor"];
                proveedorArticulo.IdZonaCompra = (int)myRow["IdZonaCompra"];
                proveedorArticulo.IdArticulo = (int)myRow["IdArticulo"];
                proveedorArticulo.IdDivisa = (int)myRow["IdDivisa"];
                proveedorArticulo.Costo = (decimal)myRow["Costo"];
                proveedorArticulo.DiasCredito = (int)myRow["DiasCredito"];
                proveedorArticulo.DiasEntrega = (int)myRow["DiasEntrega"];
                // The database keeps the advance and discounts as fractions; multiplying by 100
                // shows them as percents, for example 0.05 becomes 5.
                proveedorArticulo.PorcAnticipo = ((decimal)myRow["PorcAnticipo"]) * 100;
                proveedorArticulo.IdUnidadMedida = (int)myRow["IdUnidadMedida"];
                proveedorArticulo.PorcDescuento1 = ((decimal)myRow["PorcDescuento1"]) * 100;
                proveedorArticulo.PorcDescuento2 = ((decimal)myRow["PorcDescuento2"]) * 100;
                proveedorArticulo.PorcDescuento3 = ((decimal)myRow["PorcDescuento3"]) * 100;
                proveedorArticulo.PorcDescuento4 = ((decimal)myRow["PorcDescuento4"]) * 100;
                proveedorArticulo.PorcDescuento5 = ((decimal)myRow["PorcDescuento5"]) * 100;
                proveedorArticulo.Predeterminado = (bool)myRow["Predeterminado"];
                proveedorArticulo.UserCreate = (int)myRow["UserCreate"];
                proveedorArticulo.UserUpdate = (int)myRow["UserUpdate"];
                proveedorArticulo.LastUpdate = (DateTime)myRow["LastUpdate"];
                proveedorArticulo.CreateDate = (DateTime)myRow["CreateDate"];

                // The article object is filled only for a positive IdArticulo, taken from the
                // article service's cache; otherwise Articulo is left as the new object's default.
                if (proveedorArticulo.IdArticulo > 0)
                {
                    ArticuloService articuloService = new ArticuloService(SessionID, Connection, Transaction);
                    proveedorArticulo.Articulo = articuloService.GetDetailFromCache(proveedorArticulo.IdArticulo);
                }

                return proveedorArticulo;

            }
            catch (BusinessException ex)
            {
                // Lets the not-found BusinessException above reach the caller with its own
                // message, while any other exception falls to the next catch and is wrapped.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el artículo del proveedor", ex);
            }

        }

        /// <summary>
        /// Saves a supplier-article term only after EvaluarCambioCosto accepts the new cost; on
        /// success it writes the row, reads back its id and refreshes the article's taxes.
        /// </summary>
        public void UpdateProveedorArticulo(ProveedorArticulo proveedorArticulo)
        {
            try
            {
                // "A" marks the item as an article for the cost rule, and the article's unit of
                // measure is passed along with the cost and current user.
                if (EvaluarCambioCosto(proveedorArticulo.IdZonaCompra, proveedorArticulo.IdProveedor, proveedorArticulo.IdArticulo, "A", Session.User.Identity, proveedorArticulo.Costo, proveedorArticulo.IdUnidadMedida))
                {
                    StoredProcedure spUpdate = new StoredProcedure(DbSchema, "ProveedoresArticulosUPD", Connection, Transaction);
                    // The id travels as InputOutput so the procedure can hand back the row id,
                    // which is copied into the object after Execute.
                    spUpdate.Parameters.Add("@IdProveedorArticulo", DbType.Int32, ParameterDirection.InputOutput).Value = proveedorArticulo.IdProveedorArticulo;
                    spUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = proveedorArticulo.IdProveedor;
                    spUpdate.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = proveedorArticulo.IdZonaCompra;
                    spUpdate.Parameters.Add("@IdArticulo", DbType.Int32).Value = proveedorArticulo.IdArticulo;
                    spUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = proveedorArticulo.IdDivisa;
                    spUpdate.Parameters.Add("@Costo", DbType.Decimal).Value = proveedorArticulo.Costo;
                    spUpdate.Parameters.Add("@DiasCredito", DbType.Int32).Value = proveedorArticulo.DiasCredito;
                    spUpdate.Parameters.Add("@DiasEntrega", DbType.Int32).Value = proveedorArticulo.DiasEntrega;
                    // Percents on the object are turned back into fractions for storage, for
                    // example 12.5 becomes 0.125; this mirrors the multiplication in
                    // GetDetailProveedorArticulo.
                    spUpdate.Parameters.Add("@PorcAnticipo", DbType.Decimal).Value = proveedorArticulo.PorcAnticipo / 100;
                    spUpdate.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = proveedorArticulo.IdUnidadMedida;
                    spUpdate.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = proveedorArticulo.PorcDescuento1 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = proveedorArticulo.PorcDescuento2 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = proveedorArticulo.PorcDescuento3 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = proveedorArticulo.PorcDescuento4 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = proveedorArticulo.PorcDescuento5 / 100;
                    spUpdate.Parameters.Add("@Predeterminado", DbType.Boolean).Value = proveedorArticulo.Predeterminado;
                    spUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spUpdate.Execute();

                    // The value the procedure left in the output parameter is copied back so the
                    // caller's object carries the stored row's id.
                    proveedorArticulo.IdProveedorArticulo = (int)spUpdate.Parameters["@IdProveedorArticulo"].Value;

                    ArticuloService articuloService = new ArticuloService(SessionID, Connection, Transaction);
                    // Runs after the term is written and on the same transaction, passing the
                    // article object the caller attached to the term.
                    articuloService.UpdateImpuestos(proveedorArticulo.IdArticulo, proveedorArticulo.Articulo);
                }
                else
                    throw new BusinessException("No se puede cambiar el costo del articulo " + proveedorArticulo.Articulo.Nombre);

            }
            catch (Exception ex)
            {
                // Every failure, including the cost rejection above, comes out as this single
                // BusinessException with the original as inner exception.
                throw new BusinessException("Error al registrar el artículo del proveedor", ex);
            }
        }

        /// <summary>
        /// Deletes one supplier-article term by id through ProveedoresArticulosDEL.
        /// </summary>
        public void DeleteProveedorArticulo(int idProveedorArticulo)
        {
            try
            {
                StoredProcedure spDelete = new StoredProcedure(DbSchema, "ProveedoresArticulosDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdProveedorArticulo", DbType.Int32).Value = idProveedorArticulo;
                spDelete.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch(Exception ex)
            {
                // Non-business failures here are wrapped in a plain Exception, not a
                // BusinessException, so callers that catch only BusinessException will not see
                // them.
                throw new Exception("Error al eliminar el proeveedor articulo", ex);
            }
        }

        public int GetTotalRecordsProveedorArticulo(int idArticulo, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            // Local caching is turned off so each count reflects the current data, which matters
            // when terms were just saved in this transaction.
            searchManager.UseLocalCache = false;
            int totalRecords = searchManager.GetTotalRecords("Purchasing.fxProveedoresByArticulo", parameters, idBranch, searchConditions);
            return totalRecords;
        }

        /// <summary>
        /// Returns how many pages the search manager computes for the same query and conditions as
        /// the count above.
        /// </summary>
        public int GetNumberOfPagesProveedorArticulo(int idArticulo, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetNumberOfPages("Purchasing.fxProveedoresByArticulo", parameters, idBranch, searchConditions);
        }

        /// <summary>
        /// Returns one page of suppliers for an article, sorted by sortOrder; page and pageSize are
        /// handed to the search manager unchanged.
        /// </summary>
        public DataTable SearchProveedorArticulo(int idArticulo, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // The local collection created here is never passed on; the conditions given by the
            // caller are the ones used in the search.
            SearchConditionCollection searchConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            DataTable result = searchManager.Search("Purchasing.fxProveedoresByArticulo", parameters, idBranch, conditions, sortOrder, page, pageSize);
            return result;
        }

        /// <summary>
        /// Counts supplier-article terms within one purchase zone; pairs with
        /// GetNumberOfPagesProveedorArticuloByZona and SearchProveedorArticuloByZona over
        /// Purchasing.fxProveedoresArticulosByZonaCompra.
        /// </summary>
        public int GetTotalRecordsProveedorArticuloByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            int totalRecords = searchManager.GetTotalRecords("Purchasing.fxProveedoresArticulosByZonaCompra", parameters, idBranch, searchConditions);
            return totalRecords;
        }

        /// <summary>
        /// Counts the suppliers assigned to a purchase zone, using
        /// Purchasing.fxProveedoresZonasCompra, the same function SearchProveedorByZona pages
        /// through.
        /// </summary>
        public int GetTotalRecordsProveedorByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            int totalRecords = searchManager.GetTotalRecords("Purchasing.fxProveedoresZonasCompra", parameters, idBranch, searchConditions);
            return totalRecords;
        }

        /// <summary>
        /// Page count for the zone's supplier-article terms, computed over the same function and
        /// parameter as the count above.
        /// </summary>
        public int GetNumberOfPagesProveedorArticuloByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetNumberOfPages("Purchasing.fxProveedoresArticulosByZonaCompra", parameters, idBranch, searchConditions);
        }

        /// <summary>
        /// Returns one page of the zone's supplier-article terms with the caller's conditions and
        /// sort order.
        /// </summary>
        public DataTable SearchProveedorArticuloByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            DataTable result = searchManager.Search("Purchasing.fxProveedoresArticulosByZonaCompra", parameters, idBranch, searchConditions, sortOrder, page, pageSize);
            return result;
        }

        /// <summary>
        /// Returns one page of the suppliers in a purchase zone; combine with
        /// GetTotalRecordsProveedorByZona for totals, since no page-count method for this function
        /// appears here.
        /// </summary>
        public DataTable SearchProveedorByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            DataTable result = searchManager.Search("Purchasing.fxProveedoresZonasCompra", parameters, idBranch, searchConditions, sortOrder, page, pageSize);
            return result;
        }

        # endregion

        # region Servicios del proveedor
        /// <summary>
        /// Lists the services a supplier offers for a cost center through fxServiciosByProveedor,
        /// on Connection only.
        /// </summary>
        public DataTable LoadServicios(int idServicio, int idCentroCosto)
        {
            DataTable table = new DataTable();
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxServiciosByProveedor", Connection);
                // The first argument is bound to @IdProveedor, so callers pass the supplier id in
                // it.
                sqlStatement.Parameters.Add("@IdProveedor", DbType.Int32).Value = idServicio;
                sqlStatement.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                table = sqlStatement.GetTable();
            }
            catch (Exception ex)
            {
                // Failures here become a plain Exception with the original text folded into the
                // message, not a BusinessException.
                throw new Exception("Error al cargar los servicios del proveedor " + ex);
            }
            return table;
        }

        /// <summary>
        /// Loads one supplier-service term into a ProveedorServicio, mapping columns by name with
        /// direct casts, the same way the article variant does but without a related object to
        /// load.
        /// </summary>
        public ProveedorServicio GetDetailProveedorServicio(int idProveedorServicio)
        {
            try
            {
                FunctionSQL detail = new FunctionSQL(DbSchema, "fxProveedoresServiciosSEL", Connection, Transaction);
                detail.Parameters.Add("@IdProveedorServicio", DbType.Int32).Value = idProveedorServicio;
                DataTable dtResult = detail.GetTable();


                // Because the catch below handles every exception type, this not-found message
                // reaches callers only as the inner exception of the generic load error.
                if (dtResult.Rows.Count == 0)
                    throw new BusinessException("Error no se encontró el servicio del proveedor");

                DataRow myRow = dtResult.Rows[0];
                ProveedorServicio proveedorServicio = new ProveedorServicio();
                proveedorServicio.IdProveedorServicio = (int)myRow["IdProveedorServicio"];
                proveedorServicio.IdProveedor = (int)myRow["IdProveedor"];
                proveedorServicio.IdZonaCompra = (int)myRow["IdZonaCompra"];
                proveedorServicio.IdServicio = (int)myRow["IdServicio"];
                proveedorServicio.IdDivisa = (int)myRow["IdDivisa"];
                proveedorServicio.Costo = (decimal)myRow["Costo"];
                proveedorServicio.DiasCredito = (int)myRow["DiasCredito"];
                proveedorServicio.DiasEntrega = (int)myRow["DiasEntrega"];
                // Stored fractions are shown as percents, for example 0.1 becomes 10;
                // UpdateProveedorServicio divides them back.
                proveedorServicio.PorcAnticipo = ((decimal)myRow["PorcAnticipo"]) * 100;
                proveedorServicio.PorcDescuento1 = ((decimal)myRow["PorcDescuento1"]) * 100;
                proveedorServicio.PorcDescuento2 = ((decimal)myRow["PorcDescuento2"]) * 100;
                proveedorServicio.PorcDescuento3 = ((decimal)myRow["PorcDescuento3"]) * 100;
                proveedorServicio.PorcDescuento4 = ((decimal)myRow["PorcDescuento4"]) * 100;
                proveedorServicio.PorcDescuento5 = ((decimal)myRow["PorcDescuento5"]) * 100;
                proveedorServicio.Predeterminado = (bool)myRow["Predeterminado"];
                proveedorServicio.UserCreate = (int)myRow["UserCreate"];
                proveedorServicio.UserUpdate = (int)myRow["UserUpdate"];
                proveedorServicio.LastUpdate = (DateTime)myRow["LastUpdate"];
                proveedorServicio.CreateDate = (DateTime)myRow["CreateDate"];

                return proveedorServicio;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el artículo del proveedor", ex);
            }
        }

        /// <summary>
        /// Saves a supplier-service term once EvaluarCambioCosto allows the cost; the row id comes
        /// back through the InputOutput parameter.
        /// </summary>
        public void UpdateProveedorServicio(ProveedorServicio proveedorServicio)
        {
            try
            {
                // "S" marks the item as a service, and 0 is sent as the unit of measure because
                // services carry none here.
                if (EvaluarCambioCosto(proveedorServicio.IdZonaCompra, proveedorServicio.IdProveedor, proveedorServicio.IdServicio, "S", Session.User.Identity, proveedorServicio.Costo, 0))
                {
                    StoredProcedure spUpdate = new StoredProcedure(DbSchema, "ProveedoresServiciosUPD", Connection, Transaction);
                    spUpdate.Parameters.Add("@IdProveedorServicio", DbType.Int32, ParameterDirection.InputOutput).Value = proveedorServicio.IdProveedorServicio;
                    spUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = proveedorServicio.IdProveedor;
                    spUpdate.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = proveedorServicio.IdZonaCompra;
                    spUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = proveedorServicio.IdServicio;
                    spUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = proveedorServicio.IdDivisa;
                    spUpdate.Parameters.Add("@Costo", DbType.Decimal).Value = proveedorServicio.Costo;
                    spUpdate.Parameters.Add("@DiasCredito", DbType.Int32).Value = proveedorServicio.DiasCredito;
                    spUpdate.Parameters.Add("@DiasEntrega", DbType.Int32).Value = proveedorServicio.DiasEntrega;
                    spUpdate.Parameters.Add("@PorcAnticipo", DbType.Decimal).Value = proveedorServicio.PorcAnticipo / 100;
                    spUpdate.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = proveedorServicio.PorcDescuento1 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = proveedorServicio.PorcDescuento2 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = proveedorServicio.PorcDescuento3 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = proveedorServicio.PorcDescuento4 / 100;
                    spUpdate.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = proveedorServicio.PorcDescuento5 / 100;
                    spUpdate.Parameters.Add("@Predeterminado", DbType.Boolean).Value = proveedorServicio.Predeterminado;
                    spUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spUpdate.Execute();

                    // Copies back the id the procedure leaves in the output parameter so the
                    // caller's object matches the stored row.
                    proveedorServicio.IdProveedorServicio = (int)spUpdate.Parameters["@IdProveedorServicio"].Value;
                }
                else
                    throw new BusinessException("No se permite cambiar el costo del Servicio ");

            }
            catch (BusinessException ex)
            {
                // Business errors, including the cost rejection above, pass through with their own
                // message; only other exceptions are wrapped below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el servicio del proveedor", ex);
            }
        }

        /// <summary>
        /// Deletes one supplier-service term by id; like the article variant, non-business errors
        /// come out as a plain Exception.
        /// </summary>
        public void DeleteProveedorServicio(int idProveedorServicio)
        {
            try
            {
                StoredProcedure spDelete = new StoredProcedure(DbSchema, "ProveedoresServiciosDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdProveedorServicio", DbType.Int32).Value = idProveedorServicio;
                spDelete.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar el proeveedor servicio", ex);
            }
        }

        public int GetTotalRecordsProveedorServicio(int idServicio, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            int totalRecords = searchManager.GetTotalRecords("Purchasing.fxProveedoresByServicio", parameters, idBranch, searchConditions);
            return totalRecords;
        }

        /// <summary>
        /// Page count for the same service query and conditions.
        /// </summary>
        public int GetNumberOfPagesProveedorServicio(int idServicio, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetNumberOfPages("Purchasing.fxProveedoresByServicio", parameters, idBranch, searchConditions);
        }

        /// <summary>
        /// Returns one page of suppliers for the service with the caller's conditions and sort
        /// order, bypassing the search manager's local cache.
        /// </summary>
        public DataTable SearchProveedorServicio(int idServicio, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            DataTable result = searchManager.Search("Purchasing.fxProveedoresByServicio", parameters, idBranch, searchConditions, sortOrder, page, pageSize);
            return result;
        }
        # endregion

        # region Proveedor Servicio Por Zona

        /// <summary>
        /// Counts supplier-service terms in a purchase zone through
        /// Purchasing.fxProveedoresServiciosByZonaCompra, the function shared with the two methods
        /// that follow.
        /// </summary>
        public int GetTotalRecordsProveedorServicioByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            int totalRecords = searchManager.GetTotalRecords("Purchasing.fxProveedoresServiciosByZonaCompra", parameters, idBranch, searchConditions);
            return totalRecords;
        }

        /// <summary>
        /// Page count for the zone's supplier-service terms under the same conditions.
        /// </summary>
        public int GetNumberOfPagesProveedorServicioByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetNumberOfPages("Purchasing.fxProveedoresServiciosByZonaCompra", parameters, idBranch, searchConditions);
        }

        /// <summary>
        /// Returns one page of the zone's supplier-service terms.
        /// </summary>
        public DataTable SearchProveedorServicioByZona(int idZonaCompra, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection searchConditions = conditions;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;

            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            DataTable result = searchManager.Search("Purchasing.fxProveedoresServiciosByZonaCompra", parameters, idBranch, searchConditions, sortOrder, page, pageSize);
            return result;
        }


        #endregion


        #region EvaluarCosto

        /// <summary>
        /// Decides whether a cost may be saved for an article or service in a purchase zone;
        /// returns true when the zone has no cost restriction and otherwise returns whatever the
        /// zone's configured database function answers.
        /// </summary>
        public bool EvaluarCambioCosto(int idZonaCompra, int idProveedor, int idArtSvc, string tipo, int idUsuario, decimal costo, int IdUnidadMedida)
        {
            var zonaCompraService = new ZonaCompraService(SessionID, Connection, Transaction);
            // The zone service returns the restriction setup as a table; only its first row is
            // used.
            DataTable zona = zonaCompraService.GetRestriccionCosto(idZonaCompra);

            // With no row the zone has no restriction and any cost is accepted, so both update
            // methods go ahead.
            if (zona.Rows.Count > 0)
            {
                // The schema and function name are read from the zone's Esquema and Funcion
                // columns, so each zone can point at a different rule function that receives the
                // same seven parameters.
                FunctionSQL evaluarCelda = new FunctionSQL(zona.Rows[0]["Esquema"].ToString(), zona.Rows[0]["Funcion"].ToString(), Connection, Transaction);
                evaluarCelda.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;
                evaluarCelda.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                evaluarCelda.Parameters.Add("@IdArtSvc", DbType.Int32).Value = idArtSvc;
                evaluarCelda.Parameters.Add("@Tipo", DbType.String).Value = tipo;
                evaluarCelda.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                evaluarCelda.Parameters.Add("@Costo", DbType.Decimal).Value = costo;
                evaluarCelda.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = IdUnidadMedida;
                // The rule function's scalar is unboxed to bool; false makes the callers throw
                // their "cannot change cost" error.
                return  (bool) evaluarCelda.GetScalar();
            }
            else
            {
                return true;
            }

        }
        #endregion

        #region Portal Proveedor

        /// <summary>
        /// Queues the portal confirmation message for a supplier that has an email and no portal
        /// user yet; the message is not sent here but stored as job parameters under the
        /// PURCHASING_PORTAL_CONFIRM job type.
        /// </summary>
        public void EnviarMailRegistro(int idProveedor)
        {
            try
            {
                // A second service instance on the same connection and transaction is used to read
                // the supplier through the catalog cache.
                var service = new ProveedorService(Session.SessionID, Connection, Transaction);
                ProveedorInfo prov = service.GetDetailFromCache(idProveedor);

                // A user identity of zero means the supplier has no portal user yet; one already
                // linked makes the method throw instead of queuing another confirmation.
                if (prov.Usuario.Identity == 0)
                {
                    
                    // A supplier whose email is blank after trimming gets the "no email" error
                    // instead.
                    if (prov.Correo.Trim() != string.Empty)
                    { 
                        var servEmp = new EmpresaService(Session.SessionID, Connection, Transaction);
                        EmpresaInfo emp = servEmp.GetDetailFromCache(prov.IdCompany);
                        // The job parameters carry the supplier id and a message built from the
                        // supplier name and the company's base name, serialized to JSON below.
                        var parameters = new JobEnviarRegistroPortal.Parameters
                        {
                            IdProveedor = idProveedor,
                            Mensaje = prov.Nombre + ", Su registro al portal de proveedores de " + emp.EmpresaBase.Nombre +
                                        " está casi listo, confirme su registro dando click en en link a continuación: \r\n"
                        };

                       
                        var jsms = new JobService(SessionID, Connection, Transaction);
                        // The reference is the current day in yyyyMMdd form, a hyphen and the
                        // supplier id, so repeat requests for the same supplier on the same day
                        // share one reference, while ScheduleDate is the current moment in UTC.
                        var job = new Job
                        {
                            Parameters = JsonConvert.SerializeObject(parameters),
                            Reference = DateTime.Today.ToString("yyyyMMdd") + "-" + idProveedor,
                            ScheduleDate = DateTimeOffset.Now.ToUniversalTime()
                        };

                        // When a job of this type with that reference already exists it is reset
                        // rather than queued again, so at most one confirmation job per supplier
                        // and day is created here.
                        if (jsms.Exists("PURCHASING_PORTAL_CONFIRM", job.Reference))
                        {
                            int jobId = jsms.GetJobID("PURCHASING_PORTAL_CONFIRM", job.Reference);
                            jsms.Reset(jobId);
                        }
                        else
                        {
                            jsms.EnqueueJob("PURCHASING_PORTAL_CONFIRM", job);
                        }
                    }
                    else
                    { throw new BusinessException("El proveedor " + idProveedor.ToString() + "-" + prov.Nombre + " no tiene asignado un correo electrónico."); }

                }
                else
                { throw new BusinessException("El proveedor " + idProveedor.ToString() + "-" + prov.Nombre + " ya tiene asignado un usuario."); }
            }
            catch (Exception ex)
            { throw new BusinessException("Error al enviar el correo electrónico para el registro al portal de proveedores.", ex); }
        }

        /// <summary>
        /// Creates a portal user for a supplier using the supplier's own email as login code and
        /// contact email, then links that user to the supplier through ProveedorRegistrar.
        /// </summary>
        public void Registrar(int idProveedor, string password )
        {
            try
            {
                var service = new ProveedorService(Session.SessionID, Connection, Transaction);
                ProveedorInfo prov = service.GetDetailFromCache(idProveedor);

                if (prov.Usuario.Identity == 0)
                {
                    if (prov.Correo.Trim() != string.Empty)
                    {
                        var usrService = new UsuarioService(SessionID, Connection, Transaction);
                        var usr = new UsuarioInfo();
                        // The email doubles as the user code, which is why a blank email is
                        // rejected above.
                        usr.Code = prov.Correo;
                        usr.IdBranch = prov.IdBranch;
                        usr.IdCompany = prov.IdCompany;
                        usr.Password = password;
                        usr.Persona.Nombre = prov.Nombre;
                        usr.Persona.IdCompany = prov.IdCompany;
                        usr.Correo = prov.Correo;

                        // UsuarioService.Update returns the saved user; its Identity is what gets
                        // linked to the supplier.
                        var usrR = usrService.Update(usr);

                        // Runs after the user is created and on the same transaction, so a failure
                        // here is reported together with the user write.
                        var sp = new StoredProcedure(DbSchema, "ProveedorRegistrar", Connection, Transaction);
                        sp.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                        sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = usrR.Identity;
                        sp.Execute();
                    }
                    else
                    { throw new BusinessException("El proveedor " +idProveedor.ToString() + "-" + prov.Nombre + " no tiene asignado un correo electrónico."); }
                }
                else
                { throw new BusinessException("El proveedor " + idProveedor.ToString() + "-" + prov.Nombre+ " ya tiene asignado un usuario." ); }
                    
            }
            catch (Exception ex)
            { throw new BusinessException("Error al crear el registro del proveedor: " + idProveedor, ex); }
        }

        /// <summary>
        /// Same registration flow, except the login code and user email come from the correo
        /// argument; the supplier's stored email is neither checked nor used.
        /// </summary>
        public void Registrar(int idProveedor, string password, string correo)
        {
            try
            {
                var service = new ProveedorService(Session.SessionID, Connection, Transaction);
                ProveedorInfo prov = service.GetDetailFromCache(idProveedor);

                // Only the "already has a user" check applies here, since the email is supplied by
                // the caller.
                if (prov.Usuario.Identity == 0)
                {                                         
                    var usrService = new UsuarioService(SessionID, Connection, Transaction);
                    var usr = new UsuarioInfo();
                    usr.Code = correo;
                    usr.IdBranch = prov.IdBranch;
                    usr.IdCompany = prov.IdCompany;
                    usr.Password = password;
                    usr.Persona.Nombre = prov.Nombre;
                    usr.Persona.IdCompany = prov.IdCompany;
                    usr.Correo = correo;

                    var usrR = usrService.Update(usr);

                    var sp = new StoredProcedure(DbSchema, "ProveedorRegistrar", Connection, Transaction);
                    sp.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                    sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = usrR.Identity;
                    sp.Execute();
                    
                }
                else
                { throw new BusinessException("El proveedor " + idProveedor.ToString() + "-" + prov.Nombre + " ya tiene asignado un usuario."); }

            }
            catch (Exception ex)
            { throw new BusinessException("Error al crear el registro del proveedor: " + idProveedor, ex); }
        }

        //ExisteCorreo
        public bool ExisteCorreo(int idEmpresa, int idProveedor, string correo)
        {
            try
            {
                // Checks whether an email is already in use within the company, passing the
                // supplier id as @IdProveedorExistente so the function can tell that supplier's
                // own record apart.
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorCorreoExists", Connection, Transaction);
                sqlStatement.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                sqlStatement.Parameters.Add("@IdProveedorExistente", DbType.Int32).Value = idProveedor;
                sqlStatement.Parameters.Add("@Correo", DbType.String).Value = correo;
                bool existe = (bool)sqlStatement.GetScalar();
                return existe;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del correo electrónico: " + correo  + " del proveedor "+ idProveedor.ToString() , ex);
            }
        }

        /// <summary>
        /// Returns the user id that fxProveedorLogin yields for the email and password pair; the
        /// scalar is unboxed to int, so a null result throws and comes back as the login
        /// BusinessException.
        /// </summary>
        public int Login(string correo, string password)
        {
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorLogin", Connection, Transaction);
                sqlStatement.Parameters.Add("@Correo", DbType.String).Value = correo;
                sqlStatement.Parameters.Add("@Password", DbType.String).Value = password;
                int idUsuario = (int)sqlStatement.GetScalar();
                return idUsuario;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al iniciar sesión con las credenciales del proveedor: " + correo, ex);
            }
        }

        /// <summary>
        /// Finds the supplier tied to a portal user in a company and returns it from the catalog
        /// cache.
        /// </summary>
        public ProveedorInfo GetDetailByUser(int idUsuario, int idEmpresa)
        {
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorByUser", Connection, Transaction);
                sqlStatement.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sqlStatement.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                int idProveedor = (int)sqlStatement.GetScalar();
                // Only a positive id loads the supplier; zero or less leads to the not-found
                // error, which the catch then wraps in the generic load error.
                if (idProveedor > 0)
                {
                    ProveedorInfo proveedor = GetDetailFromCache(idProveedor);
                    return proveedor;
                }
                throw new BusinessException("No se encontró un proveedor con el id de usuario: " + idUsuario.ToString() + " en la empresa: " + idEmpresa.ToString());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del proveedor basado en su usuario: " + idUsuario.ToString() , ex);
            }
        }

        /// <summary>
        /// Lists the companies linked to a supplier's portal user.
        /// </summary>
        public DataTable LoadEmpresas(int idUsuario)
        {
            // Starts as null; when the function fails the catch throws, so callers never receive
            // this null.
            DataTable table = null;
            try
            {
                FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxProveedorEmpresas", Connection, Transaction);
                sqlStatement.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                table = sqlStatement.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de empresas asociadas al usuario del proveedor.", ex);
            }
            return table;
        }


        #endregion


        #region PreRegistro

        /// <summary>
        /// Stores a pre-registration with RFC, trade name, legal name, email and password through
        /// ProveedoresPreRegistroINS.
        /// </summary>
        public void PreRegistrar(ProveedorPreRegistro preRegistro)
        {
            try
            {
                var regService = new StoredProcedure(DbSchema, "ProveedoresPreRegistroINS", Connection, Transaction);
                regService.Parameters.Add("@RFC", DbType.String).Value = preRegistro.RFC;
                regService.Parameters.Add("@NombreComercial", DbType.String).Value = preRegistro.NombreComercial;
                regService.Parameters.Add("@RazonSocial", DbType.String).Value = preRegistro.RazonSocial;
                regService.Parameters.Add("@Correo", DbType.String).Value = preRegistro.Correo;
                regService.Parameters.Add("@Password", DbType.String).Value = preRegistro.Password;
                regService.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al pre registrar el contacto del proveedor.", ex);
            }            
        }
        
        /// <summary>
        /// Returns whether a pre-registration already uses this email.
        /// </summary>
        public bool PreRegistroExist(string correo)
        {
            try
            {
                var exists = new FunctionSQL(DbSchema, "fxProveedoresPreRegistroExists", Connection, Transaction);
                exists.Parameters.Add("@correo", DbType.String).Value = correo;
                bool existe = (bool)exists.GetScalar();
                return existe;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buescar preregistro.", ex);
                
            }
        }

        /// <summary>
        /// Marks a pre-registration with the supplier id created from it through
        /// ProveedoresPreRegistroUPD.
        /// </summary>
        public void  PreRegistroMarcar(int idPreRegistro, int idProveedor)
        {
            try
            {
                var regService = new StoredProcedure(DbSchema, "ProveedoresPreRegistroUPD", Connection, Transaction);
                regService.Parameters.Add("@IdPreRegistro", DbType.String).Value = idPreRegistro;
                regService.Parameters.Add("@IdProveedor", DbType.String).Value = idProveedor;
                regService.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar el preregistro", ex);

            }
        }
        
        /// <summary>
        /// Deletes a pre-registration by id through ProveedoresPreRegistrosDEL.
        /// </summary>
        public void PreRegistroEliminar(int idPreRegistro)
        {
            try
            {
                var regService = new StoredProcedure(DbSchema, "ProveedoresPreRegistrosDEL", Connection, Transaction);
                regService.Parameters.Add("@IdPreRegistro", DbType.String).Value = idPreRegistro;
                regService.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el preregistro", ex);

            }
        }

        /// <summary>
        /// Loads every pre-registration into a DataTable and converts its rows to
        /// ProveedorPreRegistro objects with the ToList extension; runs on Connection only.
        /// </summary>
        public List<ProveedorPreRegistro> PreRegistros()
        {
            List<ProveedorPreRegistro> lista = null;
            try
            {
                var regService = new FunctionSQL(DbSchema, "fxProveedoresPreRegistroLST", Connection);
                var dt = new DataTable();
                regService.Fill(dt);
                // The list stays null until this line succeeds; a failure throws, so callers get a
                // list or an exception.
                lista = dt.ToList<ProveedorPreRegistro>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar proveedores pre-registrados.", ex);
            }
            return lista;
        }

        #endregion

        /// <summary>
        /// Returns the supplier email table for a company; unlike most methods here it has no
        /// try/catch, so database errors reach the caller unwrapped.
        /// </summary>
        public DataTable GetProveedoresCorreo(int idEmpresa)
        {
            FunctionSQL sqlStatement = new FunctionSQL(DbSchema, "fxGetCorreosProveedores", Connection);
            sqlStatement.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
            return sqlStatement.GetTable();
        }
        #region Constructors


        /// <summary>
        /// Main constructor: the base receives the "Purchasing" schema and "Proveedores" catalog,
        /// then the connection and transaction are stored for every query this service builds.
        /// </summary>
        public ProveedorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
                : base("Purchasing", "Proveedores", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Passes a null transaction, so commands built by this instance run without one.
        /// </summary>
        public ProveedorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Passes a null connection; the calls above then depend on whatever the data layer does
        /// with a null connection.
        /// </summary>
        public ProveedorService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal parameterless constructor that chains with Guid.Empty as the session id.
        /// </summary>
        internal ProveedorService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills a supplier from the catalog row and then loads its contributor, beneficiary and
        /// portal user through their own services, each only when the row holds a positive id for
        /// it.
        /// </summary>
        public override void GetDetail(int idProveedor, ProveedorInfo proveedor, bool checkStatus)
        {

            // The base call comes first because the fields below are read from ItemInfo after it
            // returns.
            base.GetDetail(idProveedor, proveedor, checkStatus);


            proveedor.IdTipoProveedor = (int)ItemInfo["IdProveedorTipo"];
            proveedor.Nombre = ItemInfo["Nombre"].ToString();

            proveedor.Domicilio.Calle = ItemInfo["Calle"].ToString();
            proveedor.Domicilio.NumeroExterior = ItemInfo["NumExt"].ToString();
            proveedor.Domicilio.NumeroInterior = ItemInfo["NumInt"].ToString();
            proveedor.Domicilio.Colonia = ItemInfo["Colonia"].ToString();
            proveedor.Domicilio.CodigoPostal = ItemInfo["CP"].ToString();
            proveedor.Domicilio.IdPoblacion = (int)ItemInfo["IdPoblacion"];

            proveedor.Telefono = ItemInfo["Telefono"].ToString();
            proveedor.Fax = ItemInfo["Fax"].ToString();
            proveedor.Correo = ItemInfo["Correo"].ToString();
            proveedor.Celular = ItemInfo["Celular"].ToString();
            proveedor.PaginaWeb = ItemInfo["PagWeb"].ToString();

            proveedor.DiasAnticipo = (int)ItemInfo["DiasAnticipo"];
            // The stored advance fraction becomes a percent, for example 0.3 becomes 30; Update
            // divides it back by 100.
            proveedor.PorcentajeAnticipo = ((decimal)ItemInfo["PorcAnticipo"]) * 100;
            proveedor.ComprobanteFiscal = (bool)ItemInfo["ComprobanteFiscal"];
            proveedor.IdCuenta = (int)ItemInfo["IdCuenta"];




            // A zero id leaves proveedor.Contribuyente as it was on entry; the same holds for the
            // beneficiary and user below.
            int idContribuyente = (int)ItemInfo["IdContribuyente"];
            if (idContribuyente > 0)
            {
                ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);
                contribuyenteService.GetDetail(idContribuyente, proveedor.Contribuyente, false);
            }

            int idBeneficiario = (int)ItemInfo["IdBeneficiario"];
            if (idBeneficiario > 0)
            {
                BeneficiarioService beneficiarioService = new BeneficiarioService(SessionID, Connection, Transaction);
                beneficiarioService.GetDetail(idBeneficiario, proveedor.Beneficiario, false);
            }

            // Usuario is filled only when IdUsuario is positive, and the portal methods test
            // Usuario.Identity against zero to decide whether the supplier already has a user.
            int idUsuario = (int)ItemInfo["IdUsuario"];
            if (idUsuario > 0)
            {
                UsuarioService service = new UsuarioService(SessionID, Connection, Transaction);
                service.GetDetail(idUsuario, proveedor.Usuario, false);
            }

        }

        /// <summary>
        /// Saves a supplier together with its contributor and beneficiary records once ValidateInfo
        /// passes, and returns the saved supplier.
        /// </summary>
        public override ProveedorInfo Update(ProveedorInfo proveedor)
        {

            // ValidateInfo throws for an RFC on the EFO list, so the null return below only
            // happens when the base validation answers false.
            if (ValidateInfo(proveedor))
            {
                ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);
                // The contributor is saved first because the supplier row stores its Identity in
                // @IdContribuyente.
                proveedor.Contribuyente = contribuyenteService.Update(proveedor.Contribuyente);

                BeneficiarioService beneficiarioService = new BeneficiarioService(SessionID, Connection, Transaction);
                // The beneficiary is kept in step with the supplier: same name, branch and
                // company, and type "P".
                proveedor.Beneficiario.Nombre = proveedor.Nombre;
                proveedor.Beneficiario.TipoBeneficiario = "P";
                proveedor.Beneficiario.IdBranch = proveedor.IdBranch;
                proveedor.Beneficiario.IdCompany = proveedor.IdCompany;
                proveedor.Beneficiario = beneficiarioService.Update(proveedor.Beneficiario);

                // Parameters are added to the base's SPUpdate before base.Update runs it, so all
                // supplier columns are bound by the time the base executes the procedure.
                SPUpdate.Parameters.Add("@IdProveedorTipo", DbType.Int32).Value = proveedor.IdTipoProveedor;
                SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = proveedor.Nombre;
                SPUpdate.Parameters.Add("@Calle", DbType.String).Value = proveedor.Domicilio.Calle;
                SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = proveedor.Domicilio.NumeroExterior;
                SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = proveedor.Domicilio.NumeroInterior;
                SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = proveedor.Domicilio.Colonia;
                SPUpdate.Parameters.Add("@CP", DbType.String).Value = proveedor.Domicilio.CodigoPostal;
                SPUpdate.Parameters.Add("@IdPoblacion", DbType.Int32).Value = proveedor.Domicilio.IdPoblacion;
                SPUpdate.Parameters.Add("@Telefono", DbType.String).Value = proveedor.Telefono;
                SPUpdate.Parameters.Add("@Fax", DbType.String).Value = proveedor.Fax;
                SPUpdate.Parameters.Add("@Celular", DbType.String).Value = proveedor.Celular;
                SPUpdate.Parameters.Add("@Correo", DbType.String).Value = proveedor.Correo;
                SPUpdate.Parameters.Add("@PagWeb", DbType.String).Value = proveedor.PaginaWeb;
                SPUpdate.Parameters.Add("@DiasAnticipo", DbType.Int32).Value = proveedor.DiasAnticipo;
                SPUpdate.Parameters.Add("@PorcAnticipo", DbType.Decimal).Value = proveedor.PorcentajeAnticipo / 100;
                SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = proveedor.IdCuenta;
                SPUpdate.Parameters.Add("@IdContribuyente", DbType.Int32).Value = proveedor.Contribuyente.Identity;
                SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = proveedor.Beneficiario.Identity;
                SPUpdate.Parameters.Add("@ComprobanteFiscal", DbType.Boolean).Value = proveedor.ComprobanteFiscal;
                // The base update runs after the contributor and beneficiary saves because the
                // supplier row needs both their identities.
                ProveedorInfo prov = base.Update(proveedor);
                // The beneficiary is saved a second time once the supplier's identity is known, so
                // its IdReferencia points at the saved supplier, including a newly created one.
                proveedor.Beneficiario.IdReferencia = prov.Identity;
                beneficiarioService.Update(proveedor.Beneficiario);

                return prov;
            }
            else
                return null;
        }

        /// <summary>
        /// Adds the EFO check in front of the base validation, using the supplier's Code as the RFC
        /// and its company.
        /// </summary>
        protected override bool ValidateInfo(ProveedorInfo info)
        {
            // A match throws immediately, so base validation is never reached for such an RFC.
            if (IsEfo(info.Code, info.IdCompany))
                throw new BusinessException("El RFC se encuentra enla lista de EFO´s");
            return base.ValidateInfo(info);
        }

        /// <summary>
        /// Returns a new, empty ProveedorInfo for the base catalog to use as a blank record.
        /// </summary>
        public override ProveedorInfo Create()
        {
            return (new ProveedorInfo());
        }


        #endregion
    }
}
