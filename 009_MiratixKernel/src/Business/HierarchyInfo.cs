/*
 * Base node for tree-shaped catalogs. It holds a name, parent id, sibling order, level, leaf flag,
 * path strings and an optional child list. Orden, Nivel, IsLeaf, Path and NamedPath have internal
 * setters and are filled by the service; JsonProperty still lets them be serialized. HasChildren
 * is always the inverse of IsLeaf.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.Business
{
	[JsonObject(MemberSerialization.OptOut)]
	public class HierarchyInfo<T> : CatalogInfo
        where T : HierarchyInfo<T>
	{
		public string Nombre
		{
			get;
			set;
		}

		public int IdPadre
		{
			get;
			set;
		}

		[JsonProperty]
		public int Orden
		{
			get;
			internal set;
		}

		[JsonProperty]
		public int Nivel
		{
			get;
			internal set;
		}

		[JsonProperty]
		public bool IsLeaf
		{
			get;
			internal set;
		}

		/// <summary>
		/// Propiedad para que los clientes JS puedan generar árboles con respecto a esta entidad
		/// </summary>
		public bool HasChildren
		{
			get 
			{
				return !IsLeaf;
			}
		}

		[JsonProperty]
		public string Path
		{
			get;
			internal set;
		}

		[JsonProperty]
		public string NamedPath
		{
			get;
			internal set;
		}

		public virtual string Icon
		{
			get;
			set;
		}

		public List<T> Children
		{
			get;
			set;
		}

		/// <summary>
		/// Copied from Identity when a node is loaded, and preserved by the service when the node
		/// is saved again.
		/// </summary>
		public long ClientID
		{
			get;
			set;
		}
		


		public HierarchyInfo()
			: base()
		{
			Nombre = string.Empty;
			Icon = string.Empty;			
		}
	}
}
