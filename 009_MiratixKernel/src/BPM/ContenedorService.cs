/*
 * Stores and loads the layout tree of a form (containers and sections) in the BPM "Contenedores"
 * table. LoadFormContainers gets a parent's children from a table function sorted by Orden and
 * Nombre, loads each by id, gives it an icon and expands its subtree. There is no caching here,
 * unlike the field service. MapData reads the form, kind and column columns, and Update adds them
 * to the inherited save command before the base class runs it.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Common;        
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// All helper commands receive this instance's Connection and Transaction, so they join the
    /// caller's transaction when one is given.
    /// </summary>
    public class ContenedorService : HierarchyService<ContenedorInfo>
    {
        /// <summary>
        /// A node with Tipo "C" gets its icon from TipoContenedor, and one with Tipo "S" from
        /// TipoSeccion. Any other code leaves Icon unchanged.
        /// </summary>
        protected override void SetIcon(ContenedorInfo node)
        {
            if (node.Tipo == "C")
            {
                if (node.TipoContenedor == "A") node.Icon = "glyphicon glyphicon-align-justify";
                else if (node.TipoContenedor == "T") node.Icon = "glyphicon glyphicon-folder-close";
            }
            else if (node.Tipo == "S")
            {
                if (node.TipoSeccion == "A") node.Icon = "fa fa-file-o";
                else if (node.TipoSeccion == "T") node.Icon = "fa fa-file";
                else if (node.TipoSeccion == "G") node.Icon = "fa fa-object-group";
            }
        }

        /// <summary>
        /// Returns the direct children of idPadre within one form as a raw table, sorted by Orden
        /// and then Nombre.
        /// </summary>
        public DataTable LoadChildrenByForm(int idFormulario, int idPadre)
        {
            DataTable dt = null;

            try
            {
                FunctionSQL sql = new FunctionSQL("Bpm", "fxContenedoresChildrenByForm", Connection, Transaction);
                sql.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                sql.Parameters.Add("@IdPadre", DbType.Int32).Value = idPadre;
                sql.SortExpression = "Orden, Nombre";
                dt = sql.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los nodos hijo: " + idPadre.ToString(), err);
            }

            return dt;
        }

        /// <summary>
        /// Each child is loaded separately by id, gets its icon, and has its descendants loaded by
        /// LoadHierarchy, in the order the table returns them.
        /// </summary>
        public List<ContenedorInfo> LoadFormContainers(int idFormulario, int idPadre)
        {
            List<ContenedorInfo> hijos = new List<ContenedorInfo>();

            DataTable dt = LoadChildrenByForm(idFormulario, idPadre);
            foreach(DataRow row in dt.Rows)
            {
                int id = (int)row["Identity"];

                ContenedorInfo contenedor = new ContenedorInfo();
                GetDetail(id, contenedor, false);
                SetIcon(contenedor);
                contenedor.Children = LoadHierarchy(contenedor.IdCompany, id);

                hijos.Add(contenedor);
            }

            return hijos;
        }

        
        /// <summary>
        /// Internal constructor with an empty session id and no connection or transaction.
        /// </summary>
        internal ContenedorService() : this(Guid.Empty, null, null)
        { }

        public ContenedorService(Guid sessionID) : this(sessionID, null, null)
        { }

        public ContenedorService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        { }

        public ContenedorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("BPM", "Contenedores", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }


        public override ContenedorInfo Create()
        {
            return new ContenedorInfo();
        }


        /// <summary>
        /// Saves a placeholder node named "Nuevo nodo" through a separate service that shares the
        /// connection and transaction, so the Update parameters go onto that instance's SPUpdate.
        /// </summary>
        public override ContenedorInfo Create(int idParent, int idCompany)
        {
            try
            {
                ContenedorInfo contenedor = new ContenedorInfo();
                contenedor.IdPadre = idParent;
                contenedor.Nombre = "Nuevo nodo";
                contenedor.IdCompany = idCompany;

                ContenedorService service = new ContenedorService(this.SessionID, Connection, Transaction);
                contenedor = service.Update(contenedor);

                return contenedor;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Contenedor)", err);
            }
        }

        /// <summary>
        /// IdFormulario and Columnas must be non-null int columns, or the casts throw.
        /// </summary>
        protected override void MapData(ContenedorInfo contenedor)
        {
            //Datos Base
            base.MapData(contenedor);

            //Datos específicos
            contenedor.IdFormulario = (int)this.ItemInfo["IdFormulario"];
            contenedor.Tipo = this.ItemInfo["Tipo"].ToString();
            contenedor.TipoContenedor = this.ItemInfo["TipoContenedor"].ToString();
            contenedor.TipoSeccion = this.ItemInfo["TipoSeccion"].ToString();
            contenedor.Columnas = (int)this.ItemInfo["Columnas"];
        }

        /// <summary>
        /// The extra columns must be added to SPUpdate before base.Update, which runs the command
        /// and returns the saved node.
        /// </summary>
        public override ContenedorInfo Update(ContenedorInfo contenedor)
        {
            //Valores del Llamado al Sp de Actualización
            SPUpdate.Parameters.Add("@IdFormulario", DbType.Int32).Value = contenedor.IdFormulario;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = contenedor.Tipo;
            SPUpdate.Parameters.Add("@TipoContenedor", DbType.String).Value = contenedor.TipoContenedor;
            SPUpdate.Parameters.Add("@TipoSeccion", DbType.String).Value = contenedor.TipoSeccion;
            SPUpdate.Parameters.Add("@Columnas", DbType.Int32).Value = contenedor.Columnas;
            SPUpdate.Parameters.Add("@Orden", DbType.Int32).Value = contenedor.Orden;

            return base.Update(contenedor);
        }

    }
}
