/*
 * Reads and writes records of the RH "Plazas" catalog through the base CatalogService. GetDetail
 * copies three columns from the row the base class loads. Update adds the matching parameters to
 * SPUpdate before the base class runs it.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Data;

namespace Miratix.Business.RH
{
        public class PlazaService : CatalogService<PlazaInfo>
        {
            public PlazaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
                : base("RH", "Plazas", sessionID)
            {
                Connection = connection;
                Transaction = transaction;
            }

            public PlazaService(Guid sessionID, IDbConnection connection)
                : this(sessionID, connection, null) { }

            public PlazaService(Guid sessionID)
                : this(sessionID, null) { }

            /// <summary>
            /// Used by PlazaFacade's base constructor, with no session and no connection.
            /// </summary>
            internal PlazaService()
                : this(Guid.Empty) { }

            public override void GetDetail(int idPlaza, PlazaInfo plaza, bool checkStatus = false)
            {
                // The base call must come first because it fills ItemInfo. The int casts throw if
                // IdPuesto or IdCuenta is DBNull.
                base.GetDetail(idPlaza, plaza, checkStatus);
                plaza.Nombre = this.ItemInfo["Nombre"].ToString();
                plaza.IdPuesto = (int)this.ItemInfo["IdPuesto"];
                plaza.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            }

            public override PlazaInfo Update(PlazaInfo plaza)
            {
                // Parameters must be added before base.Update executes SPUpdate, and their names
                // must match the procedure.
                this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = plaza.Nombre;
                this.SPUpdate.Parameters.Add("@IdPuesto", DbType.Int32).Value = plaza.IdPuesto;
                this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = plaza.IdCuenta;
                return base.Update(plaza);
            }

            /// <summary>
            /// Adds no checks beyond the base validation.
            /// </summary>
            protected override bool ValidateInfo(PlazaInfo plaza)
            {
                return base.ValidateInfo(plaza);
            }

            public override PlazaInfo Create()
            {
                return new PlazaInfo();
            }
        }
    }
