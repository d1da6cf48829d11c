/*
 * ASP.NET Core API controllers for the accounting module, each bound to a route prefix and built
 * by passing a new facade to a generic base controller (catalog, document or hierarchy). Extra
 * actions forward the caller's SessionID and request values to a facade call inside try/catch,
 * hand any exception to HandleException and then return a fallback: an empty DataTable, null,
 * false or nothing. The mapping controller uses reflection instead. It creates an instance of a
 * schema's class by assembly and type name and lists its public properties as MapElementInfo
 * descriptors. A client can send one of those descriptors back to expand that property's own
 * children.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
namespace Miratix.Web.Controllers.Contabilidad

{



    [Route("api/contabilidad/esquemas")]
    public class EsquemasController : CatalogController<EsquemaFacade, EsquemaService, EsquemaInfo>
    {
        public EsquemasController():base(new EsquemaFacade()){}
    }

    [Route("api/contabilidad/fichas")]
    public class FichasController : DocumentController<FichaInfo,FichaDetail,FichaService,FichaFacade>
    {
         public FichasController():base(new FichaFacade()){}
    }

    [Route("api/contabilidad/flujo")]
    public class FlujoController : HierarchyController<FlujoFacade, FlujoService, FlujoInfo>
    {
        public FlujoController(): base(new FlujoFacade()) { }


    }

    [Route("api/contabilidad/formas-pago")]
    public class FormasPagoController : CatalogController<FormaPagoFacade, FormaPagoService, FormaPagoInfo>
    {
        public FormasPagoController() : base(new FormaPagoFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // Starting from an empty table rather than null means that, if HandleException
            // returns, the client gets an empty DataTable instead of null.
            DataTable dt = new DataTable();
            try
            {
                // A new facade is built for this call; the Facade instance given to the base
                // constructor is not used here.
                FormaPagoFacade facade = new FormaPagoFacade();
                dt = facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las Formas de Pago.", ex);
            }
            return dt;
        }


    }
    [Route("api/contabilidad/impuestos")]
    public class ImpuestosController : CatalogController<ImpuestoFacade,ImpuestoService,ImpuestoInfo>
    {
        public ImpuestosController():base(new ImpuestoFacade()){}

        [HttpGet]
        [Route("load-tipos")]
        public DataTable LoadList(int IdEmpresa)
        {
            DataTable dt = new DataTable();
            try
            {
                ImpuestoFacade facade = new ImpuestoFacade();
                dt = facade.LoadTipos(SessionID, IdEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error",ex);
            }
            return dt;
        }

        [HttpGet]
        [Route("ieps-preview")]
        public List<IEPSPreview> GetIepsPreview(int idEmpresa, DateTime fechaIni, DateTime fechaFin)
        {
            // Unlike the DataTable actions, this returns null when the facade call throws and
            // HandleException returns.
            List<IEPSPreview> rfcs = null;
            try
            {
                ImpuestoFacade facade = new ImpuestoFacade();
                rfcs = facade.getIepsPreview(SessionID, fechaIni, fechaFin, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener el la vista previa del IEPS", ex);
            }
            return rfcs;
        }

        [HttpPost]
        [Route("file-ieps")]
        public FileLink GenerarArchivoIEPS(int idEmpresa, string nombreArchivo, DateTime fechaIni, DateTime fechaFin, [FromBody] List<IEPSPreview> rfcs)
        {
            try
            {
                FileLink archivo = Facade.ArchivoIEPS(SessionID, fechaIni, fechaFin, nombreArchivo, idEmpresa, rfcs);
                return archivo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        [HttpGet]
        [Route("get-async-ieps-preview")]
        public AsyncTaskInfo AsyncGetIepsPreview(int idEmpresa, DateTime fechaIni, DateTime fechaFin) {
            try {
                var facade = new ImpuestoFacade();
                return facade.GetAsyncIepsPreview(SessionID, fechaIni, fechaFin, idEmpresa);
            } catch (Exception ex) {
                HandleException("Error al obtener el la vista previa del IEPS", ex);
            }
            return null;
        }

    }

    [Route("api/contabilidad/jornadas")]
    public class JornadasController : CatalogController<JornadaFacade, JornadaService, JornadaInfo>
    {
        public JornadasController():base(new JornadaFacade()){}
        [HttpGet]
        [Route("get-jornada-cbo")]
        public System.Data.DataTable GetRiesgoPuestoCBO(int idSucursal)
        {
            try
            {
                // Assigning a new facade replaces the instance set by the constructor for the rest
                // of this controller object's life, and the call below uses it.
                this.Facade = new JornadaFacade();
                return Facade.GetJornadaCBO(this.SessionID, idSucursal);
            }
            catch (Exception e)
            {
                this.HandleException(e);
            }
            return null;
        }

    }
    [Route("api/contabilidad/lista-negra")]
    public class ListaNegraController:CatalogController<ListaNegraFacade,ListaNegraService,ListaNegraInfo>
    {
        public ListaNegraController() : base(new ListaNegraFacade()) { }

        [HttpPost]
        [Route("lista-negra-file")]
        public bool ListaNegraFromFile(int idEmpresa,int idSucursal,[FromBody]FileInfo file)
        {
            try
            {
                var csv = System.Text.Encoding.UTF8.GetString(file.Content);
                this.Facade.ListaNegraFromFile(this.SessionID,csv,idEmpresa,idSucursal);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return false;
            }
            return true;
        }

        [HttpPost]
        [Route("permitir-efo")]
        public bool PermitirEFO(int IdListaNegra, int IdUsuario, int IdEmpresa, bool Status)
        {
            try
            {
                this.Facade.PermitirEFO(this.SessionID, IdListaNegra, IdUsuario, IdEmpresa, Status);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return false;
            }
            return true;
        }

        [HttpPost]
        [Route("eliminar-firmas")]
        public void EliminarFirmas()
        {
            try
            {
                this.Facade.EliminarFirmas(this.SessionID);
            }
            catch (Exception e)
            {
                this.HandleException(e);
            }
        }
    }

    [Route("api/contabilidad/mapas-distribuciones")]
    public class MapasDistribucionesController : CatalogController<MapaDistribucionFacade, MapaDistribucionService, MapaDistribucionInfo>
    {
        public MapasDistribucionesController() : base(new MapaDistribucionFacade()) { }
        /// <summary>
        /// Sirve para obtener la estructura de un documento
        /// </summary>
        [HttpGet]
        [Route("get-element-by-esquema")]
        public List<MapElementInfo> GetElementByEsquma(int idEsquema)
        {
            EsquemaFacade facade = new EsquemaFacade();
            EsquemaInfo esquema = facade.GetDetailFromCache(SessionID, idEsquema);
            object o = CreateInstance(esquema.Ensamblado.AssemblyName, esquema.Clase);
            return LoadElements(o);
        }

        /// <summary>
        /// Sirve para obtener elementos hijos
        /// </summary>
        [HttpPost]
        [Route("get-element-childrens")]
        public List<MapElementInfo> GetElementChidlrens([FromBody] MapElementInfo element)
        {
            // TypeElement holds PropertyType.ToString(), such as "System.Int32", which
            // Type.GetType resolves only for types it can find without an assembly name. Otherwise
            // the base type named in the descriptor is instantiated and the property's declared
            // type is read by name.
            Type type = System.Type.GetType(element.TypeElement) ?? CreateInstance(element.BaseAssembly, element.BaseTypeName).GetType().GetProperty(element.Name).PropertyType;
            List<MapElementInfo> lst = LoadElements(type, element.Path);
            // An empty list means the type gave no instance to inspect: it has no public
            // parameterless constructor, for example string or a value type. The property is then
            // resolved again so its EntityAttribute can supply a type to list instead.
            if (lst.Count == 0)
            {
                object o = CreateInstance(element.BaseAssembly, element.BaseTypeName);
                var propInstance = o.GetType().GetProperty(element.Name);
                lst = LoadElements(propInstance, element.Path);
            }

            return lst;
        }

        /// <summary>
        /// Loads the assembly by name and asks it for an instance of the fully qualified class,
        /// which needs a public parameterless constructor. A null result is turned into an
        /// exception and then wrapped with the assembly:class pair, so callers never receive null.
        /// </summary>
        private object CreateInstance(string ensamblado,string clase)
        {
            object o = null;
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.Load(ensamblado);
                o = asm.CreateInstance(clase);
                if (o == null) throw new Exception("No se encontró una clase con el nombre [" + clase + "] en el ensamblado [" + ensamblado + "]");
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear la instancia de la clase: " + ensamblado + ":" + clase, ex);
            }
            return o;
        }

        /// <summary>
        /// Only EntityAttribute is honoured. A property without it, including one with no custom
        /// attributes at all, yields an empty list. With it, an instance of the attribute's Info
        /// type is created and its properties are listed under the same base path.
        /// </summary>
        public List<MapElementInfo> LoadElements(PropertyInfo property, string basePath = null)
        {
            List<MapElementInfo> lst = new List<MapElementInfo>();

            if (property.CustomAttributes.Count() > 0)
            {
                EntityAttribute entityAttr;
                if ((entityAttr = property.GetCustomAttribute(typeof(EntityAttribute)) as EntityAttribute) != null)
                {
                    object o = System.Activator.CreateInstance(entityAttr.Info);
                    lst.AddRange(LoadElements(o,basePath));
                }
            }
            return lst;
        }

        /// <summary>
        /// Lists properties only through an actual instance. A type has at most one public
        /// parameterless constructor, so at most one instance is built. Value types such as int or
        /// DateTime declare no such constructor in reflection and produce an empty list.
        /// </summary>
        public List<MapElementInfo> LoadElements(Type type, string basePath = null)
        {
            List<MapElementInfo> lst = new List<MapElementInfo>();
            foreach (ConstructorInfo c in type.GetConstructors())
            {
                if (c.GetParameters().Length == 0)
                {
                    object o = System.Activator.CreateInstance(type);
                    lst.AddRange(LoadElements(o, basePath));
                }
            }

            return lst;
        }

 

        /// <summary>
        /// Builds one descriptor per public property of the object, recording the owning type's
        /// assembly and full name so get-element-childrens can re-create it later. A List&lt;T&gt;
        /// is treated specially: its item type T is listed in place of the list's own members.
        /// </summary>
        public List<MapElementInfo> LoadElements(object element, string basePath = "")
        {
            List<MapElementInfo> lst = new List<MapElementInfo>();
            Type type = element.GetType();
            PropertyInfo[] propNested = type.GetProperties();
            foreach (PropertyInfo nestedProp in propNested)
            {
                // True when the property is declared by List<T> itself, such as Count or Capacity,
                // which happens when the element is a List<T> or derives from one.
                if (nestedProp.DeclaringType.IsGenericType && typeof(List<>) == nestedProp.DeclaringType.GetGenericTypeDefinition())
                {
                    Type tupleElementType = nestedProp.DeclaringType.GetGenericArguments().Cast<System.Type>().FirstOrDefault();
                    if (tupleElementType != null)
                    {
                        // For a List<FichaInfo>, this recurses with typeof(FichaInfo), so the
                        // client sees FichaInfo's properties. The break stops after the first
                        // List<T> member, so the item type is listed once.
                        lst.AddRange(LoadElements(tupleElementType, basePath));
                        break;// para que solo agregues un hijo de cada List encontrado
                    }
                }
                else
                {
                    
                    MapElementInfo child = new MapElementInfo();
                        // The simple assembly name and the full type name are what CreateInstance
                        // needs to rebuild this object when the child is expanded.
                        child.BaseAssembly = element.GetType().Assembly.GetName().Name;
                        child.BaseTypeName= element.GetType().FullName;
                        child.BasePath = basePath;
                        child.Name = nestedProp.Name;
                        child.Property = nestedProp.ToString();
                        // This string form is what get-element-childrens later passes to
                        // Type.GetType.
                        child.TypeElement = nestedProp.PropertyType.ToString();
                        lst.Add(child);
                }
            }
            return lst;
        }

    }
    [Route("api/contabilidad/metodospago")]
    public class MetodosPagoController : CatalogController<MetodoPagoFacade, MetodoPagoService, MetodoPagoInfo>
    {
        public MetodosPagoController() : base(new MetodoPagoFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idEmpresa) 
        {
            DataTable dt = new DataTable();
            try
            {
                MetodoPagoFacade facade = new MetodoPagoFacade();
                dt = facade.LoadList(SessionID, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los Metodos de Pago.", ex);
            }
            return dt;
        }
    }
    [Route("api/contabilidad/notas-conceptos")]
    public class NotasConceptosController: CatalogController<NotaConceptoFacade, NotaConceptoService, NotaConceptoInfo>
    {
       public NotasConceptosController() : base(new NotaConceptoFacade()) {}

    }
    [Route("api/contabilidad/notas")]
    public class NotasController : DocumentController<NotaInfo, NotaDetail, NotaService, NotaFacade>
    {
        public NotasController():base(new NotaFacade()){}
        [HttpGet]
        [Route("listar-comprobantes")]
        public List<NotaRelaciones> ListarComprobantes(string idNota)
        {
            List<NotaRelaciones> notaRellist = null;
            try
            {
                var facade = new NotaFacade();
               notaRellist= facade.ListarComprobantes(this.SessionID, idNota);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al obtener comprobantes", ex);
            }
            return notaRellist;
        }
        [HttpPost]
        [Route("agregar-comprobante")]
        public void AgregarComprobante(string idNota,string idComprobanteFiscal,string uuid,decimal total,string serie, long folio) 
        {
            try
            {
                var facade = new NotaFacade();
                facade.AgregarComprobante(this.SessionID,idNota,idComprobanteFiscal,uuid, total, serie, folio);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al guardar comprobante", ex);
            }
        }

        [HttpDelete]
        [Route("eliminar-comprobante")]
        public void EliminarComprobante(int idNotaRelacion)
        {
            try
            {
                var facade = new NotaFacade();
                facade.EliminarComprobante(this.SessionID, idNotaRelacion);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al eliminar comprobante", ex);
            }
        }

        [HttpPost]
        [Route("update-nota")]
        public NotaInfo UpdateNota([FromBody]NotaInfo document)
        {
            try
            {
                return this.Facade.Update(this.SessionID, document);
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }
    }
    [Route("api/contabilidad/pacs")]
    public class PACsController: CatalogController<PACFacade, PACService, PACInfo>
    {
         public PACsController():base(new PACFacade()){}

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList()
        {
            DataTable dt = new DataTable();
            try
            {
                PACFacade facade = new PACFacade();
                dt = facade.LoadList(SessionID);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return dt;
        }
    }

    [Route("api/contabilidad/periodos")]
    public class PeriodosController : DocumentController<PeriodoInfo, PeriodoDetail, PeriodoService, PeriodoFacade>
    {
        public PeriodosController():base(new PeriodoFacade()){} 
        [HttpGet]
        [Route("search-periodos")]
        public List<PeriodoItem> SearchKeyword(int idBranch, string keyword)
        {
            List<PeriodoItem> rows = null;
            try
            {
                var facade = new PeriodoFacade();
                rows = facade.SearchPeriodos(this.SessionID,idBranch,keyword);  
            }
            catch (Exception ex)
            {
                this.HandleException("Error al obtener la lista de periodos", ex);
            }
            return rows;
        }
    }
    [Route("api/contabilidad/periodos-pagos")]
    public class PeriodosPagosController: CatalogController<PeriodoPagoFacade, PeriodoPagoService, PeriodoPagoInfo>
    {
        public PeriodosPagosController():base(new PeriodoPagoFacade()){}
        [HttpGet]
        [Route("load-cbo")]
        public System.Data.DataTable LoadCbo(int arg)
        {
            try
            {
                // As in the jornadas controller, this replaces the controller's facade before the
                // call. Only the session is sent to LoadCbo.
                this.Facade = new PeriodoPagoFacade();
                return Facade.LoadCbo(this.SessionID);
            }
            catch (Exception e)
            {
                this.HandleException(e);
            }
            return null;
        }
    }

    /// <summary>
    /// This controller and the next use the api/accounting prefix, not api/contabilidad.
    /// </summary>
    [Route("api/accounting/plantillas-comprobantes")]
    public class PlantillasComprobantesController : CatalogController<PlantillaComprobanteFacade, PlantillaComprobanteService, PlantillaComprobanteInfo>
    {
        public PlantillasComprobantesController() : base(new PlantillaComprobanteFacade()) { }

        [HttpGet]
        [Route("download-plantilla")]
        public FileInfo DownloadPlantilla(int idPlantillaComprobante)
        {
            try
            {
                PlantillaComprobanteFacade facade = new PlantillaComprobanteFacade();
                return facade.DownloadFile(SessionID, idPlantillaComprobante);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
    [Route("api/accounting/poliza-perfil")]
    public class PolizasPerfilesController: CatalogController<PolizaPerfilFacade, PolizaPerfilService, PolizaPerfilInfo>
    {
        public PolizasPerfilesController() : base(new PolizaPerfilFacade()) { }
        [HttpPost]
        [Route("search-perfil-by-usuario")]
        public SearchResult SearchPerfiByUsuario(int idBranch, [FromBody] SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();
                if (request != null)
                {
                    int pages = 0;
                    // PageIndex is zero-based on the request but the facade takes a one-based
                    // page: PageIndex 2 with PageSize 25 asks for page 3. When Paged is false the
                    // page stays 0 and the facade decides what that means.
                    if (request.Paged) pages = request.PageIndex + 1;
                    Facade = new PolizaPerfilFacade();
                    result.TotalRows = Facade.GetTotalRecordsPerfilByUsaurio(SessionID, idBranch, request.Conditions);
                    result.Rows = Facade.SearchPerfilByUsaurio(SessionID, idBranch, request.Conditions, request.Order, pages, request.PageSize);
                }
                else
                {
                    // With no request body the search runs without conditions or order and takes
                    // page 1 with 20 rows.
                    Facade = new PolizaPerfilFacade();
                    result.TotalRows = Facade.GetTotalRecordsPerfilByUsaurio(SessionID, idBranch, null);
                    result.Rows = Facade.SearchPerfilByUsaurio(SessionID,idBranch, null, null, 1, 20);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda.", ex);
                // Any failure in either facade call discards the partial result and returns null.
                return null;
            }
        }

    }


}
