/*
 * Reads and saves parameter types as a catalog. LoadList returns the types for one branch through
 * the table function fxParametersTypesCBO. GetDetail lets the base class load the row into
 * ItemInfo and then copies Nombre, Type and Tag into the ParameterTypeInfo. Update adds the same
 * three fields to SPUpdate before it calls base.Update.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Servicio de catálogo de los tipos de parámetro (Analytic.ParametersTypes).
    /// </summary>
    public class ParameterTypeService : CatalogService<ParameterTypeInfo>
    {
        /// <summary>
        /// Returns the rows of fxParametersTypesCBO for idSucursal. Any failure, including one from
        /// the connection, comes out as a BusinessException that holds the original error as its
        /// inner exception.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            //Cargar los tipos de parámetro
            try
            {
                FunctionSQL function = new FunctionSQL("Analytic", "fxParametersTypesCBO", Connection, Transaction);

                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de parámetro.", ex);
            }
        }

        /// <summary>
        /// Every SQL object this service builds uses the connection and transaction stored here.
        /// The shorter constructors pass null for whichever they lack.
        /// </summary>
        public ParameterTypeService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Analytic", "ParametersTypes", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ParameterTypeService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public ParameterTypeService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal ParameterTypeService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idParameterType, ParameterTypeInfo parameterType, bool checkStatus)
        {
            base.GetDetail(idParameterType, parameterType, checkStatus);

            // ItemInfo holds the row that base.GetDetail loaded, so these reads must come after
            // that call. A DBNull column turns into an empty string.
            parameterType.Nombre = ItemInfo["Nombre"].ToString();
            parameterType.Type = ItemInfo["Type"].ToString();
            parameterType.Tag = ItemInfo["Tag"].ToString();
        }

        public override ParameterTypeInfo Update(ParameterTypeInfo parameterType)
        {
            // The three fields go into SPUpdate before base.Update is called, so they are already
            // in place when the base saves the item.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = parameterType.Nombre;
            SPUpdate.Parameters.Add("@Type", DbType.String).Value = parameterType.Type;
            SPUpdate.Parameters.Add("@Tag", DbType.String).Value = parameterType.Tag;

            return base.Update(parameterType);
        }

        public override ParameterTypeInfo Create()
        {
            return new ParameterTypeInfo();
        }
    }
}
