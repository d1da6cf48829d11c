/*
 * Persists an app survey in three steps on the caller's connection and transaction.
 * DocumentoService saves the instance JSON, one stored procedure updates the saved instance by its
 * folio, and a second procedure receives the survey answers. The answer parameters come from the
 * top-level properties of the instance's ContenidoJson, sorted by property name into text, yes/no
 * and integer groups. BusinessExceptions pass through unchanged, and anything else is wrapped with
 * its message appended.
 */
using System;
using System.Data;

using Newtonsoft.Json.Linq;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.BPM;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Business.Analytic;
using Newtonsoft.Json;

namespace FensaLin.Custom.Geomarketing
{
    public class EncuestaService : Service
    {
        public EncuestaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        { }

        /// <summary>
        /// The order matters. The folio update uses the instance returned by SaveInstanceJson,
        /// while the answers procedure reads ID and ContenidoJson from the instance passed in as
        /// the argument.
        /// </summary>
        public DocumentInstance SaveInstanceJsonAppEncuesta(DocumentInstance instance)
        {
            DocumentInstance documentInstance = new DocumentInstance();
            try
            {
                // Instanciar servicio
                DocumentoService documentoService = new DocumentoService(this.SessionID, this.Connection, this.Transaction);
                documentInstance = documentoService.SaveInstanceJson(instance);

                UpdateInstanceAppEncuesta(documentInstance);
                GuardaEncuestaSatisfaccionCliente(instance);

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la encuesta: " + ex.Message, ex);
            }
            return documentInstance;
        }

        /// <summary>
        /// Parameters are built by walking the JSON properties, so only names present in the answer
        /// JSON are sent. Properties outside the three name lists are ignored.
        /// </summary>
        public void GuardaEncuestaSatisfaccionCliente(DocumentInstance instance)
        {
            try
            {
                // Busqueda de datos
                StoredProcedure stred = new StoredProcedure("BPM", "IC_SatisfaccionClienteUPD", this.Connection, this.Transaction);
                // Parámetros
                stred.Parameters.Add("@IdAlmacen", DbType.String).Value = instance.ID.ToString();
                // ContenidoJson must be a JObject. Properties are visited in document order, and
                // parameters are added after @IdAlmacen in that same order.
                foreach (JProperty item in instance.ContenidoJson.Properties())
                {
                    // Text answers are sent under their own name, except TiempoEncuestaTerminada,
                    // which maps to @TiempoEncuesta.
                    if (item.Name.Equals("Nombre") || item.Name.Equals("Atiende") || item.Name.Equals("Direccion") || item.Name.Equals("Canal") || item.Name.Equals("Ruta") || item.Name.Equals("TipoRuta") || item.Name.Equals("ComentarioCliente") || item.Name.Equals("CodigoRefrigerador") || item.Name.Equals("TiempoEncuestaTerminada"))
                    {
                        if(!item.Name.Equals("TiempoEncuestaTerminada"))
                        {
                            // For a JSON string this sends the raw text without quotes. For a
                            // nested object or array it sends that token's JSON text.
                            stred.Parameters.Add("@" + item.Name, DbType.String).Value = item.Value.ToString() ?? "";
                        }
                        else
                        {
                            stred.Parameters.Add("@TiempoEncuesta", DbType.String).Value = item.Value.ToString() ?? "";
                        }
                    }
                    else if (item.Name.Equals("RefZalteza") || item.Name.Equals("RefRespeta") || item.Name.Equals("RefLLeno") || item.Name.Equals("RefExhibicionSidral") || item.Name.Equals("RefExhibicionRedCola") || item.Name.Equals("RefExhibicionCaballito") || item.Name.Equals("RefExhibicionSquirt") || item.Name.Equals("RefExhibicionLemon") || item.Name.Equals("RefExhibicionZubba") || item.Name.Equals("RefExhibicionSkarchAgua") || item.Name.Equals("RefExhibicionSkarchSoda") || 
                        item.Name.Equals("ExhibicionSidral") || item.Name.Equals("ExhibicionRedCola") || item.Name.Equals("ExhibicionCaballito") || item.Name.Equals("ExhibicionSquirt") || item.Name.Equals("ExhibicionLemon") || item.Name.Equals("ExhibicionZubba") || item.Name.Equals("ExhibicionSkarchAgua") || item.Name.Equals("ExhibicionSkarchSoda") || item.Name.Equals("ProdCaducado") || item.Name.Equals("NotaVenta") || 
                        item.Name.Equals("PublicidadExterior") || item.Name.Equals("PublicidadInterior") || 
                        item.Name.Equals("CalificacionServicio") || item.Name.Equals("RefTieneCopete") || item.Name.Equals("ComunicacionPrecio") || item.Name.Equals("ConoceTelefono") || item.Name.Equals("ComunicanPromocion") || item.Name.Equals("Comentario"))
                    {
                        // Yes/no answers become 1 only when the token prints exactly as True,
                        // which is how a JSON true prints through JToken.ToString. A string such
                        // as "true" or "1" becomes 0.
                        stred.Parameters.Add("@" + item.Name, DbType.Int32).Value = (item.Value.ToString().Equals("True") ? 1 : 0);
                    }
                    else if (
                        item.Name.Equals("PunFrioSidral") || item.Name.Equals("PunFrioRedCola") || item.Name.Equals("PunFrioCaballito") || item.Name.Equals("PunFrioSquirt") || item.Name.Equals("PunFrioLemonOne") || item.Name.Equals("PunFrioZubba") || item.Name.Equals("PunFrioSkarchZoda") || item.Name.Equals("PunFrioSkarchNat") || 
                        item.Name.Equals("PunSidral") || item.Name.Equals("PunRedCola") || item.Name.Equals("PunCaballito") || item.Name.Equals("PunSquirt") || item.Name.Equals("PunLemonOne") || item.Name.Equals("PunZubba") || item.Name.Equals("PunSkarchSoda") || item.Name.Equals("PunSkarchNat") ||
                        item.Name.Equals("PunProdCaduco") || item.Name.Equals("PunPublicidadExterior") || item.Name.Equals("PunPublicidadInterior") || item.Name.Equals("PunCalificacionSvc") || 
                        item.Name.Equals("PunCopeteRefri") || item.Name.Equals("PunComunicacionPre") || item.Name.Equals("PunComunicacionNum") || item.Name.Equals("PunPromocion") || item.Name.Equals("PunTotal")
                    )
                    {
                        // The value is the JToken itself, not a converted int. A JSON null is a
                        // JValue rather than a C# null, so it is passed as that token.
                        stred.Parameters.Add("@" + item.Name, DbType.Int32).Value = item.Value ?? 0;
                    }
                }
                
                // The procedure runs once, after the loop, with every collected parameter on the
                // caller's transaction.
                stred.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el SP: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs AlmacenAppEncuestaUPD with only the instance's folio, so the instance given must
        /// already carry its Folio.
        /// </summary>
        private void UpdateInstanceAppEncuesta(DocumentInstance instance)
        {
            try
            {
                // Busqueda de datos
                StoredProcedure stred = new StoredProcedure("Bpm", "AlmacenAppEncuestaUPD", this.Connection, this.Transaction);
                // Parámetros
                stred.Parameters.Add("@Folio", DbType.String).Value = instance.Folio;
                // Ejecución de consulta
                stred.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el folio: " + ex.Message, ex);
            }
        }


    }
}
