using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Newtonsoft.Json.Linq;
using System.Data;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Clase que cntiene los servicios para los <c> Paquetes </c> 
    /// </summary>
    public class PaqueteService : CatalogService<PaqueteInfo>
    {
        #region Custom Function
        /// <summary>
        /// Función para generar <c> Paquetes </c> 
        /// </summary>
        /// <param name="idPaquete">ID del <c> Paquete </c> </param>
        /// <param name="idAlmacen">ID del <c> Almacen </c> </param>
        /// <param name="cantidad">Cantidad de <c> Paquetes </c> a ser generados </param>
        /// <returns> - true: Generacion exitosa de <c> Paquetes </c> 
        ///           - false: Fallo de la generaciond de <c> Paquetes </c> </returns>
        public bool Generar(int idPaquete, int idAlmacen, decimal cantidad)
        {
            // Generates the requested quantity of a package in one warehouse on the caller's
            // connection and transaction; it returns true or throws, and never returns false.
            bool Result = false;
            try
            {
                StoredProcedure SP = new StoredProcedure("Inventory", "PaquetesGenerar", Connection, Transaction);
                SP.Parameters.Add("@IdPaquete", DbType.Int32).Value = idPaquete;
                SP.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                SP.Parameters.Add("@Cantidad", DbType.Decimal).Value = cantidad;
                SP.Execute();

                Result = true;
            }
            catch (Exception e)
            {
                Result = false;
                // The inner exception is joined into the message text, not kept as InnerException.
                throw new BusinessException("Error al generar el paquete" + e);

            }
            return Result;
        }
        /// <summary>
        /// Función para calcular los <c> Componente </c> de un <c> Paquete </c> 
        /// </summary>
        /// <param name="idPaquete"> ID <c> Paquete </c> </param>
        /// <param name="idAlmacen"> ID  <c> Almacen </c> </param>
        /// <param name="cantidad"> Cantidad de <c> Paquetes </c> generados </param>
        /// <returns> - DataTable: Lista de los <c> Componentes </c> 
        ///           - Exception: En caso de error en la conexión con la BD </returns>
        public DataTable CalcularComponentes(int idPaquete, int idAlmacen, decimal cantidad)
        {
            // Works out the component amounts needed for the given package quantity in one
            // warehouse; this reads only and runs without the transaction.
            System.Data.DataTable Result = new System.Data.DataTable();
            try
            {
                FunctionSQL f = new FunctionSQL("Inventory", "fxPaquetesCalcularComponentes", Connection);
                f.Parameters.Add("@IdPaquete", System.Data.DbType.Int32).Value = idPaquete;
                f.Parameters.Add("@IdAlmacen", System.Data.DbType.Int32).Value = idAlmacen;
                f.Parameters.Add("@Cantidad", System.Data.DbType.Decimal).Value = cantidad;

                f.Fill(Result);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al calcular componente : " + e);
            }
            return Result;
        }
        /// <summary>
        /// Función para verificar la existencia de algún <c> Componente </c> 
        /// </summary>
        /// <param name="idPaquete">ID <c> Paquete </c> </param>
        /// <param name="idArticuloStock">ID <c> Articulo </c> </param>
        /// <returns> - true: Componente existente
        ///           - false: Componente inexistente
        ///           - Exception: En caso de error en la conexión con la BD </returns>
        public bool ComponenteExists(int idPaquete, int idArticuloStock)
        {
            // True when the package already has a row for this article, so a caller can tell
            // whether saving would add a row or change one.
            System.Data.DataTable Result = new System.Data.DataTable();
            try
            {
                // This read takes the transaction when one is set, so rows written in an open
                // transaction are seen here.
                FunctionSQL f = new FunctionSQL("Inventory", "fxPaquetesArticulosSEL", this.Connection, this.Transaction);
                f.Parameters.Add("@IdPaquete", System.Data.DbType.Int32).Value = idPaquete;
                f.Parameters.Add("@IdArticuloStock", System.Data.DbType.Int32).Value = idArticuloStock;

                f.Fill(Result);

                if (Result.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception err)
            {
                throw new BusinessException("Erro al obtener la informacion del componente" + err);
            }
        }
        /// <summary>
        /// Función para guardar los <c> Componentes </c> de un <c> Paquete </c> 
        /// </summary>
        /// <param name="idPaquete"> ID <c> Paquete </c> </param>
        /// <param name="idArticuloStock">ID <c> Articulo </c> </param>
        /// <param name="cantidad">Cantidad de <c> Componentes </c> </param>
        /// <param name="idUnidadMedida">ID <c> UnidadMedida </c> </param>
        public void SaveComponente(int idPaquete, int idArticuloStock, decimal cantidad, int idUnidadMedida)
        {
            // Saves a component's quantity and unit inside the caller's transaction; the procedure
            // name suggests an update.
            try
            {
                StoredProcedure SP = new StoredProcedure("Inventory", "PaquetesArticulosUPD", Connection, Transaction);

                SP.Parameters.Add("@IdPaquete", System.Data.DbType.Int32).Value = idPaquete;
                SP.Parameters.Add("@IdArticuloStock", System.Data.DbType.Int32).Value = idArticuloStock;
                SP.Parameters.Add("@Cantidad", System.Data.DbType.Decimal).Value = cantidad;
                SP.Parameters.Add("@IdUnidadMedida", System.Data.DbType.Int32).Value = idUnidadMedida;


                SP.Execute();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al Insertar el componente" + err);
            }
        }
        /// <summary>
        /// Función que obtiene la información de los <c> Componentes </c> en un <c> Paquete </c>
        /// </summary>
        /// <param name="idPaquete"> ID <c> Paquete </c>  que contiene los <c> Componentes </c> </param>
        /// <returns> - DataTable:  Infoemacion de los <c> Componentes </c> del <c> Paquete </c>
        ///           - Exception: En caso de error en la conexión con la BD </returns>
        public DataTable LoadComponentes(int idPaquete)
        {
            // Lists package components with stock for the session user's branch, so the result
            // depends on who is logged in.
            System.Data.DataTable Result = new System.Data.DataTable();
            try
            {
                FunctionSQL f = new FunctionSQL("Inventory", "fxPaquetesArticulosLST", this.Connection);
                f.Parameters.Add("@IdPaquete", System.Data.DbType.Int32).Value = idPaquete;
                // Needs a session with a user; the parameterless constructor uses an empty session
                // id.
                f.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = this.Session.User.IdBranch;

                f.Fill(Result);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los articulos del paquete" + err);
            }
            return Result;
        }
        /// <summary>
        /// Función para eliminar los <c> Componentes </c> de un <c> Paquete </c> 
        /// </summary>
        /// <param name="idPaquete">ID <c> Paquete </c> </param>
        /// <param name="idArticuloStock">ID <c> Articulo </c> </param>
        public void DeleteComponente(int idPaquete, int idArticuloStock)
        {
            // Removes one article from a package inside the caller's transaction.
            try
            {
                StoredProcedure SP = new StoredProcedure("Inventory", "PaquetesArticulosDEL", Connection, Transaction);

                SP.Parameters.Add("@IdPaquete", System.Data.DbType.Int32).Value = idPaquete;
                SP.Parameters.Add("@IdArticuloStock", System.Data.DbType.Int32).Value = idArticuloStock;
                SP.Execute();
            }
            catch (Exception err)
            {
                // Unlike the other handlers, this one passes the cause as a separate argument.
                throw new BusinessException("Error al eliminar el componente: ", err);
            }
        }
        /// <summary>
        /// Función que obtiene la lisat de los <c> Paquetes </c> 
        /// </summary>
        /// <returns> - DataTable:  Lista de los <c> Paquetes </c> 
        ///           - Exception: En caso de error en la conexión con la BD </returns>
        public DataTable LoadList()
        {
            // Lists all packages, taking part in the transaction when one is set.
            try
            {
                FunctionSQL f = new FunctionSQL("Inventory", "fxPaquetesLST", Connection, Transaction);
                DataTable Result = f.GetTable();
                return Result;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de paquetes" + err);
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor por defecto de <c> PaquetesService </c> 
        /// </summary>
        /// <param name="sessionId"> Sesion del usuario </param>
        /// <param name="connection"> Atributo para establecer la conexion con la BD </param>
        /// <param name="transaction"> Atributo para establecer la transaccion con la BD </param>
        public PaqueteService(System.Guid sessionId, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "Paquetes", sessionId)
        {
            // Connection and transaction are supplied by the caller, who also closes and commits
            // them.
            Connection = connection;
            Transaction = transaction;
        }
        /// <summary>
        /// Constructor por defecto de <c> PaquetesService </c> 
        /// </summary>
        /// <param name="sessionId"> Sesion del usuario </param>
        /// <param name="connection"> Atributo para establecer la conexion con la BD </param>
        public PaqueteService(Guid sessionId, IDbConnection connection)
            : this(sessionId, connection, null) { }
        /// <summary>
        /// Constructor por defecto de <c> PaquetesService </c> 
        /// </summary>
        /// <param name="sessionId"> Sesion del usuario </param>
        public PaqueteService(Guid sessionId)
            : this(sessionId, null) { }
        /// <summary>
        /// Constructor por defecto de <c> PaquetesService </c> 
        /// </summary>
        public PaqueteService() : this(Guid.Empty) { }
        #endregion
        #region Protected Functions
        /// <summary>
        /// Función override para crear un nuevo <c> PaquetesInfo </c> 
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public override PaqueteInfo Create(string json)
        {
            // Base fields are read first; the package-only fields then come from the same JSON.
            PaqueteInfo Result = base.Create(json);

            JObject root = JObject.Parse(json);

            // Nombre, IdCuenta and IdArticuloStock must be present, or the indexer returns null
            // and the call throws; the two ids must parse as whole numbers.
            Result.Nombre = root["Nombre"].ToString();
            Result.IdCuenta = int.Parse(root["IdCuenta"].ToString());
            Result.IdArticuloStock = int.Parse(root["IdArticuloStock"].ToString());

            return Result;
        }
        /// <summary>
        /// Función override para crear un nuevo <c> PaquetesInfo </c> 
        /// </summary>
        /// <returns></returns>
        public override PaqueteInfo Create()
        {
            return new PaqueteInfo();
        }
        /// <summary>
        /// Función override para obtener el detalle de un <c> PaquetesInfo </c> 
        /// </summary>
        /// <param name="itemID">ID de <c> Paquete </c> </param>
        /// <param name="info">Informacion del <c> Paquete </c> </param>
        /// <param name="checkStatus"></param>
        public override void GetDetail(int itemID, PaqueteInfo info, bool checkStatus)
        {
            // Base loads the row into ItemInfo, which the package fields are read from.
            base.GetDetail(itemID, info, checkStatus);

            info.Nombre = ItemInfo["Nombre"].ToString();
            info.IdCuenta = int.Parse(ItemInfo["IdCuenta"].ToString());
            info.IdArticuloStock = int.Parse(ItemInfo["IdArticuloStock"].ToString());

        }
        /// <summary>
        /// Función override para actualizar la información de un <c> PaquetesInfo </c> 
        /// </summary>
        /// <param name="info"> Informacion del <c> Paquete </c> </param>
        /// <returns> - Information <c> PaqueteInfo </c> : Información actualizada del <c> Paquete </c> 
        ///           - Exception: En caso de error en la conexión con la BD </returns>
        public override PaqueteInfo Update(PaqueteInfo info)
        {
            // Package parameters are added before base.Update runs the shared update procedure.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = info.IdCuenta;
            SPUpdate.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = info.IdArticuloStock;
            return base.Update(info);
        }
        /// <summary>
        /// Función override para validar que la información del <c> PaquetesInfo </c> 
        /// </summary>
        /// <param name="info"> Información del <c> Paquete </c> </param>
        /// <returns> - true: Campos requeridos llenados correctamente
        ///           - false: Campos requeridos no llenados correctamente </returns>
        protected override bool ValidateInfo(PaqueteInfo info)
        {
            // Only an empty string is rejected; null or whitespace names pass this check.
            if (info.Nombre == string.Empty)
            {
                throw new Exception("El nombre del paquete es un campo requerido.");
            }

            return base.ValidateInfo(info);
        }
        #endregion
    }
}
