/*
 * Loads an employee's attendance rows for a code and date range by calling the RH database
 * function fxConsultaAsistenciaEmpleados, and returns the raw table. The constructors chain down
 * to one that binds the catalog to RH and Empleados with a session ID. That constructor also
 * stores the connection and transaction that LoadList later uses.
 */
using System;
using System.Data;
using Miratix.Business.RH.Catalogos.Models;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH.Catalogos.Services
{
    public class ConsultaAsistenciaEmpleado : CatalogService<ConsultaAsistenciaEmpleadoInfo>
    {
        public DataTable LoadList(string Codigo, DateTime FechaInicial, DateTime FechaFinal)
        {
            try
            {
                FunctionSQL fxListaEmpresa;

                fxListaEmpresa = new FunctionSQL("RH", "fxConsultaAsistenciaEmpleados", this.Connection, this.Transaction);
                fxListaEmpresa.Parameters.Add("@FechaInicial", DbType.DateTime).Value = FechaInicial;
                fxListaEmpresa.Parameters.Add("@FechaFinal", DbType.DateTime).Value = FechaFinal;
                fxListaEmpresa.Parameters.Add("@Codigo", DbType.String).Value = Codigo;

                DataTable Datos = fxListaEmpresa.GetTable();

                return Datos;
            }
            catch (Exception ex)
            {
                // Any failure, whether building parameters or running the function, is rethrown as
                // a BusinessException with a fixed message and the original as its inner
                // exception.
                throw new BusinessException("Error al cargar las asistencias.", ex);
            }
        }
    
        public ConsultaAsistenciaEmpleado(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
                : base("RH", "Empleados", sessionID)
            {
                this.Connection = connection;
                this.Transaction = transaction;
            }

            /// <summary>
            /// Passes null as the transaction.
            /// </summary>
            public ConsultaAsistenciaEmpleado(Guid sessionID, IDbConnection connection)
                : this(sessionID, connection, null)
            { }

            public ConsultaAsistenciaEmpleado(Guid sessionID)
                : this(sessionID, null)
            { }

            /// <summary>
            /// Uses Guid.Empty as the session ID, with no connection or transaction.
            /// </summary>
            internal ConsultaAsistenciaEmpleado() : this(Guid.Empty)
            { }

            /// <summary>
            /// Does nothing, so the passed record is left unchanged.
            /// </summary>
            public override void GetDetail(int codigo, ConsultaAsistenciaEmpleadoInfo consulta, bool checkStatus)
            {
            }

            protected override bool ValidateInfo(ConsultaAsistenciaEmpleadoInfo x)
            {
                return base.ValidateInfo(x);
            }

            /// <summary>
            /// Returns a record whose code and incidence start as empty strings.
            /// </summary>
            public override ConsultaAsistenciaEmpleadoInfo Create()
            {
                return new ConsultaAsistenciaEmpleadoInfo();
            }
    }
}
