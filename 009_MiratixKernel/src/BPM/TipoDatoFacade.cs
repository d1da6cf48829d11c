/*
 * Gives access to the data-type catalog. The facade opens a connection, runs
 * TipoDatoService.LoadList for the given idSucursal and closes the connection in every path, while
 * TipoDatoInfo carries one type's Nombre, Type, Tag and Icon.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.BPM
{
   public class TipoDatoFacade : CatalogFacade<TipoDatoInfo, TipoDatoService>
   {
      public DataTable LoadList(Guid sessionID, int idSucursal)
      {
         ValidateSession(sessionID);
         DataTable table = null;

         try
         {
            // The connection is kept in the inherited Connection property so the finally block can
            // close it.
            Connection = DataServices.OpenConnection();

            TipoDatoService service = new TipoDatoService(sessionID, Connection);
            table = service.LoadList(idSucursal);
         }
         catch (Exception ex)
         {
            HandlException(ex);
         }
         finally
         {
            DataServices.CloseConnection(Connection);
         }

         // Stays null if an exception reached HandlException and HandlException returned.
         return table;
      }

      public TipoDatoFacade()
         : base(new TipoDatoService())
      {}
   }

   public class TipoDatoInfo : CatalogInfo
   {
      /// <summary>
      /// All strings start empty rather than null. An empty Tag matches none of SimpleValue's
      /// branches.
      /// </summary>
      public TipoDatoInfo()
      {
         Nombre = string.Empty;
         Type = string.Empty;
         Tag = string.Empty;
         Icon = string.Empty;
      }
      
      public string Nombre { get; set; }
      public string Type { get; set; }
      public string Tag { get; set; }
      public string Icon { get; set; }
   }
}
