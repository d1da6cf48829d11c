/*
 * Handles purchasing fiscal receipts at api/compras/comprobantes on top of the generic
 * DocumentController. Validation accepts a file posted as JSON and deserialized with
 * FileConverter. A zip is unpacked through FileService and each contained xml is decoded and
 * validated separately, while a bare xml is validated directly; every result is tagged with its
 * original file name. Saving, listing by supplier and date range, and marking a related document
 * forward their arguments and SessionID to the facade. The aliases make the three
 * ComprobanteFiscal names resolve to the Compras types.
 */
using Miratix.Business.Compras;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Serialization;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using ComprobanteFiscalInfo = Miratix.Business.Compras.ComprobanteFiscalInfo;
using ComprobanteFiscalService = Miratix.Business.Compras.ComprobanteFiscalService;
using ComprobanteFiscalFacade = Miratix.Business.Compras.ComprobanteFiscalFacade;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/comprobantes")]
    public class ComprobantesController : DocumentController<ComprobanteFiscalInfo, ComprobanteFiscalDetail, ComprobanteFiscalService, ComprobanteFiscalFacade>
    {
        public ComprobantesController()
            : base(new ComprobanteFiscalFacade())
        {
        }

        [HttpPost]
        [Route("validate")]
        public List<CFDValidationResult> Validate(int idEmpresa, [FromBody]JObject file)
        {
            List<CFDValidationResult> result = new List<CFDValidationResult>();
            try
            {
                // Extension is compared lower-cased and without a leading dot, so both ZIP and zip
                // select the archive branch. A null Extension throws inside the try.
                FileInfo fileInfo = JsonConvert.DeserializeObject<FileInfo>(file.ToString(), new FileConverter());

                if (fileInfo.Extension.ToLower() == "zip")
                {
                    FileService service = new FileService(SessionID);
                    // Only entries matching *.xml are extracted. An archive with none yields an
                    // empty result list rather than an error.
                    List<FileInfo> files = service.ExtractFiles(fileInfo, "*.xml");

                    // Results are collected in extraction order. If any file throws, the whole
                    // list is dropped and the caller gets null.
                    foreach (FileInfo fi in files)
                    {
                        string xml = GetFileXml(fi);
                        CFDValidationResult validation = Facade.Validar(SessionID, idEmpresa, xml);
                        validation.FileName = fi.OriginalFileName;
                        result.Add(validation);
                    }
                }
                else if (fileInfo.Extension.ToLower() == "xml")
                {
                    string xml = GetFileXml(fileInfo);
                    CFDValidationResult validation = Facade.Validar(SessionID, idEmpresa, xml);
                    validation.FileName = fileInfo.OriginalFileName;
                    result.Add(validation);
                }
                else
                {
                    // Any other extension is rejected through the same catch, so the caller gets a
                    // null result after HandleException.
                    throw new BusinessException("Se especificó un archivo no soportado para validación de comprobantes fiscales.");
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("save")]
        public ComprobanteFiscalInfo Save(int idProveedor, int idEmpresa, int idSucursal, [FromBody] string xml)
        {
            try
            {
                // The raw XML body, supplier, company and branch go to the facade, and its
                // ComprobanteFiscalInfo is returned.
                ComprobanteFiscalInfo comprobante = Facade.Save(SessionID, idProveedor, idEmpresa, idSucursal, xml);

                return comprobante;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("list-proveedor")]
        public DataTable LoadListByProveedor(int idEmpresa, int idProveedor, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                DataTable resultado = Facade.LoadListByProveedor(SessionID, idEmpresa, idProveedor, fechaInicial, fechaFinal);
                return resultado;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        private string GetFileXml(FileInfo file)
        {
            // The false argument only controls emitting a preamble. GetString still decodes
            // leading EF BB BF bytes as U+FEFF, so the check below strips it. The Length test lets
            // empty content pass through as an empty string.
            UTF8Encoding encoding = new UTF8Encoding(false);

            string xml = encoding.GetString(file.Content);

            // Retirar la marca de orden de bytes
            if (xml.Length > 0 && xml[0] == '\ufeff')
                xml = xml.Substring(1);

            return xml;
        }

        [HttpGet]
        [Route("marcar-documento-rel")]
        public void MarcarDocumentoRel(String IdComprobante, String IdDocumentoRel)
        {
            try
            {
               // Both identifiers arrive as strings from the query and are passed to the facade
               // unchanged.
               Facade.MarcarDocumentoRelacionado(SessionID, IdComprobante, IdDocumentoRel);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
