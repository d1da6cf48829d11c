#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;

using Newtonsoft.Json;
#endregion

namespace Miratix.Business.Contabilidad
{
    public class ContabilizacionService : Service
    {
        #region Constructors

        public ContabilizacionService(Guid sessionID)
            : base(sessionID, null, null) { }

        public ContabilizacionService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null) { }

        public ContabilizacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }

        #endregion
                
        public List<EntidadHierarchy> LoadDocumentHierarchy(int idTipoDocumento)
        {
            List<EntidadHierarchy> retHierarchies = new List<EntidadHierarchy>();

            try
            {

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la jerarquía de entidades del documento: " + idTipoDocumento.ToString(), ex);
            }

            return retHierarchies;
        }

        /// <summary>
        /// Carga la jerarquía de instancias de clases que son identificados como Entidad Contable en el encabezado de la clase enviada como parámetro.
        /// Adciconalmente hace lo mismo en los detalles del encabezado que se encuentre marcados como Details
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public List<EntidadHierarchy> LoadHierarchies(Type t)
        {

            List<EntidadHierarchy> RetHierarchies = new List<EntidadHierarchy>();

            try
            {

                // 1.- Cargar la jerarquía de los tipos definidos como editables en el objeto padre
                EntidadHierarchy h = new EntidadHierarchy();
                h.Nombre = "Encabezado";
                h.Member = string.Empty;
                // Empty roots make the top-level node paths equal to the bare property name and
                // display name.
                h.Nodes = GetContabilizables(t, string.Empty, string.Empty);
                RetHierarchies.Add(h);

                // 2.- Cargar la jerarquía de los tipos definidos como editables en el objeto detalle (si existen)
                List<PropertyInfo> detailsProperties = t.GetProperties().Where(p => Attribute.IsDefined(p, typeof(DetailsAttribute)) && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>)).ToList();
                detailsProperties.ForEach(p => {
                    DetailsAttribute d = (DetailsAttribute)p.GetCustomAttribute(typeof(DetailsAttribute));
                    Type dt = p.PropertyType.GetGenericArguments()[0];

                    EntidadHierarchy dh = new EntidadHierarchy();
                    dh.Nombre = d.Name;
                    // Member stores the property name so MapDetail can read the detail list by
                    // name. The header hierarchy keeps an empty Member because its paths start at
                    // the root object.
                    dh.Member = p.Name;
                    dh.Nodes = GetContabilizables(dt, string.Empty, string.Empty);

                    RetHierarchies.Add(dh);
                });

            }
            catch (Exception ex)
            {
                throw new Exception("Error al generar las jerarquías de entidades del tipo: " + t.ToString(), ex);
            }

            return RetHierarchies;
        }

        /// <summary>
        /// Genera la póliza a partir del objeto 
        /// </summary>
        public PolizaInfo GenerarPoliza()
        {
            PolizaInfo retInfo = new PolizaInfo();

            try
            {

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la póliza", ex);
            }

            return retInfo;
        }


        #region Private Methods

        private bool HasEntityAttribute(PropertyInfo property)
        {
            if (Attribute.IsDefined(property, typeof(EntityAttribute)))
            {
                EntityAttribute entityAttr = (EntityAttribute)property.GetCustomAttribute(typeof(EntityAttribute));
                // Only Entity attributes whose Info type derives from EntidadContable count. Other
                // Entity properties are ignored by the hierarchy and rejected by
                // GetEntidadContable.
                return typeof(EntidadContable).IsAssignableFrom(entityAttr.Info);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Obtiene la definición jerarquica de entidades cpntanbles de aun tipo Entity o List
        /// </summary>
        /// <param name="t">El objeto Encabezado o Detalles que contengan una propiedad marcada con el atributo Entity</param>
        /// <returns></returns>
        private List<EntidadNode> GetContabilizables(Type t, string memberRoot, string nameRoot)
        {
            List<EntidadNode> RetNodes = new List<EntidadNode>();

            // Obtener las propiedades marcadas como Entity y cuya interface sea IEntidadContable que indica que es identificable para la contabilidad
            t.GetProperties().Where(p => HasEntityAttribute(p)).ToList().ForEach(p => {

                EntityAttribute attr = (EntityAttribute)p.GetCustomAttribute(typeof(EntityAttribute));

                EntidadNode node = new EntidadNode();

                if (attr.Name != null && attr.Name != string.Empty)
                    node.Nombre = attr.Name;
                else
                    node.Nombre = p.Name;

                node.Propiedad = p.Name;

                // MemberPath uses "." because GetIdCuenta and GetImporte split on "." to walk it.
                // NamedPath uses "/" and only serves as a display label built from Nombre.
                if(memberRoot != string.Empty)
                    node.MemberPath = memberRoot + "." + p.Name;
                else
                    node.MemberPath = p.Name;

                if (nameRoot != string.Empty)
                    node.NamedPath = nameRoot + "/" + node.Nombre;
                else
                    node.NamedPath = node.Nombre;

                node.IsIdentityReference = true;

                RetNodes.Add(node);

                // Jerarquizar los nodos de la entidad contable de ser necesario (se asume como implementación de la interfaz IEntidadContable que las referencias a otra entidad se cargaran como Entity, en caso de no ser asi se arrojará error)
                List<EntidadNode> subNodes = GetContabilizables(attr.Info, node.MemberPath, node.NamedPath);
                RetNodes.AddRange(subNodes);
            });

            // Obtener las propiedades que sean de tipo IContabilizable (se trata de atributos y detalles por lo que solo se pueden ver con el tipo de la interfaz)
            t.GetProperties().Where(p => typeof(IContabilizable).IsAssignableFrom(p.PropertyType)).ToList().ForEach(p => {

                EntityNameAttribute attr = (EntityNameAttribute)p.GetCustomAttribute(typeof(EntityNameAttribute));

                EntidadNode node = new EntidadNode();

                if (attr != null)
                    node.Nombre = attr.Name;
                else
                    node.Nombre = p.Name;

                node.Propiedad = p.Name;

                if (memberRoot != string.Empty)
                    node.MemberPath = memberRoot + "." + p.Name;
                else
                    node.MemberPath = p.Name;

                if (nameRoot != string.Empty)
                    node.NamedPath = nameRoot + "/" + node.Nombre;
                else
                    node.NamedPath = node.Nombre;

                node.IsIdentityReference = false;

                RetNodes.Add(node);

                // Jerarquizar los nodos de la entidad contable de ser necesario (se asume como implementación de la interfaz IEntidadContable que las referencias a otra entidad se cargaran como Entity, en caso de no ser asi se arrojará error)
                List<EntidadNode> subNodes = GetContabilizables(p.PropertyType, node.MemberPath, node.NamedPath);
                RetNodes.AddRange(subNodes);
            });

            return RetNodes;
        }

        private EntidadContable GetEntidadContable(string propertyName, object source)
        {
            EntidadContable retEntidad = null;

            try
            {
                Type srcType = source.GetType();
                PropertyInfo pi = srcType.GetProperty(propertyName);

                if (pi != null)
                {

                    // Si la propiedad es una instancia de tipo entidad contable es una entidad que se debe verificar directamente
                    if (typeof(EntidadContable).IsAssignableFrom(pi.PropertyType))
                    {
                        // An unset reference returns null here. The error only appears when the
                        // caller dereferences the result.
                        retEntidad = (EntidadContable)pi.GetValue(source);
                    }
                    // De otro modo buscar si tiene el atributo de Entity para determinar que es necesatio obtener el valor de la entidad real
                    else if (HasEntityAttribute(pi))
                    {

                        // Obtener atributos de la entidad
                        EntityAttribute att = (EntityAttribute)pi.GetCustomAttribute(typeof(EntityAttribute));

                        // Obtener el servicio asociado a la entidad
                        CatalogService<EntidadContable> srv = (CatalogService<EntidadContable>)Activator.CreateInstance(att.Service, SessionID, Connection, Transaction);

                        // Obtener el valor del id de la entidad             
                        int id = (int)pi.GetValue(source);

                        // Obtener la entidad a partir del control de caché
                        retEntidad = srv.GetDetailFromCache(id);
                    }
                    // En los otros casos no es posible definir el modo de obtener la entidad contable por lo que se arroja error
                    else
                    {
                        throw new Exception("La propiedad [" + propertyName + "] no implementa la interface IContabilizable ni contiene el atributo EntityAttribute");
                    }
                }
                else
                {
                    throw new Exception("No se encontró la propiedad [" + propertyName + "]");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al obtener el objeto asociado a la propiedad [" + propertyName + "]", ex);
            }

            return retEntidad;
        }

        private int GetIdCuenta(string memberPath, object source)
        {
            if (memberPath.Trim() != string.Empty)
            {

                // Paths are dotted property chains such as "A.B". An empty segment, as in "A..B",
                // finds no property and throws.
                string[] props = memberPath.Split(".".ToCharArray());

                try
                {

                    // La primer propiedad está obligadamente en la instancia raiz recibida en el parámetro source
                    string propertyName = props[0];
                    EntidadContable retEnt = GetEntidadContable(propertyName, source);

                    // Si existen más niveles de propiedades se iterará en el array buscando la entidad dentro de la anterior
                    if (props.Length > 1)
                    {
                        for (int i = 1; i < props.Length; i++)
                        {
                            propertyName = props[i];
                            // Each segment is resolved against the entity returned by the previous
                            // one, not against the original source. "Cliente.Zona" reads Zona from
                            // the Cliente entity.
                            retEnt = GetEntidadContable(propertyName, retEnt);
                        }
                    }

                    // Only the last entity reached along the path supplies the account.
                    // Intermediate entities only serve as sources for the next step. If any step
                    // yields null, the next lookup or this read throws, and the error is wrapped
                    // with the whole path.
                    return retEnt.IdCuenta;
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al obtener la propiedad: " + memberPath, ex);
                }
            }

            throw new Exception("El parámetro 'memberPath' no puede estar vacío");
        }

        private decimal GetImporte(string memberPath, object source)
        {
            if (memberPath.Trim() != string.Empty)
            {

                string[] props = memberPath.Split(".".ToCharArray());

                try
                {

                    // La primer propiedad está obligadamente en la instancia raiz recibida en el parámetro source
                    string propertyName = props[0];

                    object currObj = source;
                    Type currType = source.GetType();
                    PropertyInfo currProp = null;

                    // Buscar el valor de la propiedad solicitada
                    foreach(string prop in props)
                    {
                        currProp = currType.GetProperty(prop);

                        if (currProp != null)
                        {
                            currObj = currProp.GetValue(currObj);
                            // A null intermediate value makes GetType throw, which surfaces as a
                            // BusinessException naming the full memberPath.
                            currType = currObj.GetType();
                        }
                        else
                        {
                            throw new Exception("No se encontró la propiedad '" + prop + "' en el miembro: " + memberPath);
                        }
                    }

                    // Si el objeto tiene la propia referencia del atributo template de medida entonces se indica como válido
                    if (Attribute.IsDefined(currProp, typeof(MeasureAttribute)))
                    {
                        decimal retImporte = (decimal)currObj;
                        return retImporte;
                    }
                    else
                    {
                        throw new Exception("La propiedad '" + currProp.Name + "' no está marcada con el atributo Measure");
                    }
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al obtener la propiedad: " + memberPath, ex);
                }
            }
            else
            {
                throw new Exception("El parámetro 'memberPath' no puede estar vacío");
            }
        }

        private MapResult MapHeader(string accountMemberPath, string measureMemberPath, object source)
        {
            MapResult retResult = new MapResult();

            #region Determinar el idCuenta final

            retResult.IdCuenta = GetIdCuenta(accountMemberPath, source);

            #endregion

            #region Determinar el importe final

            retResult.Importe = GetImporte(measureMemberPath, source);
            
            #endregion

            return retResult;
        }

        private List<MapResult> MapDetail(string detailMember, string accountMemberPath, string measureMemberPath, object source)
        {
            List<MapResult> retResult = new List<MapResult>();

            // Como el elemento source es de tipo Objeto y lo que se recibe es el nombre de la propiedad que contiene los detalles del origen obtenemos las propiedades de la instancia
            Type srcType = source.GetType();
            PropertyInfo detailsProp = srcType.GetProperty(detailMember);
            // A null detailsProp or a null list throws NullReferenceException here. Unlike the
            // header path, this method has no try/catch, so the exception is not wrapped.
            ICollection detailInstance = (ICollection)detailsProp.GetValue(source);

            // Por cada detalle obtener la configuración del proceso de mapeo (en los detalles no se puede mapear la información de la cabecera seguramente)
            foreach (object detObj in detailInstance)
            {
                MapResult detResult = new MapResult();

                // Las rutas de la entidad deben estar configuradas sabiendo que siempre se usará la raiz del objeto recibido en source que en este caso es del elemento del detalle
                detResult.IdCuenta = GetIdCuenta(accountMemberPath, detObj);
                detResult.Importe = GetImporte(measureMemberPath, detObj);

                retResult.Add(detResult);
            }

            // Agrupar los resultados de salida para la cuenta contable y sumar los importes asociados (por ser ejecución en codigo .Net se usa LINQ para agrupar)
            IEnumerable<MapResult> finalResult = retResult
                .GroupBy(m => m.IdCuenta)                
                .Select(g => new MapResult(
                    g.Key,
                    g.Sum(x => x.Importe)
                ));

            // The grouping is deferred, so ToList runs it once here. Callers then get a fixed list
            // rather than a query that re-sums each time it is enumerated.
            List<MapResult> retList = finalResult.ToList();

            return retList;
        }

        #endregion

    }
} 
