/*
 * Services the EstVen hierarchy of the Distribution schema. It lists EstVen types for a branch and
 * creates child nodes that are saved at once under a placeholder name. Its load and save extend
 * the base with account, type, employee and route-count fields.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Distribucion
{
		public class EstVenService : HierarchyService<EstVenInfo>
		{
            #region Funciones Públicas

            /// <summary>
            /// Returns the rows of fxEstVenTiposCBO for the branch; any failure is wrapped in a
            /// BusinessException.
            /// </summary>
            public DataTable LoadListTipos(int idSucursal)
            {
                DataTable dt = new DataTable();

                // Cargar la lista de los tipos de EstVen
                try
                {
                    FunctionSQL fxTipos = new FunctionSQL("Distribution", "fxEstVenTiposCBO", this.Connection, this.Transaction);
                    fxTipos.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;

                    dt = fxTipos.GetTable();
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al obtener la lista tipos de Estructuras de Venta.", ex);
                }

                return dt;
            }




            #endregion


            #region Constructores

            internal EstVenService()
				: this(Guid.Empty)
			{
			}

			public EstVenService(Guid sessionID)
				: this(sessionID, null)
			{
			}

			public EstVenService(Guid sessionID, System.Data.IDbConnection connection)
				: this(sessionID, connection, null)
			{
			}

			/// <summary>
			/// Binds the base hierarchy to Distribution/EstVen and stores the connection and
			/// transaction used by the queries and by the saving instance in Create.
			/// </summary>
			public EstVenService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
				: base("Distribution", "EstVen", sessionID)
			{
					// Configurar conexión y transacción
					this.Connection = connection;
					this.Transaction = transaction;
			}

			#endregion

			#region Miembros de HierarchyService<EstVenInfo>

            public override EstVenInfo Create()
            {
				EstVenInfo item = new EstVenInfo();

                return item;
            }

			/// <summary>
			/// Creates a node under idParent and persists it immediately, so the caller gets the
			/// saved node back; "Nuevo nodo" is only a starting name.
			/// </summary>
			public override EstVenInfo Create(int idParent, int idCompany)
			{
				try
				{
					// Crear la información base
					EstVenInfo item = new EstVenInfo();
					item.IdPadre = idParent;
					item.Nombre = "Nuevo nodo";
					item.IdCompany = idCompany;

					// Guardar la definición en la base de datos
					EstVenService mgr = new EstVenService(this.SessionID, this.Connection, this.Transaction);
					// A separate instance on the same connection and transaction does the save, so
					// the parameters its Update adds go onto its own SPUpdate rather than this
					// instance's.
					item = mgr.Update(item);

					return item;
				}
				catch (Exception ex)
				{
					throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (EstVen)", ex);
				}
			}

			/// <summary>
			/// After the base load, reads six integer columns; each cast throws
			/// InvalidCastException if its column is null.
			/// </summary>
			public override void GetDetail(int itemID, EstVenInfo estVen, bool checkStatus)
			{
                //Cargar la información base
                base.GetDetail(itemID, estVen, checkStatus);
                
                estVen.IdCuenta = (int) ItemInfo["IdCuenta"];
                estVen.IdTipoEstVen = (int) ItemInfo["IdTipoEstVen"];
                estVen.IdEmpleado = (int) ItemInfo["IdEmpleado"];
                estVen.IdEmpleadoAux = (int) ItemInfo["IdEmpleadoAux"];
                estVen.CantRutasPrev = (int)ItemInfo["CantRutasPrev"];
                estVen.CantRutasRep = (int)ItemInfo["CantRutasRep"];
            }

			/// <summary>
			/// The six extended parameters must be on SPUpdate before base.Update runs; they match
			/// the columns GetDetail reads back.
			/// </summary>
			public override EstVenInfo Update(EstVenInfo estVen)
			{
				//Configurar parámetros para actualizar la información extendida
				this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = estVen.IdCuenta;
				this.SPUpdate.Parameters.Add("@IdTipoEstVen", DbType.Int32).Value = estVen.IdTipoEstVen ;
                this.SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = estVen.IdEmpleado;
                this.SPUpdate.Parameters.Add("@IdEmpleadoAux", DbType.Int32).Value = estVen.IdEmpleadoAux;
				this.SPUpdate.Parameters.Add("@CantRutasPrev", DbType.Int32).Value = estVen.CantRutasPrev;
				this.SPUpdate.Parameters.Add("@CantRutasRep", DbType.Int32).Value = estVen.CantRutasRep;
				
				//Actualizar la información extendida
				return base.Update(estVen);
			}

			#endregion
    }
}
