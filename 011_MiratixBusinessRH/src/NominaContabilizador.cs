/*
 * Evaluates payroll formulas. CalcularNomina runs every expression of every concept of the payroll
 * type for every employee and appends one NominaDetail per run. It uses a child calculator per
 * employee that shares this one's Objects and points at the NominaInfo. The parameter helpers read
 * a named value from an employee or company and turn it into a decimal. GetDbType maps numeric
 * type codes to DbType values for SQL parameters.
 */
using System;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.General;
using System.Data;

namespace Miratix.Business.RH
{
    public class NominaContabilizador : Contabilizador
    {
        public NominaContabilizador(Guid sessionID) : base(sessionID) { }
        public NominaContabilizador(Guid sessionID, IDbConnection Connection) : base(sessionID, Connection) { }
        public NominaContabilizador(Guid sessionID, IDbConnection Connection, IDbTransaction transaction) : base(sessionID, Connection, transaction) { }

        /// <summary>
        /// The detail count is concepts × employees × expressions; for example, 2 concepts, 3
        /// employees and 4 expressions each give 24 rows. Each concept's expressions are taken from
        /// the cache once and run in Orden order for every employee.
        /// </summary>
        public void CalcularNomina(NominaInfo nomina)
        {
            // Recorrer cada Concepto
            nomina.TipoNomina.Conceptos.ForEach(tipoNominaConcepto =>
            {

                var conceptoService = new ConceptoAdamService(this.Session.SessionID, this.Connection, this.Transaction);
                var concepto = conceptoService.GetDetailFromCache(tipoNominaConcepto.IdConcepto);
                var expresiones = concepto.Expresiones.OrderBy(expresion => expresion.Orden).ToList();

                // Recorrer cada empleado
                nomina.Empleados.ForEach(empleado =>
                {
                    // Expressions reach the current employee through nomina, so it is set before
                    // each run; after the loops it holds the last employee.
                    nomina.Empleado = empleado;
                    var Contabilizador = new NominaContabilizador(this.Session.SessionID, this.Connection, this.Transaction) { Objects = this.Objects };
                    Contabilizador.Element = nomina;
                    Contabilizador.BaseElement = nomina;

                    expresiones.ForEach(expresion =>
                    {
                        var detail = new NominaDetail();

                        if (expresion.TipoExpresion == "C")
                        {
                            // Wait blocks on the async evaluation, and a failure surfaces wrapped
                            // in an AggregateException.
                            var task = Contabilizador.ContabilizarAsync<decimal>(expresion.Expresion);
                            task.Wait();
                            var importe = task.Result;
                            detail.Importe = importe;
                        }
                        else if (expresion.TipoExpresion == "S")
                        {
                            var SP = new SentenceSQL(expresion.Expresion, this.Connection, this.Transaction);

                            // Each parameter value is itself an evaluated expression, added with
                            // the DbType from GetDbType.
                            expresion.ExpresionesParametros.ForEach(parametro =>
                            {
                                var task = Contabilizador.ContabilizarAsync<object>(parametro.ParameterExpresion);
                                task.Wait();
                                SP.Parameters.Add(parametro.ParameterName, GetDbType(parametro.TypeValue)).Value = task.Result;
                            });

                            // The unboxing cast needs the scalar to be a boxed decimal; any other
                            // value throws.
                            var importe = (decimal)SP.GetScalar();
                            detail.Importe = importe;
                        }

                        // Any other TipoExpresion leaves Importe unset, yet the detail is still
                        // tagged and added as a new row.
                        detail.IdEmpleado = empleado.IdEmpleado;
                        detail.IdConcepto = concepto.Identity;
                        detail.Grupo = expresion.Grupo;
                        detail.Referencia = expresion.Codigo;
                        detail.SetAdded();
                        nomina.Details.Add(detail);
                    });
                                      
                });
            });
        }

        /// <summary>
        /// Handles only EmpleadoInfo and CompaniaInfo; any other element leaves the value null and
        /// raises Valor no encontrado. Text that does not parse, such as abc, yields 0 instead of
        /// an error. BusinessExceptions pass through, and anything else is wrapped in one.
        /// </summary>
        public decimal GetDecimalParametro(object element, string codigo)
        {
            try
            {
                decimal Parametro = 0;
                object valorParametro = null;

            if (element is EmpleadoInfo)
            {
                var empleado = element as EmpleadoInfo;
                valorParametro = GetEmpleadoParametro(empleado, codigo);
            }
            else if (element is CompaniaInfo)
            {
                var compania = element as CompaniaInfo;
                valorParametro = GetCompaniaParametro(compania, codigo);
            }

            if (valorParametro == null)
            {
                throw new BusinessException("Valor no encontrado " + codigo);
            }

            decimal.TryParse(valorParametro.ToString(),out Parametro);

            return Parametro;
            }
            catch(BusinessException be)
            {
                throw be;
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al consultar el valor del parámetro", ex);
            }
        }

        /// <summary>
        /// Matches Codigo exactly and takes the first match, so a duplicate code resolves to the
        /// earlier entry; a missing code throws.
        /// </summary>
        public object GetEmpleadoParametro(EmpleadoInfo empleado, string codigo)
        {
            var parametro = empleado.Parametros.FirstOrDefault(p => p.Codigo == codigo);

            if (parametro == null)
            {
                throw new BusinessException("No se encontró el parámetro " + codigo + " del empelado " + empleado?.Code);
            }

            return parametro.Valor;
        }

        /// <summary>
        /// Does the same lookup over the company's parameters.
        /// </summary>
        public object GetCompaniaParametro(CompaniaInfo compania, string codigo)
        {
            var parametro = compania.Parametros.FirstOrDefault(p => p.Codigo == codigo);

            if (parametro == null)
            {
                throw new BusinessException("No se encontró el parámetro " + codigo + " de la compañía " + compania?.Code);
            }

            return parametro.Valor;
        }

        /// <summary>
        /// Codes that are not listed, such as 8, fall back to String, the same as 16.
        /// </summary>
        public static DbType GetDbType(int type)
        {
            switch(type)
            {
                case 5: return DbType.Date;
                case 6: return DbType.DateTime;
                case 7: return DbType.Decimal;
                case 10: return DbType.Int16;
                case 11: return DbType.Int32;
                case 12: return DbType.Int64;
                case 16: return DbType.String;
                default: return DbType.String;
            }
        }
    }
}
