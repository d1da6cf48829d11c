/*
 * Describes one version of a document definition, plus a lighter row used to list versions on
 * screen. Under OptOut serialization every public property is written to JSON. The [JsonProperty]
 * marks also let Json.NET set the members with internal setters when the JSON is read back.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Newtonsoft.Json;

namespace Miratix.Kernel.BPM
{
   /// <summary>
   /// Información de una versión del documento
   /// </summary>
   [JsonObject(MemberSerialization.OptOut)]
   public class VersionInfo
   {
      [JsonProperty]
      public int Version { get; internal set; }

      [JsonProperty]
      public DateTime Fecha { get; internal set; }

      public string ClaseBusiness { get; set; }

      public int IdEnsamblado { get; set; }

      public int IdFormaBorrador { get; set; }

      [JsonProperty]
      public int UserUpdate { get; internal set; }

      public int IdStartStep { get; set; }

      public int IdStartShape { get; set; }

      [JsonProperty]
      public WorkflowShape StartShape { get; set; }

      [JsonProperty]
      public WorkflowStep StartStep { get; internal set; }

      [JsonProperty]
      public List<DocumentNode> Fields { get; internal set; }

      [JsonProperty]
      public EnsambladoInfo Ensamblado { get; internal set; }

      [JsonProperty]
      public List<VersionColumn> Columns { get; internal set; }

      public List<UnboundAction> Actions { get; set; }

      public VersionInfo()
      {
         // A new version is dated today with empty Columns and Actions lists. Fields, StartStep,
         // StartShape and Ensamblado stay null until they are assigned.
         Fecha = DateTime.Today;
         ClaseBusiness = string.Empty;

         Columns = new List<VersionColumn>();
         Actions = new List<UnboundAction>();
      }
   }

   /// <summary>
   /// Información de una versión del documento con propiedades para mostrar en pantalla
   /// </summary>
   public class VersionItem
   {
      /// <summary>
      /// Version is text here, unlike the integer Version in VersionInfo.
      /// </summary>
      public string Version { get; set; }

      public DateTime Fecha { get; set; }

      public string Usuario { get; set; }

      public string Creador { get; set; }

      public int IdEstatus { get; set; }

      public string Estatus { get; set; }
   }
}
