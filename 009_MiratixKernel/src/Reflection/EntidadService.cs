/*
 * Builds one EntidadInfo per registered assembly. EnsambladoService.LoadList supplies the rows.
 * Each row's ID is used to fetch the assembly's detail through GetDetailFromCache, and Nombre and
 * AssemblyName are copied into UserName and Name. A BusinessException passes through unchanged,
 * and any other error is wrapped in one with a loading message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Reflection;
using Miratix.Kernel.Custom;

namespace Miratix.Kernel.Reflection
{
    public class EntidadService : Service
    {
        public EntidadService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }
        
        public List<EntidadInfo> LoadAssemblies()
        {
            try
            {
                var listResult = new List<EntidadInfo>();
                var service = new Miratix.Kernel.Custom.EnsambladoService(SessionID, Connection, Transaction);
                var data = service.LoadList();
                foreach (DataRow row in data.Rows)
                {
                    // The ID column must hold an int. Any other type makes the cast throw, and the
                    // error ends up wrapped in a BusinessException.
                    int idAssembly = (int)row["ID"];
                    // The list rows supply only IDs; the names come from the cached detail.
                    // TipoEntidad is not assigned and keeps its default.
                    var ensamblado = service.GetDetailFromCache(idAssembly);
                    var entity = new EntidadInfo();
                    entity.UserName = ensamblado.Nombre;
                    entity.Name = ensamblado.AssemblyName;
                    listResult.Add(entity);
                
                }
                           
                return listResult;
            }
            catch(BusinessException e) 
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar los ensamblados", e);
            }
        }

    }
}
