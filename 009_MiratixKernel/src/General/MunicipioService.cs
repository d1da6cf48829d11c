/*
 * Loads, validates and saves Municipio rows in dbo.Municipios through the CatalogService base.
 * GetDetail chains downward: it fills the municipio, then EstadoService fills its Estado, and that
 * service has PaisService fill the Estado's Pais. All three share one session, connection and
 * transaction. LoadList reads fxMunicipiosCBO for one IdEstado, ordered by Nombre.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class MunicipioService : CatalogService<MunicipioInfo>
    {
        public DataTable LoadList(int idEstado)
        {
            try
            {
                Data.FunctionSQL sp = new Data.FunctionSQL("dbo", "fxMunicipiosCBO", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdEstado", DbType.Int32).Value = idEstado;
                sp.SortExpression = "Nombre";
                DataTable table = sp.GetTable();
                return table;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a BusinessException with the original as inner
                // exception.
                throw new BusinessException("Error al cargar la lista de Municipios.", ex);
            }
        }


        internal MunicipioService() : this(Guid.Empty) { }
        public MunicipioService(Guid sessionID) : this(sessionID, null) { }

        public MunicipioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public MunicipioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("dbo", "Municipios", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        #region Methods
        public override void GetDetail(int idMunicipio, MunicipioInfo municipio, bool checkStatus)
        {
            EstadoService ServiceEstado = new EstadoService(this.SessionID, this.Connection, this.Transaction);
            // The ItemInfo reads below depend on the row base.GetDetail loads here. A DBNull
            // IdEstado makes the int cast throw before the Estado lookup starts.
            base.GetDetail(idMunicipio, municipio, checkStatus);
            municipio.Nombre = ItemInfo["Nombre"].ToString();
            municipio.Referencia = ItemInfo["Referencia"].ToString();
            municipio.IdEstado = (int)ItemInfo["IdEstado"];
            // The existing Estado object is filled in place with checkStatus false, whatever the
            // caller passed.
            ServiceEstado.GetDetail(municipio.IdEstado, municipio.Estado, false);
        }

        public override MunicipioInfo Update(MunicipioInfo municipio)
        {
            // These parameters must be on SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = municipio.Nombre;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = municipio.Referencia;
            SPUpdate.Parameters.Add("@IdEstado", DbType.String).Value = municipio.IdEstado;
            return base.Update(municipio);
        }
        #endregion

        protected override bool ValidateInfo(MunicipioInfo info)
        {
                    
            // Nombre is trimmed before the check, so "  " counts as empty. A null Nombre throws
            // NullReferenceException instead, though the constructor starts it as empty.
            if (info.Nombre.Trim() == string.Empty)
                throw new BusinessException("El nombre del municipio es un campo requerido.");

            // Any IdEstado of 0 or below is rejected, which covers the default 0 of a new
            // MunicipioInfo; base validation runs only after both checks pass.
            if (info.IdEstado <= 0)
                throw new Business.BusinessException("El ESTADO es un campo requerido.");

            return base.ValidateInfo(info);
        }

        public override MunicipioInfo Create()
        {
            return new MunicipioInfo();
        }

    }
}
