/*
 * Reads and maintains data-type catalog rows through the CatalogService base, which is bound to
 * "BPM" and "TiposDato". The base does the generic catalog work. This class adds the Nombre, Type,
 * Tag and Icon columns on reads and writes, plus a list query for one idSucursal.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.BPM
{
   public class TipoDatoService : CatalogService<TipoDatoInfo>
   {
      /// <summary>
      /// Returns rows from the Bpm function fxTiposDatoCBO, sorted by Nombre and filtered by the
      /// session user's identity and idSucursal. Any failure becomes a BusinessException, with the
      /// original exception's text appended to the message.
      /// </summary>
      public DataTable LoadList(int idSucursal)
      {
         DataTable table = new DataTable();
         try
         {
            FunctionSQL fxTiposDatoCBO = new FunctionSQL("Bpm", "fxTiposDatoCBO", Connection);
            fxTiposDatoCBO.SortExpression = "Nombre";
            fxTiposDatoCBO.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            fxTiposDatoCBO.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
            table = fxTiposDatoCBO.GetTable();
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar la lista de tipos de dato" + ex);
         }
         return table;
      }

      /// <summary>
      /// The other constructors chain down to this one, passing a null transaction and, in the
      /// shortest form, also a null connection.
      /// </summary>
      public TipoDatoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
         : base("BPM", "TiposDato", sessionID)
      {
         Connection = connection;
         Transaction = transaction;
      }

      public TipoDatoService(Guid sessionID, IDbConnection connection)
         : this(sessionID, connection, null)
      { }

      public TipoDatoService(Guid sessionID)
         : this(sessionID, null)
      { }

      /// <summary>
      /// Uses a Guid.Empty session and no connection. TipoDatoFacade passes an instance built this
      /// way to its base.
      /// </summary>
      internal TipoDatoService()
         : this(Guid.Empty)
      { }

      public override void GetDetail(int idTipoDato, TipoDatoInfo tipoDato, bool checkStatus)
      {
         base.GetDetail(idTipoDato, tipoDato, checkStatus);
         // Reads the four extra columns from ItemInfo after the base call has run.
         tipoDato.Nombre = ItemInfo["Nombre"].ToString();
         tipoDato.Type = ItemInfo["Type"].ToString();
         tipoDato.Tag = ItemInfo["Tag"].ToString();
         tipoDato.Icon = ItemInfo["Icon"].ToString();
      }

      public override TipoDatoInfo Update(TipoDatoInfo tipoDato)
      {
         // The extra parameters are added to SPUpdate before base.Update runs it.
         SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoDato.Nombre;
         SPUpdate.Parameters.Add("@Type", DbType.String).Value = tipoDato.Type;
         SPUpdate.Parameters.Add("@Tag", DbType.String).Value = tipoDato.Tag;
         SPUpdate.Parameters.Add("@Icon", DbType.String).Value = tipoDato.Icon;
         return base.Update(tipoDato);
      }

      protected override bool ValidateInfo(TipoDatoInfo tipoDato)
      {
         // Only the exact empty string is rejected here; a null Nombre passes on to the base
         // checks.
         if (tipoDato.Nombre == string.Empty)
            throw new BusinessException("El nombre no puede estar vacío.");

         return base.ValidateInfo(tipoDato);
      }

      public override TipoDatoInfo Create()
      {
         return new TipoDatoInfo();
      }
   }
}
