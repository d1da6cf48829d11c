/*
 * Loads and saves print formats, and queues rendered content into a spooler table. Each public
 * method follows the same order: validate the session, open a connection, call one database
 * function or procedure, then close the connection in finally. Most methods pass failures to
 * HandlException and return their initial value. LoadFormatInfo instead wraps errors in
 * BusinessException and throws. SaveSpooler is the only method that opens an explicit transaction.
 */
namespace Miratix.Kernel.General
{
    using System;
    using System.Data;

    using Miratix.Data;

    using Miratix.Kernel.Business;

    public class FormatManager : Facade
    {
        #region Formatos

        /// <summary>
        /// Lists formats filtered by company, branch and format type, in a table named Formatos.
        /// </summary>
        public DataTable LoadList(Guid sessionID,Int32 idEmpresa, Int32 idSucursal, Int32 IdFormatoTipo)
        {
            this.ValidateSession(sessionID);

            // Starts as an empty table, so a failure swallowed by HandlException returns an empty
            // table rather than null.
            DataTable formatos = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();

                // The current Transaction field is passed along, and may be null when no
                // transaction was started.
                FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosLST", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fx.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = IdFormatoTipo;

                formatos = fx.GetTable("Formatos");
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return formatos;
        }

        /// <summary>
        /// Note the parameter order: branch first, then company. Callers must match this order,
        /// because both are Int32 and a swap compiles silently.
        /// </summary>
        public DataTable LoadListComplete(Guid sessionID, Int32 idSucursal, Int32 idEmpresa)
        {
            this.ValidateSession(sessionID);

            DataTable formatos = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();

                // Uses the combo-box variant of the format list and does not filter by format
                // type.
                FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosCBO", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                formatos = fx.GetTable("Formatos");
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return formatos;
        }

        /// <summary>
        /// Unlike the other loaders, this always throws BusinessException on any failure instead of
        /// calling HandlException.
        /// </summary>
        public FormatInfo LoadFormatInfo(Guid sessionID, Int32 idFormato)
        {
            this.ValidateSession(sessionID);

            FormatInfo formatInfo = new FormatInfo();

            try
            {
                this.Connection = DataServices.OpenConnection();

                // This call passes no transaction argument, unlike the other function calls in
                // this class.
                FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosSEL", this.Connection);

                fx.Parameters.Add("@IdFormato", DbType.Int32).Value = idFormato;

                DataTable formato = fx.GetTable("Formato");

                // Only the first row is read. Extra rows are ignored.
                if (formato.Rows.Count > 0)
                {
                    DataRow formatoRow = formato.Rows[0];

                    formatInfo._IdFormato = (Int32)formatoRow["IdFormato"];
                    formatInfo._IdFormatoTipo = (Int32)formatoRow["IdFormatoTipo"];
                    formatInfo._Nombre = formatoRow["Nombre"].ToString();
                }
                else
                {
                    // This is thrown inside the try, so the catch below wraps it. The not-found
                    // message then ends up as the inner exception of the load-error
                    // BusinessException.
                    throw new BusinessException("No se encontró el formato especificado " + idFormato.ToString());
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception. The connection is still
                // closed by the finally block.
                throw new BusinessException("Error al cargar la información del formato " + idFormato.ToString(),ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return formatInfo;
        }

        /// <summary>
        /// Looks up a format by its name and returns it as a single scalar string. It returns
        /// String.Empty if the lookup fails and HandlException does not rethrow.
        /// </summary>
        public String LoadFormat(Guid sessionID, String FormatoName)
        {
            this.ValidateSession(sessionID);

            String format = String.Empty;

            try
            {
                this.Connection = DataServices.OpenConnection();

                FunctionSQL fx = new FunctionSQL("dbo", "fxFormatoSELbyName", this.Connection, this.Transaction);

                fx.Parameters.Add("@FormatoName", DbType.String).Value = FormatoName;

                // The scalar is cast straight to String. A non-string result throws, and the throw
                // is routed to HandlException.
                format = (String)fx.GetScalar();                    
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return format;
        }

        /// <summary>
        /// Writes id, type, name and content through FormatosUPD, with no explicit transaction.
        /// </summary>
        public void SaveFormat(Guid sessionID, FormatInfo formatInf)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                
                StoredProcedure sp = new StoredProcedure("dbo", "FormatosUPD", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdFormato", DbType.Int32).Value = formatInf.IdFormato;
                sp.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = formatInf.IdFormatoTipo;
                sp.Parameters.Add("@Nombre", DbType.String).Value = formatInf.Nombre;
                // The format body is sent as an Xml-typed parameter, so the database receives it
                // as XML rather than plain text.
                sp.Parameters.Add("@Formato", DbType.Xml).Value = formatInf.Formato;

                sp.Execute();             
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        #endregion



        #region Spooler

        /// <summary>
        /// Inserts one spooler entry inside its own transaction, so the insert is either committed
        /// or rolled back as a unit.
        /// </summary>
        public void SaveSpooler(Guid sessionID, Int32 IdFormatoTipo, String IdDocumento, String Referencia, String Contenido)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    // The transaction is stored in the shared Transaction field so the stored
                    // procedure below can enlist in it.
                    this.Transaction = this.Connection.BeginTransaction();

                    StoredProcedure sp = new StoredProcedure("dbo", "SpoolerINS", this.Connection, this.Transaction);

                    sp.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = IdFormatoTipo;
                    sp.Parameters.Add("@IdDocumento", DbType.String).Value = IdDocumento;
                    sp.Parameters.Add("@Referencia", DbType.String).Value = Referencia;
                    sp.Parameters.Add("@Contenido", DbType.String).Value = Contenido;

                    sp.Execute();
                    // Commit happens only after Execute returns without throwing.
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the insert before the error leaves the inner block, while the
                    // connection is still open.
                    this.Transaction.Rollback();
                    // Rethrows so the outer catch passes the error to HandlException after the
                    // rollback.
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Closes the connection after the commit or rollback has finished.
                DataServices.CloseConnection(this.Connection);
            }
        }               

        #endregion
    }
}
