/*
 * Manages FrecuenciasVisita records in the Distribution schema: seven weekday flags, an optional
 * area polygon, a color and an account id. GetDetail reads each of these columns from ItemInfo
 * after the base load. Update writes the same fields to SPUpdate before delegating to the base
 * update. On the way, the area list is turned back into text with Polygon.GetGeographyString. All
 * constructors end in the three-argument one, the internal one with Guid.Empty and no connection
 * or transaction.
 */
using System;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Geolocation;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Servicio para la gestión de Frecuencia.
    /// </summary>
    public class FrecuenciaVisitaService : CatalogService<FrecuenciaVisitaInfo>
    {
        #region Constructores

        public FrecuenciaVisitaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(SchemaName.Distribution, "FrecuenciasVisita", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public FrecuenciaVisitaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public FrecuenciaVisitaService(Guid sessionID) : this(sessionID, null) { }

        internal FrecuenciaVisitaService() : this(Guid.Empty) { }



        #endregion
 
 
 
        #region Metodos Publicos

        public override void GetDetail(int idFrecuenciaVisita, FrecuenciaVisitaInfo frecuenciaVisita, Boolean checkStatus)
        {
            base.GetDetail(idFrecuenciaVisita, frecuenciaVisita, checkStatus);
            frecuenciaVisita.Nombre = ItemInfo["Nombre"].ToString();
            // The weekday columns are cast directly to Boolean, and IdCuenta to Int32, so a DBNull
            // in any of them throws an InvalidCastException.
            frecuenciaVisita.Lunes = (Boolean)ItemInfo["Lunes"];
            frecuenciaVisita.Martes = (Boolean)ItemInfo["Martes"];
            frecuenciaVisita.Miercoles = (Boolean)ItemInfo["Miercoles"];
            frecuenciaVisita.Jueves = (Boolean)ItemInfo["Jueves"];
            frecuenciaVisita.Viernes = (Boolean)ItemInfo["Viernes"];
            frecuenciaVisita.Sabado = (Boolean)ItemInfo["Sabado"];
            frecuenciaVisita.Domingo = (Boolean)ItemInfo["Domingo"];
            // Area is read only when the column is present, not DBNull and not the literal text
            // Null; otherwise Area keeps its previous value.
            if (ItemInfo["Area"] != null && ItemInfo["Area"] != DBNull.Value && ItemInfo["Area"].ToString() != "Null") 
                frecuenciaVisita.Area = new Polygon(ItemInfo["Area"].ToString()).Vertices;
            // Color goes through ToString, so a DBNull color becomes an empty string.
            frecuenciaVisita.Color = ItemInfo["Color"].ToString();
            frecuenciaVisita.IdCuenta = (Int32)ItemInfo["IdCuenta"];

        }

        public override FrecuenciaVisitaInfo Update(FrecuenciaVisitaInfo frecuenciaVisita)
        {
            //BusinessRules
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = frecuenciaVisita.Nombre;
            // Each weekday flag maps to its own Boolean parameter, Lunes through Domingo, matching
            // the columns GetDetail reads.
            SPUpdate.Parameters.Add("@Lunes", DbType.Boolean).Value = frecuenciaVisita.Lunes;
            SPUpdate.Parameters.Add("@Martes", DbType.Boolean).Value = frecuenciaVisita.Martes;
            SPUpdate.Parameters.Add("@Miercoles", DbType.Boolean).Value = frecuenciaVisita.Miercoles;
            SPUpdate.Parameters.Add("@Jueves", DbType.Boolean).Value = frecuenciaVisita.Jueves;
            SPUpdate.Parameters.Add("@Viernes", DbType.Boolean).Value = frecuenciaVisita.Viernes;
            SPUpdate.Parameters.Add("@Sabado", DbType.Boolean).Value = frecuenciaVisita.Sabado;
            SPUpdate.Parameters.Add("@Domingo", DbType.Boolean).Value = frecuenciaVisita.Domingo;
            // The vertex list is converted to text by Polygon.GetGeographyString. GetDetail reads
            // the stored text back by parsing it with new Polygon.
            SPUpdate.Parameters.Add("@Area", DbType.String).Value = Polygon.GetGeographyString(frecuenciaVisita.Area);
            SPUpdate.Parameters.Add("@Color", DbType.String).Value = frecuenciaVisita.Color;
            // IdCuenta is the last extra parameter before base.Update takes over the save.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = frecuenciaVisita.IdCuenta;
            return base.Update(frecuenciaVisita);
        }

        protected override bool ValidateInfo(FrecuenciaVisitaInfo frecuenciaVisita)
        {
            return base.ValidateInfo(frecuenciaVisita);
        }

        public override FrecuenciaVisitaInfo Create()
        {
            return new FrecuenciaVisitaInfo();
        }
        #endregion
        #region Métodos Privados
        #endregion
    }
}
