/*
 * Stores acknowledgement XML documents for a voucher through stored procedures and splits the
 * folio entries inside each document into child rows. The string overload of Update builds an
 * AcuseInfo and resolves its type by code from the cached type list, then hands it to
 * Update(AcuseInfo). That overload saves the header, reads back the assigned ID and then calls
 * UpdateAcuseFolio, which depends on that ID. The type and status lookup lists are loaded from SQL
 * functions and kept in the server cache for one day under fixed keys, so every instance reads the
 * same lists.
 */
namespace Miratix.Business.Contabilidad
{
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Common;
    using Miratix.Data;
    using Miratix.Kernel;
    using Miratix.Kernel.Tracing;
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Xml;

    public class AcuseService : Service
    {
        /// <summary>
        /// The transaction may be null, which the two-argument constructor passes on.
        /// </summary>
        public AcuseService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction) { }
        public AcuseService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// With fechaSys omitted, FechaSys keeps its default value, which Update(AcuseInfo) then
        /// sends as 1900-01-01.
        /// </summary>
        public AcuseInfo Update(string acuse, string acuseTipo, string idComprobante = "", DateTime? fechaSys = null)
        {
            var acuseCancelacionInfo = new AcuseInfo
            {
                IdComprobante = idComprobante
            };
            if (fechaSys.HasValue)
                acuseCancelacionInfo.FechaSys = fechaSys.Value;
            acuseCancelacionInfo.Acuse = acuse;
            acuseCancelacionInfo.AcuseTipo = GetAcuse(acuseTipo);
            // An unknown code makes GetAcuse return null, giving IdAcuseTipo 0, and
            // UpdateAcuseFolio then skips folio parsing because AcuseTipo is null.
            acuseCancelacionInfo.IdAcuseTipo = acuseCancelacionInfo.AcuseTipo?.IdAcuseTipo ?? 0;
            return Update(acuseCancelacionInfo);
        }

        public AcuseInfo Update(AcuseInfo acuse)
        {
            try
            {
                var sp = new StoredProcedure("Accounting", "AcusesUPD",
                                                Connection, Transaction);
                // The current IdAcuse goes in and the ID set by the procedure is read back onto
                // the object after execution.
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = acuse.IdAcuse;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = acuse.IdComprobante;
                // A year of 1900 or earlier is replaced by 1900-01-01; for example, a default
                // DateTime (year 1) is sent as 1900-01-01.
                if (acuse.FechaSys.Year > 1900)
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = acuse.FechaSys;
                else
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = new DateTime(1900, 1, 1);
                sp.Parameters.Add("@Acuse", DbType.String).Value = acuse.Acuse;
                sp.Parameters.Add("@IdAcuseTipo", DbType.Int32).Value = acuse.IdAcuseTipo;
                sp.Execute();
                acuse.IdAcuse = (int)sp.Parameters["@ID"].Value;

                // Folio errors are only logged, so the saved header stands and the returned object
                // may hold only some of its folios.
                try
                {
                    UpdateAcuseFolio(acuse);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry($"Acuse. Error al registrar los el estado de los folios.\r\n{ex.ToString()}", EventLogType.Error);
                }
                return acuse;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el acuse de cancelación", ex);
            }
        }

