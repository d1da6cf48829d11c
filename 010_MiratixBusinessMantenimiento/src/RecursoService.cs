/*
 * Searches, reads and saves resources kept in the Recursos table, each tied to one employee.
 * BuscarRecursos runs the fxRecursosSearch function by branch, keyword and service type.
 * EmpleadoEsRecurso asks the fxEmpleadoIsRecurso function for a single value and turns it into a
 * bool. ValidateInfo uses that check to refuse an employee already assigned to another resource
 * before the base validation, and GetDetail and Update add the resource's own columns to the base
 * read and save.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    public class RecursoService : CatalogService<RecursoInfo>
    {
        /// <summary>
        /// Any failure in the query or the mapping reaches the caller as a BusinessException
        /// wrapping the original; the list starts null but is replaced or the method throws.
        /// </summary>
        public List<RecursoItem> BuscarRecursos(int idBranch, string keyword, int idServicioTipo)
        {
            List<RecursoItem> lRecursosItem = null;

            try
            {
                var fRecursosSearch = new FunctionSQL("Maintenance", "fxRecursosSearch", Connection, Transaction);
                
                fRecursosSearch.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fRecursosSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                fRecursosSearch.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = idServicioTipo;

                var ds = new DataTable();

                fRecursosSearch.Fill(ds);

                lRecursosItem = ds.ToList<RecursoItem>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar al recurso.", ex);
            }

            return lRecursosItem;
        }

        /// <summary>
        /// Runs fxEmpleadoIsRecurso with the employee and resource ids and returns its single value
        /// as a bool; a failing query is rethrown as a BusinessException.
        /// </summary>
        public bool EmpleadoEsRecurso(int idEmpleado, int idRecurso)
        {
            bool isRecurso = false;

            try
            {
                var fRecursoEmpleado = new FunctionSQL("Maintenance", "fxEmpleadoIsRecurso", Connection, Transaction);

                fRecursoEmpleado.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                fRecursoEmpleado.Parameters.Add("@IdRecurso", DbType.Int32).Value = idRecurso;

                // The scalar goes through Convert.ToBoolean, so a numeric result maps 0 to false
                // and any other number to true.
                isRecurso = Convert.ToBoolean(fRecursoEmpleado.GetScalar());

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar consultar empleado.", ex);
            }

            return isRecurso;
        }

        #region Constructores
        /// <summary>
        /// The shorter constructors chain here, e.g. RecursoService(id) becomes (id, null, null);
        /// the base is given schema Maintenance and table Recursos.
        /// </summary>
        public RecursoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Recursos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public RecursoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public RecursoService(Guid sessionID) : this(sessionID, null){}

        internal RecursoService() : this(Guid.Empty){}

        #endregion Constructores

        #region Métodos y Funciones

        public override void GetDetail(int idRecurso, RecursoInfo recurso, bool checkStatus)
        {
            base.GetDetail(idRecurso, recurso, checkStatus);

            // Nombre uses a direct string cast rather than ToString, so a DBNull name throws
            // InvalidCastException, as do the int and decimal casts below.
            recurso.Nombre = (string)ItemInfo["Nombre"];
            recurso.IdEmpleado = (int)ItemInfo["IdEmpleado"];
            recurso.IdLocalizacion = (int)ItemInfo["IdLocalizacion"];
            recurso.IdTipoServicio = (int)ItemInfo["IdTipoServicio"];
            recurso.CostoHora = (decimal)ItemInfo["CostoHora"];
        }

        public override RecursoInfo Update(RecursoInfo recurso)
        {
            // The employee, location, service type and hourly cost are added to SPUpdate before
            // base.Update is called.
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = recurso.IdEmpleado;
            SPUpdate.Parameters.Add("@IdLocalizacion", DbType.Int32).Value = recurso.IdLocalizacion;
            SPUpdate.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = recurso.IdTipoServicio;
            SPUpdate.Parameters.Add("@CostoHora", DbType.Decimal).Value = recurso.CostoHora;

            return base.Update(recurso);
        }

        protected override bool ValidateInfo(RecursoInfo recurso)
        {
            // Passes the resource's own Identity with the employee id; a true result throws before
            // base.ValidateInfo runs, and a failing query surfaces as the BusinessException from
            // EmpleadoEsRecurso.
            if (EmpleadoEsRecurso(recurso.IdEmpleado, recurso.Identity))
            {
                throw new BusinessException("El empleado seleccionado ya está asignado a otro recurso.");
            }

            return base.ValidateInfo(recurso);
        }

        public override RecursoInfo Create()
        {
            return new RecursoInfo();
        }

        #endregion Métodos y Funciones
    }
}
