using System.Collections.Generic;

namespace Lorlerel.Custom
{
    /// <summary>
    /// Esta interface debe de ser implementada en cada servicio de almacen que se requiera consumir
    /// </summary>
    public interface IAlmacen
    {
        /// <summary>
        /// Establece el host del servicio
        /// </summary>        
        void LoadHost(string host);

        /// <summary>
        /// Inicia sesion
        /// </summary>
        /// <param name="userName">Usuario</param>
        ///<param name="passwd">Contraseña</param>
        void Login(string userName, string passwd);

        /// <summary>
        /// Obtiene las empresas del almacén
        /// </summary>
        /// <returns>Regresa la colección de las empresas</returns>
        List<CompaniaInfo> GetCompanias();

        /// <summary>
        /// Establece la empresa que el servicio va a utilizar
        /// </summary>
        /// <param name="companiaGuid">Identificador único de la empresa</param>
        void SetCompania(string companiaGuid);

        /// <summary>
        /// Carga facturas emitidas
        /// </summary>
        /// <param name="fileName">Nombre del archivo xml del comprobante</param>
        /// <param name="fileContent">Contenido del archivo de tipo byte[]</param>
        /// <returns>Regresa un identificador de la transacción</returns>
        string CargarEmitido(string fileName, byte[] fileContent);

        /// <summary>
        /// Realiza la carga del xml y el pdf al almacen
        /// </summary>
        /// <param name="fileName">Nombre del archivo xml del comprobante</param>
        /// <param name="fileContent">Contenido del archivo de tipo byte[]</param>        
        string CargarRecibido(string fileName, byte[] fileContent);

        /// <summary>
        /// Realiza la carga del xml y el pdf al almacen
        /// </summary>
        /// <param name="fileName">Nombre del archivo</param>
        /// <param name="fileContent">Contenido del archivo</param>
        /// <param name="responsable">Persona que emitió la factura</param>
        /// <param name="proceso">Proceso con el cual se subió la documentación</param>
        /// <param name="referencia">Referencia al sistema de origen</param>
        /// <param name="observaciones">Observaciones</param>
        /// <returns></returns>
        string CargarRecibido(string fileName, byte[] fileContent, string responsable, string proceso, string referencia, string observaciones);

        /// <summary>
        /// Progreso de la carga
        /// </summary>
        /// <param name="guidQueue">Identificador de la transacción a consultar</param>
        /// <returns>Regresa el progreso de la carga</returns>
        decimal ProgesoCarga(string guidQueue);

        /// <summary>
        /// Resultado de la carga del comprobante
        /// </summary>
        /// <param name="guidQueue">Identificador de la transacción a consultar</param>
        /// <returns>Regresa el resultado de la carga y las validaciones</returns>
        ResultadoInfo ResultadoCarga(string guidQueue);
    }
}