        public void UpdateAcuseFolio(AcuseInfo info)
        {
            try
            {
                var xml = new XmlDocument();
                // The acknowledgement text must be well-formed XML, or LoadXml throws and the
                // error is wrapped below.
                xml.LoadXml(info.Acuse);
                if(info.AcuseTipo != null)
                {
                    // The document indexer matches only a top-level element, so NodePath must
                    // equal the root element name; with no match the indexer yields null and the
                    // resulting exception is wrapped.
                    var nodes = xml[info.AcuseTipo.NodePath].ChildNodes;
                    foreach (XmlNode item in nodes)
                    {
                        // Only direct children named Folios are read, and a missing UUID or
                        // EstatusUUID child becomes an empty string.
                        if(item?.Name == "Folios")
                        {
                            var folio = item["UUID"]?.InnerText ?? string.Empty;
                            var estatus = item["EstatusUUID"]?.InnerText ?? string.Empty;
                            // Entries without a UUID are skipped entirely.
                            if(folio != string.Empty)
                            {
                                int id = 0;
                                // When the header has no positive ID, no row is written, but the
                                // entry is still added with IdAcuseFolio 0.
                                if (info.IdAcuse > 0)
                                {
                                    var sp = new StoredProcedure("Accounting", "AcusesFoliosUPD",
                                                                   Connection, Transaction);
                                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                                    sp.Parameters.Add("@IdAcuse", DbType.Int32).Value = info.IdAcuse;
                                    sp.Parameters.Add("@Folio", DbType.String).Value = folio;
                                    sp.Parameters.Add("@Estatus", DbType.String).Value = estatus;
                                    sp.Execute();
                                    id = (int)sp.Parameters["@ID"].Value;
                                }
                                var af = new AcuseFolioInfo
                                {
                                    IdAcuseFolio = id,
                                    IdAcuse = info.IdAcuse,
                                    Folio = folio,
                                    Estatus = estatus
                                };
                                // Entries are appended to the existing list, so running this twice
                                // on the same object lists each folio twice.
                                info.AcuseFolios.Add(af);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los folios del acuse", ex);
            }
        }

        public List<AcuseTipoInfo> LoadAcusesTipos()
        {
            List<AcuseTipoInfo> acuseTipoInfo = null;
            string cacheName = "Accounting_AcusesTipos";
            // On a cache miss the list is queried and stored for one day, so changes to the type
            // table show up only after the entry expires.
            if (Kernel.Server.Cache.Contains(cacheName))
            {
                acuseTipoInfo = (List<AcuseTipoInfo>)Kernel.Server.Cache[cacheName];
            }
            else
            {
                try
                {
                    var sp = new FunctionSQL("Accounting", "fxAcusesTiposLST",
                                                    Connection, Transaction);
                    var dt = sp.GetTable();
                    acuseTipoInfo = DataTableUtils.ToList<AcuseTipoInfo>(dt);
                    Kernel.Server.Cache.Add(cacheName, acuseTipoInfo, TimeSpan.FromDays(1));
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar los tipos de acuses", ex);
                }
            }
            return acuseTipoInfo;
        }

        public int GetAcuseTipo(string codigo)
        {
            var tiposAcuses = LoadAcusesTipos();
            // Returns the first exact, case-sensitive code match, or 0 when there is none.
            var acuseTipoInfo = tiposAcuses.Find(item => item.Codigo == codigo);
            return acuseTipoInfo?.IdAcuseTipo ?? 0;
        }

        public AcuseTipoInfo GetAcuse(string codigo)
        {
            var tiposAcuses = LoadAcusesTipos();
            // Returns null when no type has this code.
            var acuseTipoInfo = tiposAcuses.Find(item => item.Codigo == codigo);
            return acuseTipoInfo;
        }

        public List<AcuseEstatusInfo> LoadAcusesEstatus()
        {
            List<AcuseEstatusInfo> acuseEstatusList = null;
            string cacheName = "Accounting_AcusesEstatus";
            // Follows the same cache-or-load pattern as LoadAcusesTipos, under its own key.
            if (Kernel.Server.Cache.Contains(cacheName))
            {
                acuseEstatusList = (List<AcuseEstatusInfo>)Kernel.Server.Cache[cacheName];
            }
            else
            {
                try
                {
                    var sp = new FunctionSQL("Accounting", "fxAcusesEstatusLST",
                                                    Connection, Transaction);
                    var dt = sp.GetTable();
                    acuseEstatusList = DataTableUtils.ToList<AcuseEstatusInfo>(dt);
                    Kernel.Server.Cache.Add(cacheName, acuseEstatusList, TimeSpan.FromDays(1));
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar los códigos de estatus en el acuse del SAT", ex);
                }
            }
            return acuseEstatusList;
        }

        public AcuseEstatusInfo GetAcuseEstatus(string estatus)
        {
            var acuseEstatusList = LoadAcusesEstatus();
            var acuseEstatus = acuseEstatusList.Find(item => item.Estatus == estatus);
            // With no match, an empty AcuseEstatusInfo is returned instead of null, so callers
            // need no null check.
            return acuseEstatus ?? new AcuseEstatusInfo();
        }
    }
}
