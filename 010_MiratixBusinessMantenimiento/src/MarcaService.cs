/*
 * Data access for brands and their sub-brands on CatalogService<MarcaInfo>, built with
 * "Maintenance" and "Marcas". Searching and listing call SQL functions and map the filled
 * DataTable into lists, while sub-brand save, delete and status changes call stored procedures.
 * Every call runs on this service's Connection and Transaction, and each query or procedure method
 * wraps its failures in a BusinessException. Update saves the brand through the base class,
 * applies sub-brand changes by their State, and then reloads the brand through GetDetail.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.Mantenimiento
{
    public class MarcaService : CatalogService<MarcaInfo>
    {
        #region Consultas
        public List<MarcaItem> BuscarMarcas(int idBranch, string keyword, int idServicioTipo)
        {
            List<MarcaItem> resultList = null;
            try
            {
                FunctionSQL fxMarcasSearch = new FunctionSQL("Maintenance", "fxMarcasSearch", Connection, Transaction);
                fxMarcasSearch.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fxMarcasSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                // The user id comes from Session, not from the caller's arguments.
                fxMarcasSearch.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                fxMarcasSearch.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = idServicioTipo;

                DataTable resultTable = new DataTable();
                fxMarcasSearch.Fill(resultTable);

                resultList = resultTable.ToList<MarcaItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar la marca.", ex);
            }

            return resultList;
        }

        /// <summary>
        /// Lists the SubMarca rows of one brand. GetDetail calls it to fill MarcaInfo.SubMarcas.
        /// </summary>
        public List<SubMarca> LoadSubMarcas(int idMarca)
        {
            List<SubMarca> resultList = null;

            try
            {
                FunctionSQL fxSubMarcasLST = new FunctionSQL("Maintenance", "fxSubMarcasLST", Connection, Transaction);
                fxSubMarcasLST.Parameters.Add("@IdMarca", DbType.Int32).Value = idMarca;

                DataTable resultTable = new DataTable();
                fxSubMarcasLST.Fill(resultTable);

                resultList = resultTable.ToList<SubMarca>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las Sub Marcas.", ex);
            }

            return resultList;
        }

        /// <summary>
        /// Sends one sub-brand to SubMarcasUPD with the caller's id, name, brand and account, plus
        /// the editing user and workstation taken from Session. Update calls it with IdCuenta 0 and
        /// the brand id returned by base.Update.
        /// </summary>
        public void SaveSubMarcas(int idSubMarca, string Nombre, int idMarca, int idCuenta)
        {
            try
            {
                StoredProcedure SPUpsertSubMarca = new StoredProcedure("Maintenance", "SubMarcasUPD", Connection, Transaction);
                SPUpsertSubMarca.Parameters.Add("@ID", DbType.Int32).Value = idSubMarca;
                SPUpsertSubMarca.Parameters.Add("@Nombre", DbType.String).Value = Nombre;
                SPUpsertSubMarca.Parameters.Add("@IdMarca", DbType.Int32).Value = idMarca;
                SPUpsertSubMarca.Parameters.Add("@IdCuenta", DbType.Int32).Value = idCuenta;
                SPUpsertSubMarca.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                SPUpsertSubMarca.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                SPUpsertSubMarca.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la Sub Marca", ex);
            }
        }

        /// <summary>
        /// Removes one sub-brand by id through SubMarcasDEL. Update calls it for entries whose
        /// State is DELETED.
        /// </summary>
        public void DeleteSubMarcas(int idSubMarca)
        {
            try
            {
                StoredProcedure SPDeleteSubMarca = new StoredProcedure("Maintenance", "SubMarcasDEL", Connection, Transaction);
                SPDeleteSubMarca.Parameters.Add("@ID", DbType.Int32).Value = idSubMarca;
                SPDeleteSubMarca.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar Sub Marca", ex);
            }
        }

        /// <summary>
        /// Sets a sub-brand's Activo flag through SubMarcasStatus and records the session user.
        /// </summary>
        public void ChangeStatusSubMarcas(int idSubMarca, bool Activo)
        {
            try
            {
                StoredProcedure SPChangeStatusSubMarca = new StoredProcedure("Maintenance", "SubMarcasStatus", Connection, Transaction);
                SPChangeStatusSubMarca.Parameters.Add("@ID", DbType.Int32).Value = idSubMarca;
                SPChangeStatusSubMarca.Parameters.Add("@Activo", DbType.Byte).Value = Activo;
                SPChangeStatusSubMarca.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                SPChangeStatusSubMarca.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cambiar estatus a la sub marca", ex);
            }
        }
        #endregion

        #region Constructores
        /// <summary>
        /// Passes "Maintenance", "Marcas" and the session to the base, then stores the connection
        /// and transaction that the caller opened. The shorter overloads chain down to this one,
        /// first with a null transaction and then with a null connection as well.
        /// </summary>
        public MarcaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Marcas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public MarcaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }

        public MarcaService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Used by MarcaFacade's constructor, so that instance carries Guid.Empty and has no
        /// connection.
        /// </summary>
        internal MarcaService()
            : this(Guid.Empty)
        {

        }
        #endregion

        /// <summary>
        /// Lets base.GetDetail run first, then reads Nombre, IdServicioTipo and IdCuenta from
        /// ItemInfo and loads the sub-brands on the same connection. The (int) casts unbox, so a
        /// DBNull or any non-Int32 value in those columns throws InvalidCastException.
        /// </summary>
        public override void GetDetail(int idMarca, MarcaInfo marca, bool checkStatus)
        {
            base.GetDetail(idMarca, marca, checkStatus);

            marca.Nombre = this.ItemInfo["Nombre"].ToString();
            marca.IdServicioTipo = (int)ItemInfo["IdServicioTipo"];
            marca.IdCuenta = (int)ItemInfo["IdCuenta"];
            marca.SubMarcas = LoadSubMarcas(idMarca);
        }

        public override MarcaInfo Update(MarcaInfo marca)
        {
            // Brand-specific parameters go onto the inherited SPUpdate before base.Update runs, so
            // they are already present when the base call uses it.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = marca.Nombre;
            this.SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = marca.IdServicioTipo;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = marca.IdCuenta;
            MarcaInfo marcaupdate = new MarcaInfo();
            // marcaupdate takes the instance that base.Update returns. Its Identity, not marca's,
            // is used below, so new sub-brands attach to the id of the saved brand.
            marcaupdate = base.Update(marca);
            // Acts only on a State of exactly "DELETED" or "ADDED" and skips every other State.
            // For example, the states ADDED, DELETED and empty lead to one SaveSubMarcas, one
            // DeleteSubMarcas and nothing for the third entry. Both calls run inside whatever
            // transaction this service was built with.
            for (int i = 0; i <= marca.SubMarcas.Count - 1; i++)
            {
                if (marca.SubMarcas[i].State == "DELETED")
                {
                    DeleteSubMarcas(marca.SubMarcas[i].ID);
                }
                if (marca.SubMarcas[i].State == "ADDED")
                {
                    SaveSubMarcas(marca.SubMarcas[i].ID, marca.SubMarcas[i].Nombre, marcaupdate.Identity, 0);
                }
            }
            // Reloads without the status check, so SubMarcas is read back through LoadSubMarcas
            // instead of being kept from the input.
            GetDetail(marcaupdate.Identity, marcaupdate, false);
            return marcaupdate;
        }

        protected override bool ValidateInfo(MarcaInfo marca)
        {
            return base.ValidateInfo(marca);
        }

        /// <summary>
        /// Returns a fresh MarcaInfo with an empty Nombre and an empty SubMarcas list.
        /// </summary>
        public override MarcaInfo Create()
        {
            return new MarcaInfo();
        }
    }
}
