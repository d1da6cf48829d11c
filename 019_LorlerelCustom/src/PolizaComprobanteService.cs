using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace Lorlerel.Custom
{
    public class PolizaComprobanteService : Service
    {
        public PolizaComprobanteService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null)
        {
        }

        public PolizaComprobanteService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
                        : base(sessionID, connection, transaction)
        {
        }

        /// <summary>
        /// Actualiza la información del comprobante que tiene una poliza y 
        /// que por algún motivo tuvo que ser volver a ser importada
        /// </summary>        
        public void UpdatePolizComprobante(PolizaComprobanteInfo polizaComprobante)
        {
            try
            {
                StoredProcedure SPMovimientos = new StoredProcedure("Lorlerel", "PolizasComprobantesUPD", Connection, Transaction);                
                SPMovimientos.Parameters.Add("@IdPolizaTit", DbType.String).Value = polizaComprobante.IdPolizaTit;
                SPMovimientos.Parameters.Add("@FechaPoliza", DbType.DateTime).Value = polizaComprobante.FechaPoliza;
                SPMovimientos.Parameters.Add("@Serie", DbType.String).Value = polizaComprobante.Serie;
                SPMovimientos.Parameters.Add("@Folio", DbType.Int64).Value = polizaComprobante.Folio;
                SPMovimientos.Parameters.Add("@UUID", DbType.String).Value = polizaComprobante.UUID;
                SPMovimientos.Parameters.Add("@Origen", DbType.String).Value = polizaComprobante.Origen;
                SPMovimientos.Parameters.Add("@ComprobanteOrigen", DbType.String).Value = polizaComprobante.ComprobanteOrigen;
                SPMovimientos.Parameters.Add("@Tipo", DbType.String).Value = polizaComprobante.Tipo;
                SPMovimientos.Parameters.Add("@Valido", DbType.Boolean).Value = polizaComprobante.Valido;
                SPMovimientos.Parameters.Add("@Importado", DbType.Boolean).Value = polizaComprobante.Importado;
                SPMovimientos.Parameters.Add("@HoraImportado", DbType.DateTime).Value = polizaComprobante.HoraImportado;
                SPMovimientos.Parameters.Add("@Error", DbType.String).Value = polizaComprobante.Error;
                SPMovimientos.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar el comprobante de la poliza", e);
            }            
        }

        /// <summary>
        /// Actualiza la validación de un comprobante
        /// </summary>        
        public void UpdatePolizaComprobanteValidacion(PolizaComprobanteValidacionInfo validacion)
        {
            try
            {
                StoredProcedure spValidation = new StoredProcedure("Lorlerel", "PolizasComprobantesValidacionUPD", Connection, Transaction);
                spValidation.Parameters.Add("@IdPolizaTit", DbType.String).Value = validacion.IdPolizaTit;
                spValidation.Parameters.Add("@FechaPoliza", DbType.DateTime).Value = validacion.FechaPoliza;
                spValidation.Parameters.Add("@UUID", DbType.String).Value = validacion.UUID;
                spValidation.Parameters.Add("@Origen", DbType.String).Value = validacion.Origen;
                spValidation.Parameters.Add("@CodigoValidacion", DbType.String).Value = validacion.CodigoValidacion;
                spValidation.Parameters.Add("@DescripcionValidacion", DbType.String).Value = validacion.DescripcionValidacion;
                spValidation.Parameters.Add("@ValidacionResultado", DbType.String).Value = validacion.ValidacionResultado;
                spValidation.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar el comprobante de la poliza", e);
            }
        }

        /// <summary>
        /// Regresa la información del comprobante
        /// </summary>
        /// <param name="polizaComprobante">Objeto con los datos necesarios para consultar la poliza</param>
        /// <returns>Regresa el objeto con los datos de la poliza</returns>
        public PolizaComprobanteInfo GetPolizaComprobante(PolizaComprobanteInfo polizaComprobante)
        {
            try
            {
                FunctionSQL Table = new FunctionSQL("Lorlerel", "fxPolizasComprobantesSEL", Connection, Transaction);              
                Table.Parameters.Add("@IdPolizaTit", DbType.String).Value = polizaComprobante.IdPolizaTit;
                Table.Parameters.Add("@FechaPoliza", DbType.DateTime).Value = polizaComprobante.FechaPoliza;                
                Table.Parameters.Add("@UUID", DbType.String).Value = polizaComprobante.UUID;
                Table.Parameters.Add("@Origen", DbType.String).Value = polizaComprobante.Origen;

                DataTable dtPoliza = Table.GetTable();

                // If several rows match, the last one wins. If none match, the input object comes
                // back unchanged with the caller's defaults.
                foreach (DataRow dr in dtPoliza.Rows)
                {
                    polizaComprobante.IdPolizaTit = dr["IdPolizaTit"].ToString();
                    polizaComprobante.FechaPoliza = Convert.ToDateTime(dr["FechaPoliza"]);
                    polizaComprobante.UUID = dr["UUID"].ToString();
                    polizaComprobante.Origen = dr["Origen"].ToString();
                    polizaComprobante.ComprobanteOrigen = dr["ComprobanteOrigen"].ToString();
                    polizaComprobante.Tipo = dr["Tipo"].ToString();
                    polizaComprobante.Valido = Convert.ToBoolean(dr["Valido"]);
                    polizaComprobante.Importado = Convert.ToBoolean(dr["Importado"]);
                    // Convert.ToDateTime throws on a DBNull HoraImportado, so a row that was never
                    // imported makes this query fail unless the function supplies a value.
                    polizaComprobante.HoraImportado = Convert.ToDateTime(dr["HoraImportado"]);
                    polizaComprobante.Error = dr["Error"].ToString();
                }
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al consultar el comprobante", e);
            }
            return polizaComprobante;
        }

        /// <summary>
        /// Regresa la información del comprobante de una poliza
        /// </summary>
        /// <param name="idPolizaTit">Id de la poliza del comprobante</param>
        /// <param name="fechaPoliza">Fecha de la poliza del comprobante</param>
        /// <param name="uuid">Identificador fiscal</param>
        /// <param name="origen">Origen del comprobante ejemplo Ventas-Facturas</param>
        /// <returns>Regresa la información de la póliza del comprobante</returns>
        public PolizaComprobanteInfo GetPolizaComprobante(string idPolizaTit, DateTime fechaPoliza, string uuid, string origen)
        {
            try
            {
                PolizaComprobanteInfo polizaComprobante = new PolizaComprobanteInfo();
                polizaComprobante.IdPolizaTit = idPolizaTit;
                polizaComprobante.FechaPoliza = fechaPoliza;
                polizaComprobante.UUID = uuid;
                polizaComprobante.Origen = origen;
                // These defaults remain in the result when no row is found: not valid, current
                // time, no error.
                polizaComprobante.Valido = false;
                polizaComprobante.HoraImportado = DateTime.Now;
                polizaComprobante.Error = string.Empty;
                return GetPolizaComprobante(polizaComprobante);
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al consultar el comprobante de la poliza", e);
            }
        }

        /// <summary>
        /// Obtiene la lista de las asociaciones de una poliza
        /// </summary>
        public DataTable GetPolizaAsociaciones(string idPolizaTit, DateTime fechaPoliza, string origen)
        {
            try
            {
                StoredProcedure SPComprobante = new StoredProcedure("Lorlerel", "PolizasAsociacionesIMP", Connection, Transaction);
                // With a null idPolizaTit the parameter is left out, so the stored procedure uses
                // its own default, presumably meaning all entries for the date and origin.
                if (idPolizaTit != null)
                    SPComprobante.Parameters.Add("@IdPolizaTit", DbType.String).Value = idPolizaTit;
                SPComprobante.Parameters.Add("@Fecha", DbType.DateTime).Value = fechaPoliza;
                SPComprobante.Parameters.Add("@Origen", DbType.String).Value = origen;                
                return SPComprobante.GetTable();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar las asociciones de la póliza", e);
            }
        }

        /// <summary>
        /// Consume el nuevo servicio para obtener el comprobante
        /// </summary>
        /// <param name="comprobanteOrigen">Origen del comprobante</param>
        /// <param name="uuid">Identificador fiscal</param>
        /// <returns>Regresa el xml del comprobante</returns>
        public string GetComprobante(string comprobanteOrigen, string uuid)
        {
            // Every branch either returns the path of a temporary XML file, which the caller must
            // delete, or throws.
            if (comprobanteOrigen == "Dorrivan.Sales.Facturas" || comprobanteOrigen == "Dorrivan.Purchasing.Facturas")
            {
                // The origin is concatenated into the SQL text, not bound as a parameter. That is
                // possible only because the branches accept just these fixed names.
                string query = "SELECT Factura FROM " + comprobanteOrigen + " WHERE UUID = @UUID";                
                SentenceSQL Table = new SentenceSQL(query, Connection, Transaction);
                Table.Parameters.Add("@UUID", DbType.String).Value = uuid;
                var comprobante = Table.GetScalar();
                // An invoice that is missing or has a NULL column fails the same way as an
                // unsupported origin, with a BusinessException.
                if (comprobante != null && comprobante != DBNull.Value)
                {
                    return GeneraXmlTemporal(comprobante.ToString());                    
                }
                throw new BusinessException("El comprobante no fue encontrado " + comprobanteOrigen + " " + comprobanteOrigen);
            }
            else if (comprobanteOrigen == "Onili2.Accounting.Comprobantes")
            {
                Miratix.Business.Contabilidad.ComprobanteFiscalService comprobanteservice = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, Transaction);
                // The lookup by UUID and the XML retrieval belong to the accounting service; a
                // missing invoice surfaces however that service reports it.
                string idComprobante = comprobanteservice.GetComprobanteByUUID(uuid);
                return GeneraXmlTemporal(comprobanteservice.GetXml(idComprobante));
            }
            else if (comprobanteOrigen == "Onili.Accounting.CFD")
            {                
                string query = "SELECT Comprobante FROM " + comprobanteOrigen + " WHERE UUID = @UUID";
                SentenceSQL Table = new SentenceSQL(query, Connection, Transaction);
                Table.Parameters.Add("@UUID", DbType.String).Value = uuid;
                var comprobante = Table.GetScalar();
                if (comprobante != null && comprobante != DBNull.Value)
                {
                    return GeneraXmlTemporal(comprobante.ToString());
                }
                throw new BusinessException("El comprobante no fue encontrado " + comprobanteOrigen + " " + comprobanteOrigen);                
            }
            else
            {
                throw new BusinessException("Origen no soportado " + comprobanteOrigen + " " + comprobanteOrigen);
            }
        }

        /// <summary>
        /// Genera el archivo temporal del comprobante
        /// </summary>        
        public string GeneraXmlTemporal(string content)
        {
            try
            {
                // The GUID in the name keeps concurrent imports from overwriting each other's
                // files. The _temp_ folder must already exist under the file server path.
                string path = Server.FileServerPath.ToString() + @"/_temp_/XML-" + Guid.NewGuid().ToString() + ".xml";
                System.IO.File.WriteAllText(path, content);
                return path;
            }
            catch (Exception e)
            {
                throw new Miratix.Kernel.Business.BusinessException("Error al generar el archivo xml temporal del comprobante.", e);
            }
        }

        /// <summary>
        /// Importa un comprobante
        /// </summary>
        /// <param name="comprobante">Comprobante a importar</param>
        /// <param name="almacen">Instancia del objeto que se comunicará con el almacen</param>
        /// <returns></returns>
        public IAlmacen ImportarComprobante(PolizaComprobanteInfo comprobante, IAlmacen almacen)
        {
            try
            {
                try
                {
                    // Obtener el archivo del comprobante                                                        
                    byte[] buffer = System.IO.File.ReadAllBytes(comprobante.Comprobante);

                    // Cargar comprobante en el almacen
                    string guidQueue;
                    // "Ingreso" and "Nomina" go up as issued invoices; every other Tipo, including
                    // null or empty, goes up as received.
                    if (comprobante.Tipo == "Ingreso" || comprobante.Tipo == "Nomina")
                    {
                        guidQueue = almacen.CargarEmitido(comprobante.UUID, buffer);
                    }
                    else
                    {
                        guidQueue = almacen.CargarRecibido(comprobante.UUID, buffer);
                    }

                    // Keep the thread waiting for the response of the service
                    decimal currentValue = decimal.Parse("0");
                    decimal prevValue = decimal.Parse("0");
                    int count = 0;
                    // The loop ends only once the store reports progress of at least 100; a store
                    // that stops short of 100 ends the loop through the stall counter alone.
                    while (currentValue < ((decimal)100.0))
                    {
                        prevValue = currentValue;
                        currentValue = almacen.ProgesoCarga(guidQueue);
                        if (currentValue == prevValue)
                        {
                            count++;
                        }
                        // The counter never resets, so any 301 polls that repeat the previous
                        // value fail the import, even when they are not consecutive. At one second
                        // per poll that is a stall of at least about five minutes.
                        const int maxVal = 300;
                        if (count > maxVal)
                        {
                            // This is caught by the inner handler: the message goes into
                            // comprobante.Error, and the finally block still deletes the temporary
                            // file and saves the record.
                            throw new BusinessException("Connection timeout");
                        }
                        else
                        {
                            // The sleep comes after the progress check, so a load that reaches 100
                            // on its first poll returns without waiting.
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    // Obtener la respuesta de la carga del comprobante
                    ResultadoInfo resultado = almacen.ResultadoCarga(guidQueue);
                    // A duplicate counts as valid and imported only when the record was not
                    // already imported; an imported record keeps its original HoraImportado.
                    if (resultado.IsDuplicated)
                    {
                        if (!comprobante.Importado)
                        {
                            comprobante.Valido = true;
                            comprobante.Importado = true;
                            comprobante.HoraImportado = DateTime.Now;
                        }
                    }
                    else
                    {
                        comprobante.Valido = resultado.IsValid;
                        // A non-duplicate upload counts as imported only when the store validates
                        // it, so an invalid invoice stays pending for a later retry.
                        comprobante.Importado = comprobante.Valido;
                        comprobante.HoraImportado = DateTime.Now;
                    }

                    //Actualizar resultado de validaciones
                    foreach (var item in resultado.ValidationItemResult)
                    {
                        PolizaComprobanteValidacionInfo validacion = new PolizaComprobanteValidacionInfo();
                        validacion.IdPolizaTit = comprobante.IdPolizaTit;
                        validacion.FechaPoliza = comprobante.FechaPoliza;
                        validacion.UUID = comprobante.UUID;
                        validacion.Origen = comprobante.Origen;
                        validacion.CodigoValidacion = item.CodeValidation;
                        validacion.DescripcionValidacion = item.DescriptionValidation;
                        validacion.ValidacionResultado = item.ValidationResult;
                        this.UpdatePolizaComprobanteValidacion(validacion);
                    }
                }
                catch (Exception e)
                {
                    comprobante.Error = e.ToString();
                }
            }
            finally
            {                
                // The temporary file built by GetComprobante is removed even on failure, so the
                // server's _temp_ folder does not fill with XML copies.
                if (System.IO.File.Exists(comprobante.Comprobante))
                {
                    System.IO.File.Delete(comprobante.Comprobante);
                }
                // The record is saved on every path, failed ones included. An exception from this
                // update is the only one that leaves this method.
                UpdatePolizComprobante(comprobante);
            }
            // The same store instance is returned so the caller can reuse one logged-in session
            // for the next invoice.
            return almacen;
        }

        /// <summary>
        /// Loguea en el almacen 
        /// </summary>
        /// <param name="host">Host del almacen Miratix o Lorlerel</param>
        /// <param name="userName">Usuario del almacen Miratix o Lorlerel</param>
        /// <param name="passwd">Contraseña del almacen Miratix o Lorlerel</param>
        /// <param name="guidEmpresa">GUID de la empresa del almacen Miratix o Lorlerel</param>
        /// <param name="ensamblado">Nombre del ensamble, el archivo debe de estar en el ejecutable del servidor</param>
        /// <param name="clase">Nombre de la clase que implementa el interface IAlmacen, cada almacén digital es distinto, por lo cual es necesario implementar una el interfaz a la medida.</param>
        /// <returns>Regresa el objeto de tipo IAlmacen que se comunicará con el almacén</returns>
        public IAlmacen GetAlmacen(string host, string userName, string passwd, string guidEmpresa, string ensamblado, string clase)
        {
            try
            {                
                // The calls run in the order the store needs: the host before login, login before
                // listing companies, and the company list before choosing the company.
                IAlmacen almacen = GetAlmacen(ensamblado, clase);
                almacen.LoadHost(host);
                almacen.Login(userName, passwd);
                // The list of companies is discarded; it is fetched only as a step the store
                // requires before SetCompania.
                almacen.GetCompanias();
                almacen.SetCompania(guidEmpresa);
                return almacen;
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al establecer una comunicación con el almacén digital", e);
            }
        }

        /// <summary>
        /// Crea una instancia del objeto IAlmacen
        /// </summary>
        /// <param name="ensamblado">Nombre del ensamble, el archivo debe de estar en el ejecutable del servidor</param>
        /// <param name="clase">Nombre de la clase que implementa el interface IAlmacen, cada almacén digital es distinto, por lo cual es necesario implementar una el interfaz a la medida.</param>
        /// <returns></returns>
        public IAlmacen GetAlmacen(string ensamblado, string clase)
        {
            // Both names form the cache key, so two classes from the same assembly cache that
            // assembly under separate entries.
            string key = ensamblado + "_" + clase;
            Assembly assembly;
            if (Server.Cache.Contains(key))
            {
                assembly = (Assembly)Server.Cache[key];
            }
            else
            {
                // Cargar el ensamblado al cual se declara la clase que implementa el interface IAlmacen
                assembly = System.Reflection.Assembly.Load(ensamblado);
                // The cached assembly expires after one day, and it is loaded again on the next
                // request.
                Server.Cache.Add(key, assembly, new TimeSpan(1, 0, 0, 0));
            }            
            // The class name is resolved ignoring case. If the class is not found, the cast
            // receives null and the caller gets a null store.
            IAlmacen almacen = (IAlmacen)assembly.CreateInstance(clase, true);
            return almacen;
        }

        /// <summary>
        /// Actualiza el importado de la asociación
        /// </summary>
        /// <param name="guidEmpresa">Identificador de la empresa</param>
        /// <param name="referencia">Referencia del almacén digital</param>
        public void UpdatePolizaAsociacion(string guidEmpresa, string referencia)
        {
            try
            {
                PolizaAsociacionInfo info = new PolizaAsociacionInfo();
                info.GuidEmpresa = guidEmpresa;
                info.Referencia = referencia;                
                // The new info carries only company and reference, so the other fields go to the
                // stored procedure with their default values, including IdPolizaAsociacion.
                this.UpdatePolizaAsociacion(info);
            }
            catch (BusinessException eb)
            {
                throw eb;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar la asoaciación", e);
            }
        }

        /// <summary>
        /// Actualiza la información de la asociación
        /// </summary>
        /// <param name="info">Objeto con la información de la asociación</param>
        /// <returns>Regresa la información de la asociación</returns>
        public PolizaAsociacionInfo UpdatePolizaAsociacion(PolizaAsociacionInfo info)
        {
            try
            {
                StoredProcedure spAsociacion = new StoredProcedure("Lorlerel", "PolizasAsociacionesUPD", Connection, Transaction);
                // @ID is input/output: the incoming id is sent, and the id the procedure returns
                // is written back on line 425.
                spAsociacion.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.IdPolizaAsociacion;
                spAsociacion.Parameters.Add("@Fecha", DbType.DateTime).Value = info.Fecha;
                spAsociacion.Parameters.Add("@GuidEmpresa", DbType.String).Value = info.GuidEmpresa;
                spAsociacion.Parameters.Add("@Referencia", DbType.String).Value = info.Referencia;
                spAsociacion.Parameters.Add("@Importada", DbType.Boolean).Value = info.Importada;
                spAsociacion.Parameters.Add("@Error", DbType.String).Value = info.Error;
                spAsociacion.Execute();
                // A DBNull returned in @ID would make this cast throw, which is then wrapped as a
                // BusinessException.
                info.IdPolizaAsociacion = (Int32)spAsociacion.Parameters["@ID"].Value;
                return info;
            }
            catch (BusinessException eb)
            {
                throw eb;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar la asoaciación", e);
            }
        }
    }
}
