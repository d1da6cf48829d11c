/*
 * Manages budget documents for the purchasing module, reading and writing through SQL functions
 * and stored procedures in the Purchasing schema. Every query and procedure runs on the Connection
 * and Transaction given to the constructor, so all of one service's work shares them. Reading a
 * budget goes through GetDetail, which takes header values from DocInfo after the base call and
 * rebuilds each detail line with its concept, article and service rows. Saving and changing a
 * budget writes each detail line first and then uses the detail id returned by the database to
 * write that line's child rows. Moving money against a category goes through one procedure with a
 * concept code, and a PDF is rendered from a report definition stored for the company.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Business.General;
using Miratix.Business.Compras.Informes;
using Miratix.Kernel.General;
using Microsoft.Reporting.WebForms;

using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    public class PresupuestosService:DocumentService<PresupuestosInfo, PresupuestosDetail>
    {
        /// <summary>
        /// Returns the budget categories available to a department for a given budget; any failure
        /// is rethrown with the caught exception's text concatenated into the message, so no inner
        /// exception is attached.
        /// </summary>
        public System.Data.DataTable LoadCategoriasPresupuestales(int IdDepartamento, string IdPresupuesto)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                // A null budget id is sent as an empty string, so the parameter always carries a
                // string value.
                if (IdPresupuesto == null) IdPresupuesto = "";

                // Built with the connection only and no transaction, so this lookup does not join
                // any transaction the service was given.
                FunctionSQL sp = new FunctionSQL("[Purchasing]", "[fxCategoriasPresupuestalesByDepartamentoLST]", this.Connection);
                sp.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                dt = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return dt;
        }

        /// <summary>
        /// Returns the articles for a category and budget, following the same null-id handling and
        /// error wrapping as LoadCategoriasPresupuestales.
        /// </summary>
        public System.Data.DataTable LoadArticulosCategoria(int IdCategoria, string IdPresupuesto)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                if (IdPresupuesto == null) IdPresupuesto = "";

                FunctionSQL sp = new FunctionSQL("[Purchasing]", "[fxPresupuestoArticulos]", this.Connection);
                sp.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = IdCategoria;
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                dt = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return dt;
        }

        /// <summary>
        /// Returns the services for a category and budget, the service counterpart of
        /// LoadArticulosCategoria.
        /// </summary>
        public System.Data.DataTable LoadServiciosCategoria(int IdCategoria, string IdPresupuesto)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                if (IdPresupuesto == null) IdPresupuesto = "";

                FunctionSQL sp = new FunctionSQL("[Purchasing]", "[fxPresupuestoServicios]", this.Connection);
                sp.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = IdCategoria;
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                dt = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return dt;
        }

        /// <summary>
        /// Lists the categories of a budget that include the given article; unlike the loaders
        /// above, a null budget id is passed through unchanged.
        /// </summary>
        public System.Data.DataTable LoadCategoriasConArticulo(string IdPresupuesto, int IdArticulo)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                FunctionSQL sp = new FunctionSQL("[Purchasing]", "[fxPresupuestosCategoriasArticuloSEL]", this.Connection);
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                sp.Parameters.Add("@IdArticulo", System.Data.DbType.Int32).Value = IdArticulo;
                dt = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return dt;
        }

        /// <summary>
        /// Service counterpart of LoadCategoriasConArticulo.
        /// </summary>
        public System.Data.DataTable LoadCategoriasConServicio(string IdPresupuesto, int IdServicio)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                FunctionSQL sp = new FunctionSQL("[Purchasing]", "[fxPresupuestosCategoriasServicioSEL]", this.Connection);
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                sp.Parameters.Add("@IdServicio", System.Data.DbType.Int32).Value = IdServicio;
                dt = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return dt;
        }
        /// <summary>
        /// Returns the budgets of a department as a list for selection, converting the returned
        /// table to PresupuestoItem objects; unlike the loaders above it runs inside the service's
        /// transaction.
        /// </summary>
        public List<PresupuestoItem> PresupuestosLoadListByDepartamento(int IdDepartamento)
        {
            List<PresupuestoItem> list = new List<PresupuestoItem>();

            try
            {
                DataTable dtPresupuestos = new DataTable();
                FunctionSQL Sp = new FunctionSQL("Purchasing", "fxPresupuestosCBO", Connection, Transaction);
                Sp.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = IdDepartamento;


                Sp.Fill(dtPresupuestos);
                list = dtPresupuestos.ToList<PresupuestoItem>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }

            return list;
        }

        public void PresupuestosCatDetUpdate(CategoriaDetail presupuestoCatDetail,int IdPresupuestoDet,string IdPresupuesto,DateTime FechaSys)
        {
           
            try
            {
                StoredProcedure sp = new StoredProcedure("Purchasing", "PresupuestosCatDetUPD", Connection, Transaction);
                sp.Parameters.Add("@IdPresupuestoCatDet",System.Data.DbType.Int32).Value= presupuestoCatDetail.ID;
                sp.Parameters.Add("@IdPresupuestoDet", System.Data.DbType.Int32).Value = IdPresupuestoDet;
                sp.Parameters.Add("@IdPresupuesto",DbType.String).Value= IdPresupuesto;
                sp.Parameters.Add("@FechaSys",DbType.DateTime).Value= FechaSys;
                sp.Parameters.Add("@Descripcion", DbType.String).Value = presupuestoCatDetail.Descripcion;
                // Both the article and service ids are always sent; MapDetails later sorts a row
                // by which of them is above zero.
                sp.Parameters.Add("@IdServicio",DbType.Int32).Value= presupuestoCatDetail.IdServicio;
                sp.Parameters.Add("@IdArticulo", DbType.Int32).Value= presupuestoCatDetail.IdArticulo;
                sp.Parameters.Add("@MontoPresupuesto", DbType.Decimal).Value= presupuestoCatDetail.MontoPresupuesto;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar los articulos y servicios" + ex);
            }
           
        }

        /// <summary>
        /// Lock and Unlock call the same procedure and differ only in the status letter, "A" here
        /// and "C" in Lock.
        /// </summary>
        public void Unlock(string IdPresupuesto)
        {
            try
            {
                StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestosActivar", Connection, Transaction);
                Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                Sp.Parameters.Add("@Estatus", System.Data.DbType.String).Value = "A";
                Sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al intentar habilitar el presupuesto.", ex);
            }
        }

        public void Lock(string IdPresupuesto)
        {
            try
            {
                StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestosActivar", Connection, Transaction);
                Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                Sp.Parameters.Add("@Estatus", System.Data.DbType.String).Value = "C";
                Sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al intentar deshabilitar el presupuesto.", ex);
            }


        }

        /// <summary>
        /// Changes the amounts of an existing budget after checking each category against what the
        /// database already holds, then recalculates the header totals.
        /// </summary>
        public void Cambiar(PresupuestosInfo Presupuesto)
        {
            try
            {
                // Loads the stored version so the new amounts are checked against stored reserved
                // and used amounts, not against values supplied by the caller.
                PresupuestosInfo PresupuestoValidacion = this.GetDetail(Presupuesto.Identity);
                Presupuesto.Details.ToList().ForEach(DetailUpdate =>
                {
                    PresupuestosDetail DetailValidacion = PresupuestoValidacion.Details.Find(CP => CP.IdCategoriaPresupuestal == DetailUpdate.IdCategoriaPresupuestal);
                    // Categories not present in the stored budget have nothing reserved or used
                    // yet, so they skip the check and are written directly.
                    if(DetailValidacion != null)
                    {
                        // The new amount must cover reserved plus used: with 300 reserved and 200
                        // used, a new amount of 450 gives 450 - 300 - 200 = -50 and throws.
                        if ((DetailUpdate.MontoPresupuesto - DetailValidacion.MontoApartado - DetailValidacion.MontoUtilizado) < 0)
                        {
                            // This exception is caught by the outer catch and rewrapped, so
                            // callers see it as the inner exception of "Problemas al cambiar el
                            // presupuesto.".
                            throw new BusinessException("La categoria presupuestal se establecio con un monto de $" + DetailUpdate.MontoPresupuesto.ToString("#.00") + " cuando el apartado y utilizado suman $" + (DetailValidacion.MontoApartado + DetailValidacion.MontoUtilizado).ToString("#.00"));
                        }
                        
                    }
                    // Lines are written one at a time inside the loop, so any lines written before
                    // a failing check have already been sent to the database.
                    this.CambiarDetalle(Presupuesto.Identity, Presupuesto.FechaSys, DetailUpdate);
                });

                // Runs only after every detail line has been written, so the totals it sums
                // include all the changes.
                StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestoSumarizarTotales", Connection, Transaction);
                Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = Presupuesto.Identity;
                Sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al cambiar el presupuesto.", ex);
            }
        }

        /// <summary>
        /// Writes one detail line through PresupuestosDetChange and then its child rows, using the
        /// same steps as UpdateDetail.
        /// </summary>
        private void CambiarDetalle(string IdPresupuesto, DateTime FechaPresupuesto, PresupuestosDetail docDetail)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Purchasing", "PresupuestosDetChange", Connection, Transaction);
                // @ID is input and output: the current detail id goes in, and the id the procedure
                // returns comes back for the child rows.
                sp.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                sp.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = FechaPresupuesto;
                sp.Parameters.Add("@IdCategoriaPresupuestal", System.Data.DbType.Int32).Value = docDetail.IdCategoriaPresupuestal;
                sp.Parameters.Add("@MontoPresupuesto", System.Data.DbType.Decimal).Value = docDetail.MontoPresupuesto;
                // The parameter object is kept before Execute so its output value can be read
                // after the call.
                var spID = sp.Parameters["@ID"];
                sp.Execute();
                int idDetalle = (int)spID.Value;

                // Child rows are written only when marked MODIFIED or when their amount is not
                // zero; unchanged rows with a zero amount are skipped.
                var ConceptosUpdateQuery = docDetail.Conceptos.Where(conc => conc.State == "MODIFIED" || conc.MontoPresupuesto != 0);
                foreach (var concepto in ConceptosUpdateQuery)
                {
                    PresupuestosCatDetUpdate(concepto, idDetalle, IdPresupuesto, FechaPresupuesto);
                }

                var ArticulosUpdateQuery = docDetail.Articulos.Where(art => art.State == "MODIFIED" || art.MontoPresupuesto != 0);
                foreach (var articulo in ArticulosUpdateQuery)
                {
                    PresupuestosCatDetUpdate(articulo, idDetalle, IdPresupuesto, FechaPresupuesto);
                }

                var ServiciosUpdateQuery = docDetail.Servicios.Where(serv => serv.State == "MODIFIED" || serv.MontoPresupuesto != 0);
                foreach (var servicio in ServiciosUpdateQuery)
                {
                    PresupuestosCatDetUpdate(servicio, idDetalle, IdPresupuesto, FechaPresupuesto);
                }
                    
            }
            catch (Exception ex)
            {
                // A database error naming the CK__PresupuestosDet constraint is reported as an
                // attempt to exceed the available budget; any other error gets the generic
                // message.
                if(ex.InnerException != null && ex.InnerException.Message.Contains("CK__PresupuestosDet"))
                    throw new BusinessException("Se esta intentado rebasar el presupuesto disponible", ex);

                throw new BusinessException("Problemas al intentar cambiar el presupuesto.", ex);
            }
        }

        /// <summary>
        /// Reserves an amount against a category, recorded with the given document id.
        /// </summary>
        public void Apartar(string IdPresupuesto, int IdCategoriaPresupuestal, decimal Monto, string IdDocumento)
        {
            Afectar("A", IdPresupuesto, IdCategoriaPresupuestal, Monto, IdDocumento);
        }

        /// <summary>
        /// Records an amount as used directly, with concept code "U".
        /// </summary>
        public void Utilizar(string IdPresupuesto, int IdCategoriaPresupuestal, decimal Monto, string IdDocumento)
        {
            Afectar("U", IdPresupuesto, IdCategoriaPresupuestal, Monto, IdDocumento);
        }

        /// <summary>
        /// Records use of an amount through concept code "UA"; Apartar, Utilizar and
        /// UtilizarApartado all go through Afectar and differ only in this code.
        /// </summary>
        public void UtilizarApartado(string IdPresupuesto, int IdCategoriaPresupuestal, decimal Monto, string IdDocumento)
        {
            Afectar("UA", IdPresupuesto, IdCategoriaPresupuestal, Monto, IdDocumento);
        }

        /// <summary>
        /// Sends one movement to PresupuestoAfectar; the amount is passed as given and any limit is
        /// enforced by the database, whose constraint error is translated below.
        /// </summary>
        private void Afectar(string Concepto, string IdPresupuesto, int IdCategoriaPresupuestal, decimal Monto, string IdDocumento)
        {
            try
            {
                StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestoAfectar", Connection, Transaction);
                Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                Sp.Parameters.Add("@IdCategoriaPresupuestal", System.Data.DbType.Int32).Value = IdCategoriaPresupuestal;
                Sp.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = Monto;
                Sp.Parameters.Add("@Concepto", System.Data.DbType.String).Value = Concepto;
                Sp.Parameters.Add("@IdDocumento", System.Data.DbType.String).Value = IdDocumento;
                Sp.Execute();
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException.Message.Contains("CK__PresupuestosDet"))
                    throw new BusinessException("Se esta intentado rebasar el presupuesto disponible", ex);

                throw new BusinessException("Problemas al intentar afectar el presupuesto.", ex);
            }
        }

        /// <summary>
        /// Runs when the APPLY activity is applied; it has no catch, so database errors reach the
        /// caller unwrapped.
        /// </summary>
        private void InicializarActivity(PresupuestosInfo Presupuesto)
        {

            StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestoInicializar", Connection, Transaction);
            Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = Presupuesto.Identity;
            Sp.Execute();
        }

        /// <summary>
        /// Cancelling is allowed only while the budget has had no movements, that is while the
        /// total equals the available amount.
        /// </summary>
        private void InicializarCancelActivity(PresupuestosInfo Presupuesto)
        {
            // For example, a budget of 1000 with 800 available has 200 reserved or used, so it
            // throws.
            if (Presupuesto.MontoPresupuesto != Presupuesto.MontoDisponible)
            {
                throw new BusinessException("El presupuesto ya ha tenido afectaciones y no se puede cancelar.");
            }
            StoredProcedure Sp = new StoredProcedure("Purchasing", "PresupuestoInicializarCNL", Connection, Transaction);
            Sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = Presupuesto.Identity;
            Sp.Execute();
        }

        /// <summary>
        /// For departments whose budget type is "C", header totals are replaced by the sums of the
        /// detail lines not marked DELETED; other departments keep the header values. Departamento
        /// must be set, which GetDetail does before calling this.
        /// </summary>
        private PresupuestosInfo RecalcularMontos(PresupuestosInfo Presupuesto)
        {
            if (Presupuesto.Departamento.TipoPresupuesto == "C")
            {
                var DetallesVigentes = Presupuesto.Details.Where(det => det.State != "DELETED");
                // With lines of 500 and 300 and a deleted line of 200, the total becomes 800.
                Presupuesto.MontoPresupuesto = DetallesVigentes.Sum(det => det.MontoPresupuesto);
                Presupuesto.MontoUtilizado = DetallesVigentes.Sum(det => det.MontoUtilizado);
                Presupuesto.MontoApartado = DetallesVigentes.Sum(det => det.MontoApartado);
                Presupuesto.MontoDisponible = DetallesVigentes.Sum(det => det.MontoDisponible);
            }
            return Presupuesto;
        }

        #region Metodos Principales

        public override PresupuestosInfo Create()
        {
            return new PresupuestosInfo();
        }

        /// <summary>
        /// Builds a full budget by reading header columns from DocInfo, which must hold the header
        /// row read by the base call, so the base call has to come first.
        /// </summary>
        public override PresupuestosInfo GetDetail(string documentId)
        {
            PresupuestosInfo Presupuesto = base.GetDetail(documentId); ;
            // Direct casts are used, so a null database value in any of these columns throws here.
            Presupuesto.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            Presupuesto.IdPeriodo = this.DocInfo["IdPeriodo"].ToString();
            Presupuesto.FechaPeriodo = (DateTime)this.DocInfo["FechaPeriodo"];
            Presupuesto.IdDepartamento = (int)this.DocInfo["IdDepartamento"];
            DepartamentoService dService = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);
            Presupuesto.Departamento = dService.GetDetailFromCache(Presupuesto.IdDepartamento);
            Presupuesto.MontoPresupuesto = (decimal)DocInfo["MontoPresupuesto"];
            Presupuesto.MontoUtilizado = (decimal)DocInfo["MontoUtilizado"];
            Presupuesto.MontoApartado = (decimal)DocInfo["MontoApartado"];
            Presupuesto.MontoDisponible = (decimal)DocInfo["MontoDisponible"];
            Presupuesto.Estatus = DocInfo["Estatus"].ToString();
            // Runs after Departamento is set, because the recalculation checks the department's
            // budget type.
            Presupuesto = this.RecalcularMontos(Presupuesto);
            return Presupuesto;
        }

        /// <summary>
        /// Replaces the detail lines mapped by the base class with PresupuestoCategoriaDetail
        /// objects that carry their category and child rows.
        /// </summary>
        protected override void MapDetails(PresupuestosInfo document, DataTable details)
        {
           base.MapDetails(document, details);
            document.Details.Clear();
            // All child rows of the budget are loaded in one call and then split among the lines
            // in memory by IdPresupuestoDet.
            var detalleCategorias = this.loadCategoriasDetail(document.Identity, document.FechaSys);
            
            // The table is serialized to JSON and parsed back as an array, with one object per
            // row, so each row can be turned into a PresupuestoCategoriaDetail by matching column
            // names to property names.
            string jsonString = JsonConvert.SerializeObject(details);
            var json = Newtonsoft.Json.Linq.JArray.Parse(jsonString);

            foreach (Newtonsoft.Json.Linq.JObject content in json)
            {
                PresupuestoCategoriaDetail PresupuestoDetail = content.ToObject<PresupuestoCategoriaDetail>();

                // A new category service is created for every row; the category itself comes from
                // cache.
                CategoriasPresupuestalesService CatService = new CategoriasPresupuestalesService(this.SessionID, this.Connection, this.Transaction);
                PresupuestoDetail.CategoriaPresupuestal = CatService.GetDetailFromCache(PresupuestoDetail.IdCategoriaPresupuestal);

                var detalleCategoriaQuery = detalleCategorias.Where(categorias => categorias.IdPresupuestoDet == PresupuestoDetail.ID);

                foreach (var detalle in detalleCategoriaQuery)
                {
                    // Rows with neither an article nor a service are concepts; an article id above
                    // zero puts the row in Articulos even when a service id is also set; a row
                    // whose ids are both below zero, or one negative and the other zero, goes into
                    // no list.
                    if(detalle.IdArticulo == 0 && detalle.IdServicio == 0)
                        PresupuestoDetail.Conceptos.Add(detalle);
                    else if(detalle.IdArticulo > 0)
                        PresupuestoDetail.Articulos.Add(detalle);
                    else if (detalle.IdServicio > 0)
                        PresupuestoDetail.Servicios.Add(detalle);
                }

                document.Details.Add(PresupuestoDetail);
            }
        }

        /// <summary>
        /// Returns every concept, article and service row of a budget at the given date as
        /// CategoriaDetail objects, for MapDetails to group by detail line.
        /// </summary>
        public List<CategoriaDetail> loadCategoriasDetail(string IdPresupuesto, DateTime FechaSys)
        {
            try
            {
                FunctionSQL sp = new FunctionSQL("Purchasing", "fxPresupuestosCategoriasDet", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = IdPresupuesto;
                sp.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = FechaSys;

                DataTable dt = sp.GetTable();

                List<CategoriaDetail> CategoriasDetailList = dt.ToList<CategoriaDetail>();


                return CategoriasDetailList;
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al cargar los articulos y servicios de las categorias presupuestales: ", ex);
            }
            
        }
        

        /// <summary>
        /// Saves the header, recalculating the totals first so that, for type "C" departments, the
        /// saved MontoPresupuesto matches the sum of the lines.
        /// </summary>
        public override PresupuestosInfo Update(PresupuestosInfo presupuestos)
        {
            try
            {
                presupuestos = this.RecalcularMontos(presupuestos);
                // These parameters are added to the base class's update procedure before
                // base.Update runs it.
                this.SPUpdate.Parameters.Add("@FechaAfectacion", System.Data.DbType.DateTimeOffset).Value = presupuestos.FechaAfectacion;
                this.SPUpdate.Parameters.Add("@IdPeriodo", System.Data.DbType.String).Value = presupuestos.IdPeriodo;
                this.SPUpdate.Parameters.Add("@FechaPeriodo", System.Data.DbType.DateTime).Value = presupuestos.FechaPeriodo;
                this.SPUpdate.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = presupuestos.IdDepartamento;
                this.SPUpdate.Parameters.Add("@MontoPresupuesto", System.Data.DbType.Decimal).Value = presupuestos.MontoPresupuesto;
                this.SPUpdate.Parameters.Add("@Estatus", System.Data.DbType.String).Value = presupuestos.Estatus;
                presupuestos = base.Update(presupuestos);
            }
            catch (CustomErrorException cex)
            {
                // Errors raised as CustomErrorException keep their message for the user.
                throw new BusinessException(cex.Message, cex);
            }
            catch (Exception ex)
            {
                // A database message saying the department and period already exist is shown as it
                // is; all other errors get the generic header message.
                if(ex.InnerException != null && ex.InnerException.Message.ToString().Contains("departamento y periodo ya existen")) 
                    throw new BusinessException(ex.InnerException.Message, ex);

                throw new BusinessException("Error al guardar el encabezado de los presupuestos", ex);
            }

            return presupuestos;
        }

        public override PresupuestosDetail CreateDetail()
        {
            return new PresupuestosDetail();
        }

        /// <summary>
        /// Writes one detail line and its changed child rows for the base save, using the
        /// document's id and date; it has no catch, so errors leave this method unwrapped.
        /// </summary>
        protected override void UpdateDetail(PresupuestosInfo document, PresupuestosDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("Purchasing", "PresupuestosDetUPD", this.Connection, this.Transaction);
            // As in CambiarDetalle, the id goes in and comes back so the child rows below point to
            // the saved line.
            sp.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdCategoriaPresupuestal", System.Data.DbType.Int32).Value = docDetail.IdCategoriaPresupuestal;
            sp.Parameters.Add("@MontoPresupuesto", System.Data.DbType.Decimal).Value = docDetail.MontoPresupuesto;
            var spID = sp.Parameters["@ID"];
            sp.Execute();
            int idDetalle = (int)spID.Value;

            // Same filter as CambiarDetalle: only rows marked MODIFIED or with a non-zero amount
            // are written.
            var ConceptosUpdateQuery = docDetail.Conceptos.Where(conc => conc.State == "MODIFIED" || conc.MontoPresupuesto != 0);
            foreach (var concepto in ConceptosUpdateQuery)
            {
                PresupuestosCatDetUpdate(concepto, idDetalle, document.Identity, document.FechaSys);
            }

            var ArticulosUpdateQuery = docDetail.Articulos.Where(art => art.State == "MODIFIED" || art.MontoPresupuesto != 0);
            foreach (var articulo in ArticulosUpdateQuery)
            {
                PresupuestosCatDetUpdate(articulo, idDetalle, document.Identity, document.FechaSys);
            }

            var ServiciosUpdateQuery = docDetail.Servicios.Where(serv => serv.State == "MODIFIED" || serv.MontoPresupuesto != 0);
            foreach (var servicio in ServiciosUpdateQuery)
            {
                PresupuestosCatDetUpdate(servicio, idDetalle, document.Identity, document.FechaSys);
            }
        }

        /// <summary>
        /// Only the activity tagged "APPLY" does work here; any other activity is ignored.
        /// </summary>
        protected override void ApplyActivity(PresupuestosInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if(activity.Tag == "APPLY")
            {
                InicializarActivity(document);
            }
        }

        /// <summary>
        /// Cancelling the APPLY activity first checks for movements, then runs the cancel
        /// procedure.
        /// </summary>
        protected override void CancelActivity(PresupuestosInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "APPLY")
            {
                // This check runs before the identical one in InicializarCancelActivity, so its
                // message is the one callers see on this path.
                if (document.MontoPresupuesto != document.MontoDisponible)
                {
                    throw new BusinessException("No es posible cancelar presupuestos que ya tienen movimientos afectados. Debe cancelar antes estos movimientos");
                }
                InicializarCancelActivity(document);
            }
        }
        #endregion


        #region Reportes

        /// <summary>
        /// Crea un archivo PDF temporal del presupuesto
        /// </summary>
        public FileLink GenerarPdf(string IdPresupuesto)
        {
            try
            {
                FileLink fileLink = new FileLink();

                // The PDF bytes are saved as a temporary file, and the link returned carries that
                // file's URI with the budget id as the file name.
                byte[] fileContent = GenerarPdfFormato(IdPresupuesto);
                FileService fService = new FileService(this.SessionID, this.Connection, this.Transaction);
                TemporaryFileInfo tempFile = new TemporaryFileInfo();
                tempFile.Content = fileContent;
                tempFile.ContentType = "pdf";
                tempFile.Extension = "pdf";
                TemporaryFileInfo tempFileInfo = fService.Save(tempFile);
                fileLink.FileName = IdPresupuesto + ".pdf";
                fileLink.Uri = tempFileInfo.FileUri;
                return fileLink;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el archivo PDF temporal del Presupuesto: " + IdPresupuesto, ex);
            }

        }
        /// <summary>
        /// Renders the budget as PDF bytes using the report definition the company has set as its
        /// budget format.
        /// </summary>
        protected byte[] GenerarPdfFormato(string IdPresupuesto)
        {
            FunctionSQL catFunc = new FunctionSQL("Purchasing", "fxPresupuestoRPT", this.Connection, this.Transaction);
            catFunc.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value =  IdPresupuesto;
            DataTable dt = catFunc.GetTable();
            // The branch comes from the first report row and stays 0 when the function returns no
            // rows.
            int IdSucursal = 0;
            if (dt.Rows.Count > 0)
                IdSucursal = (int)dt.Rows[0]["IdSucursal"];

            SucursalService SucService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
            var SucursalDetail = SucService.GetDetailFromCache(IdSucursal);

            EmpresaService ecService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            // The company is found through the branch, and its IdFormatoPresupuesto selects the
            // stored report definition.
            var empresa = ecService.GetDetailFromCache(SucursalDetail.SucursalBase.IdCompany);
            LocalReport CartaRePortViewer = new LocalReport();
            CartaRePortViewer.EnableExternalImages = true;

            FormatoService fService = new FormatoService(this.SessionID, this.Connection, this.Transaction);
            FormatoInfo fDetail = fService.GetDetailFromCache(empresa.IdFormatoPresupuesto);


            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // The stored file content is decoded as UTF-8 text and loaded as the report
            // definition.
            string rdlEmpresa = encoding.GetString(fDetail.Archivo.Content);
            System.IO.StringReader reader = new System.IO.StringReader(rdlEmpresa);
            CartaRePortViewer.LoadReportDefinition(reader);

            Informes.InformesDS.SystemInfoDataTable SysTable = new Informes.InformesDS.SystemInfoDataTable();
            


            // The system row with company name, branch name and logo is added only when the
            // company has a logo; otherwise SystemInfo is an empty table and none of these values
            // reach the report.
            if (empresa.EmpresaBase.Logo.ID != Guid.Empty)
            {
                FileService eService = new FileService(this.SessionID, this.Connection, this.Transaction);
                var row = SysTable.NewSystemInfoRow();
                row.Empresa = empresa.EmpresaBase.Nombre;
                row.Sucursal = SucursalDetail.SucursalBase.Nombre;
                row.Logo = eService.GetContent(empresa.EmpresaBase.Logo.ID);
                SysTable.AddSystemInfoRow(row);
            }

            // The data source names "SystemInfo" and "PresupuestoCatDet" and the parameter
            // "IdPresupuesto" have to match the names used in the stored report definition.
            CartaRePortViewer.DataSources.Add(new ReportDataSource("SystemInfo", SysTable));
            CartaRePortViewer.DataSources.Add(new ReportDataSource("PresupuestoCatDet", dt));
            List<ReportParameter> parameters = new List<ReportParameter>();
            parameters.Add(new ReportParameter("IdPresupuesto", IdPresupuesto));
            CartaRePortViewer.SetParameters(parameters);
            CartaRePortViewer.Refresh();
            string mimeType;
            string encoding1;
            string extension;
            string[] streamIds;
            Warning[] warnings;
            // US letter size, 8.5 by 11 inches, with half-inch margins on every side.
            string deviceInfo = "<DeviceInfo>" +
                                "  <OutputFormat>PDF</OutputFormat>" +
                                "  <PageWidth>8.5in</PageWidth>" +
                                "  <PageHeight>11in</PageHeight>" +
                                "  <MarginTop>0.5in</MarginTop>" +
                                "  <MarginLeft>0.5in</MarginLeft>" +
                                "  <MarginRight>0.5in</MarginRight>" +
                                "  <MarginBottom>0.5in</MarginBottom>" +
                                "</DeviceInfo>";
            warnings = null;
            streamIds = null;
            // Only the rendered bytes are returned; the MIME type, encoding, extension, stream ids
            // and warnings are not used.
            var result = CartaRePortViewer.Render("PDF", deviceInfo, out mimeType, out encoding1, out extension, out streamIds, out warnings);

            return result;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Passes fixed names to the base document service and stores the connection and
        /// transaction that every query and procedure in this class uses.
        /// </summary>
        public PresupuestosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Purchasing", "Presupuestos", "PresupuestosDet", "PURCHASING_BUDGET", "IdPresupuesto", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the main constructor with no transaction.
        /// </summary>
        public PresupuestosService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        {

        }

        /// <summary>
        /// Chains with neither a connection nor a transaction.
        /// </summary>
        public PresupuestosService(Guid sessionID) :
            this(sessionID, null)
        {

        }

        /// <summary>
        /// Uses Guid.Empty as the session id.
        /// </summary>
        internal PresupuestosService()
            : this(Guid.Empty)
        {
        }        

        #endregion
    }
}
