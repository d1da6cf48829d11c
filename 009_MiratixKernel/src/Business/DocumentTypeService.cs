using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Tracing;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Security;

namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Objeto de negocio (BO) tipo documento.
    /// </summary>
    public class DocumentTypeService : CatalogService<DocumentTypeInfo>
    {
        /// <summary>
        /// Obtiene la información del tipo de documento mediante su tag.
        /// </summary>
        /// <param name="tag">Clave o tag del tipo de documento.</param>
        /// <returns>Información del tipo de documento solicitado.</returns>
        public DocumentTypeInfo GetDetailFromCache(string tag)
        {
            // CodeToID is called with zero as its second argument; any failure is wrapped in a
            // BusinessException with the cause attached.
            try
            {
                int id = CodeToID(tag, 0);
                return this.GetDetailFromCache(id);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la información del tipo de documento en base a su tag.", ex);
            }
        }

        /// <summary>
        /// Obtiene una lista de los tipos de documentos en una tabla.
        /// </summary>
        /// <returns>Tabla con la información de los tipos de documentos.</returns>
        public DataTable LoadList()
        {
            DataTable dtList = new DataTable();

            try
            {
                FunctionSQL fxTiposDocumento = new FunctionSQL("Documents", "fxDocumentosTipoCBO",
                    Connection, Transaction);
                dtList = fxTiposDocumento.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex.ToString());
            }

            return dtList;
        }

        /// <summary>
        /// Obtiene el identificador del origen a partir de un código de tipo de documento y el tag del origen
        /// </summary>
        /// <param name="codigoTipo">El Code del tipo de documento.</param>
        /// <param name="tagOrigen">El tag del origen deseado.</param>
        /// <returns>Identificador del origen deseado</returns>
        public int OrigenId(string codigoTipo, string tagOrigen)
        {
            int idOrigen = 0;

            try
            {
                FunctionSQL fxOrigen = new FunctionSQL("Documents", "fxOrigen", Connection, Transaction);
                fxOrigen.Parameters.Add("@CodigoTipo", DbType.String).Value = codigoTipo;
                fxOrigen.Parameters.Add("@TAG_Origen", DbType.String).Value = tagOrigen;
                // The cast fails when the function returns no value or NULL, and the caller then
                // receives a BusinessException.
                idOrigen = (int)fxOrigen.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el id del Origen" + ex.ToString());
            }

            return idOrigen;
        }

        /// <summary>
        /// Obtiene el flujo de trabajo para un tipo de documento.
        /// </summary>
        /// <param name="docType">Información del tipo de documento.</param>
        /// <returns>La definición del flujo de trabajo del tipo de documento.</returns>
        private List<WorkflowStep> LoadWorkflow(DocumentTypeInfo docType)
        {
            List<WorkflowStep> workflow = new List<WorkflowStep>();
            FunctionSQL fxWorkflow;
            DataTable dtSteps;

            FunctionSQL fxOptions;
            DataTable dtOptions;

            FunctionSQL fxActividades;
            DataTable dtActividades;

            int counterClientID;
            WorkflowStep wkStep;

            try
            {
                fxWorkflow = new FunctionSQL("Documents", "fxDocumentWorkflow", Connection, Transaction);
                fxWorkflow.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
                dtSteps = fxWorkflow.GetTable("WorkflowSteps");

                fxOptions = new FunctionSQL("Documents", "fxWorkflowOptions", Connection, Transaction);
                fxOptions.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
                dtOptions = fxOptions.GetTable("Options");

                fxActividades = new FunctionSQL("Documents", "fxWorkflowActividades", Connection, Transaction);
                fxActividades.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
                dtActividades = fxActividades.GetTable();

                counterClientID = 0;
                foreach (DataRow drStep in dtSteps.Rows)
                {
                    // The counter increases once per step and once more per options shape, so it
                    // is not the same as the row index.
                    counterClientID++;
                    // Only the top-level step is built as root; its next steps are built one level
                    // deep without their own successors.
                    wkStep = CreateStep(drStep, dtSteps, dtOptions, dtActividades, true);

                    //Cargar los accesos a usuarios
                    try
                    {
                        FunctionSQL fxUsuarios = new FunctionSQL("Documents", "fxWorkflowUsuarios",
                            Connection, Transaction);

                        fxUsuarios.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
                        fxUsuarios.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = wkStep.IdWorkflowStep;
                        DataTable dtUsers = fxUsuarios.GetTable();
                        wkStep.Users = DataTableUtils.ToList<AccessUser>(dtUsers);
                        wkStep.Users.ForEach(item =>
                            {
                                UsuarioService servicioUsuario = new UsuarioService(SessionID, Connection, Transaction);
                                item.User = servicioUsuario.GetDetailFromCache(item.IdUser);

                                //Obtener la Sucursal
                                SucursalService servicioSucursal = new SucursalService(SessionID, Connection, Transaction);
                                SucursalInfo sucursal = servicioSucursal.GetDetailFromCache(item.IdBranch);
                                item.Branch = sucursal.Nombre;
                            });
                    }
                    catch (Exception ex)
                    {
                        Miratix.Kernel.Tracing.EventLog.WriteEntry("Unimplemented Access user control\r\n" + ex.ToString(), EventLogType.Error);
                    }

                    //Cargar los accesos a grupos
                    try
                    {
                        FunctionSQL fxGrupos = new FunctionSQL("Documents", "fxWorkflowGrupos",
                            Connection, Transaction);

                        fxGrupos.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
                        fxGrupos.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = wkStep.IdWorkflowStep;
                        DataTable dtGroups = fxGrupos.GetTable();

                        wkStep.Groups = DataTableUtils.ToList<AccessGroup>(dtGroups);
                        wkStep.Groups.ForEach(item =>
                        {
                            GrupoService servicioGrupo = new GrupoService(SessionID, Connection, Transaction);
                            item.Group = servicioGrupo.GetDetailFromCache(item.IdGroup);
                        });
                    }
                    catch (Exception ex)
                    {
                        Miratix.Kernel.Tracing.EventLog.WriteEntry("Unimplemented Access group control\r\n" + ex.ToString(), EventLogType.Error);
                    }

                    // The step's own client id reuses its IdWorkflowStep, while the shapes get a
                    // running counter that is separate from those ids.
                    wkStep._clientID = wkStep.IdWorkflowStep;
                    // StepShape is dereferenced without a check, so a step whose StepShape column
                    // is zero or less leaves it unset and this line throws, failing the whole
                    // load.
                    wkStep.StepShape._clientID = counterClientID;

                    if (wkStep.OptionsShape != null)
                    {
                        // The options shape takes the next counter value so the two shapes of one
                        // step never share a client id. For example, with steps A (with options
                        // shape) and B (without), A's shapes get 1 and 2 and B's step shape gets
                        // 3.
                        counterClientID++;
                        wkStep.OptionsShape._clientID = counterClientID;
                    }

                    workflow.Add(wkStep);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el flujo de trabajo del tipo de documento.", ex);
            }

            return workflow;
        }

        /// <summary>
        /// Guarda la definición del flujo de trabajo.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="workflow">Definición del flujo de trabajo.</param>
        public void SaveWorkflow(int idTipoDocumento, List<WorkflowStep> workflow)
        {
            // Las opciones y las actividades de todo el tipo de documento se eliminan primero y se
            // reescriben para cada paso que no se elimina; sólo los pasos ADDED o MODIFIED se
            // guardan de nuevo.
            try
            {
                //Eliminar las opciones asociadas al tipo de documento
                DeleteOptions(idTipoDocumento);
                DeleteActivities(idTipoDocumento);

                //Eliminar los pasos
                workflow.FindAll(w => w.State == "DELETED" && w.ID > 0).ForEach(w =>
                {
                    StoredProcedure spWorkflowDEL = new StoredProcedure("Documents", "WorkflowDEL",
                        Connection, Transaction);

                    spWorkflowDEL.Parameters.Add("@IdDocumentWorkflow", DbType.Int32).Value = w.ID;
                    spWorkflowDEL.Execute();
                });

                // Steps are saved before their options, activities and access rights because those
                // rows reference the step's IdWorkflowStep.
                workflow.FindAll(step => step.State != "DELETED").ForEach(step =>
                {
                    //Validar el paso a guardar
                    if (step.NextStep != null && step.NextStep.IdWorkflowStep == step.IdWorkflowStep)
                        throw new BusinessException("El paso [" + step.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

                    //Guardar el paso
                    if (step.State == "ADDED" || step.State == "MODIFIED")
                        SaveStep(idTipoDocumento, step);

                    //Guardar las opciones
                    step.Options.ForEach(option =>
                    {
                        //Validar la opción a guardar
                        if (step.IdWorkflowStep == option.NextStep.IdWorkflowStep)
                            throw new BusinessException("La opción [" + option.Tag + "] hace referencia al paso que la contiene[" + step.Tag + "] y crea una referencia circular.");

                        //Guardar la opción
                        SaveOption(idTipoDocumento, step.IdWorkflowStep, option);
                    });


                    //Guardar las Actividades
                    step.Activities.ForEach(actividad =>
                    {
                        this.SaveWorkflowActivity(idTipoDocumento, step.IdWorkflowStep, actividad.ID);

                    });

                    //Eliminar los accesos a usuario
                    step.Users.FindAll(user => user.State == "DELETED" && user.ID > 0).ForEach(user =>
                    {
                        DeleteAccessUser(user.ID);
                    });

                    //Guardar los accesos a usuario
                    step.Users.FindAll(user => user.State == "ADDED" || user.State == "MODIFIED").ForEach(user =>
                    {
                        SaveAccessUser(idTipoDocumento, step.IdWorkflowStep, user);
                    });

                    //Eliminar los accesos a grupo
                    step.Groups.FindAll(group => group.State == "DELETED" && group.ID > 0).ForEach(group =>
                    {
                        DeleteAccessGroup(group.ID);
                    });

                    //Guardar los accesos a grupo
                    step.Groups.FindAll(group => group.State == "ADDED" || group.State == "MODIFIED").ForEach(group =>
                    {
                        SaveAccessGroup(idTipoDocumento, step.IdWorkflowStep, group);
                    });
                });

                //Actualizar el paso inicial del tipo de documento
                WorkflowStep wkStepInicial = workflow.Find(s => s.IsStart == true);

                // This runs after SaveStep, so a newly added start step already has the ID
                // assigned by the database.
                if (wkStepInicial != null)
                    SetStartStep(idTipoDocumento, wkStepInicial.ID);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la definición del flujo de trabajo del tipo de documento.", ex);
            }
        }

        /// <summary>
        /// Actualiza el paso de inicio del tipo de documento.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="idStartStep">Identificador del paso con el que inicia el flujo.</param>
        private void SetStartStep(int idTipoDocumento, int idStartStep)
        {
            try
            {
                StoredProcedure spTiposStartStep = new StoredProcedure("Documents", "TiposStartStep",
                    Connection, Transaction);
                spTiposStartStep.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spTiposStartStep.Parameters.Add("@IdStartStep", DbType.Int32).Value = idStartStep;
                spTiposStartStep.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Mensaje", ex);
            }
        }

        /// <summary>
        /// Busca un paso del flujo de trabajo a partir de un DataTable con resultados de consulta.
        /// </summary>
        /// <param name="idWorkflowStep">Identificador del paso del flujo de trabajo.</param>
        /// <param name="workflow">DataTable con los pasos del flujo de trabajo (fxDocumentWorkflow).</param>
        /// <returns>Regreso la fila del step de flujo de trabajo.</returns>
        private DataRow FindStep(int idWorkflowStep, DataTable workflow)
        {
            // The filter is built by concatenating an integer, so the expression is always a plain
            // numeric comparison.
            DataView dvStep = new DataView(workflow, "IdWorkflowStep=" + idWorkflowStep.ToString(),
                string.Empty, DataViewRowState.CurrentRows);

            // With duplicate IdWorkflowStep rows, only the first one found is returned.
            if (dvStep.Count > 0)
                return dvStep[0].Row;
            else
                return null;
        }

        /// <summary>
        /// Obtiene la información de una forma.
        /// </summary>
        /// <param name="idWorkflowShape">Identificador de la forma.</param>
        /// <returns>Objeto forma.</returns>
        public WorkflowShape LoadShape(int idWorkflowShape)
        {
            WorkflowShape shape = new WorkflowShape();

            try
            {
                FunctionSQL fxWorkflowShapeSEL = new FunctionSQL("Documents", "fxWorkflowShapeSEL",
                    Connection, Transaction);
                fxWorkflowShapeSEL.Parameters.Add("@IdWorkflowShape", DbType.Int32).Value = idWorkflowShape;
                DataTable dtShape = fxWorkflowShapeSEL.GetTable();

                if (dtShape.Rows.Count > 0)
                {
                    DataRow drShape = dtShape.Rows[0];

                    shape.ID = idWorkflowShape;
                    shape.Type = drShape["ShapeType"].ToString();
                    shape.Position.X = (int)drShape["PosX"];
                    shape.Position.Y = (int)drShape["PosY"];
                    shape.Size.Width = (int)drShape["Width"];
                    shape.Size.Height = (int)drShape["Height"];
                    shape.BackColor = drShape["BackColor"].ToString();
                    shape.FontColor = drShape["FontColor"].ToString();
                }
                else
                {
                    throw new BusinessException("No se encontró una forma con el ID: " + idWorkflowShape.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar información de la forma: " + idWorkflowShape.ToString(), ex);
            }

            return shape;
        }

        /// <summary>
        /// Crea una instancia de la clase del objeto del negocio.
        /// </summary>
        /// <param name="drStep">Registro con la información del paso.</param>
        /// <param name="workflow">Pasos del flujo de trabajo.</param>
        /// <param name="options">Opciones del fujo de trabajo.</param>
        /// <param name="actividades">Actividades del flujo de trabajo.</param>
        /// <param name="isRoot">Indica si el paso es la raíz.</param>
        /// <return>Regresa el paso del flujo de trabajo con la información del registro proporcionado.</return>
        private WorkflowStep CreateStep(DataRow drStep, DataTable workflow, DataTable options, DataTable actividades, bool isRoot)
        {
            WorkflowStep wkStep = new WorkflowStep();

            try
            {
                wkStep.ID = (int)drStep["ID"];
                wkStep.IdWorkflowStep = (int)drStep["IdWorkflowStep"];
                wkStep.Tag = drStep["Tag"].ToString();
                wkStep.ActionText = drStep["ActionText"].ToString();
                wkStep.StatusText = drStep["StatusText"].ToString();
                wkStep.Icon = drStep["Icon"].ToString();
                wkStep.Duracion = (decimal)drStep["Duracion"];
                wkStep.LinkVertices = drStep["LinkVertices"].ToString();
                // An empty vertex list is stored as an empty JSON-style array so the diagram
                // always receives a parsable value.
                if (wkStep.LinkVertices == string.Empty)
                    wkStep.LinkVertices = "[]";
                wkStep.HasOptions = (bool)drStep["HasOptions"];
                // AccessControl may be NULL in the database; in that case the default value of the
                // property is kept.
                if (drStep["AccessControl"] != System.DBNull.Value)
                   wkStep.AccessControl = (bool)drStep["AccessControl"];

                if (wkStep.HasOptions)
                {
                    // Options are matched by IdWorkflowStep, the step's workflow-level id, not by
                    // the row ID.
                    DataView dvOptions = new DataView(options, "IdWorkflowStep=" + wkStep.IdWorkflowStep.ToString(),
                        string.Empty, DataViewRowState.CurrentRows);

                    foreach (DataRowView drvOption in dvOptions)
                    {
                        WorkflowOption opt = new WorkflowOption();
                        opt.Tag = drvOption["Tag"].ToString();
                        opt.Text = drvOption["OptionText"].ToString();
                        opt.LinkVertices = drvOption["LinkVertices"].ToString();
                        if (opt.LinkVertices == string.Empty)
                            opt.LinkVertices = "[]";

                        // Options always carry a target step; unlike NextStep on the step itself,
                        // there is no check for zero here, so zero fails the FindStep lookup
                        // below.
                        int nextStep = (int)drvOption["NextStep"];

                        //Antes de cargar el paso de la opción se valida que el paso actual no haga referencia a sí mismo
                        if (wkStep.IdWorkflowStep == nextStep)
                            throw new BusinessException("Al menos una de las opciones del paso [" + wkStep.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

                        // A missing target row is an error even when isRoot is false, so every
                        // option must point to an existing step.
                        DataRow nextDrStep = FindStep(nextStep, workflow);
                        if (nextDrStep != null)
                        {
                            // Only a root step resolves its successor objects. Non-root steps
                            // leave NextStep null, which stops the recursion after one level, even
                            // when steps link in a cycle.
                            if (isRoot)
                                opt.NextStep = CreateStep(nextDrStep, workflow, options, actividades, false);
                        }
                        else
                        {
                            throw new BusinessException("La opción: [" + opt.Tag +
                                "] del paso: [" + wkStep.Tag + "] no está ligada a un paso válido.");
                        }

                        wkStep.Options.Add(opt);
                    }
                }
                else
                {
                    int nextStep = (int)drStep["NextStep"];

                    //Antes de cargar el paso se valida que el paso actual no haga referencia a sí mismo
                    if (wkStep.IdWorkflowStep == nextStep)
                        throw new BusinessException("El paso [" + wkStep.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

                    // A NextStep of zero or less means the step has no successor, and no lookup is
                    // done.
                    if (nextStep > 0)
                    {
                        DataRow nextDrStep = FindStep(nextStep, workflow);
                        if (nextDrStep != null)
                        {
                            if (isRoot)
                                wkStep.NextStep = CreateStep(nextDrStep, workflow, options, actividades, false);
                        }
                        else
                        {
                            throw new BusinessException("El paso: [" + wkStep.Tag +
                                "] del documento no está ligado a un paso válido.");
                        }
                    }
                }

                // Activities are filtered the same way, by the step's IdWorkflowStep.
                DataView dvActividades = new DataView(actividades, "IdWorkflowStep=" + wkStep.IdWorkflowStep.ToString(),
                       string.Empty, DataViewRowState.CurrentRows);

                foreach (DataRowView drvActividad in dvActividades)
                {
                    Activity actividad = new Activity();
                    actividad.ID = (int)drvActividad["IdActividad"];
                    actividad.Tag = drvActividad["Tag"].ToString();
                    actividad.Descripcion = drvActividad["Descripcion"].ToString();
                    actividad.Orden = (int)drvActividad["Orden"];
                    wkStep.Activities.Add(actividad);
                }


                //Obtener las formas del paso
                int idStepShape = (int)drStep["StepShape"];
                int idOptionsShape = (int)drStep["OptionsShape"];


                //Cargar la forma del paso
                if (idStepShape > 0)
                    wkStep.StepShape = LoadShape(idStepShape);

                if (idOptionsShape > 0)
                    wkStep.OptionsShape = LoadShape(idOptionsShape);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear una instancia del paso.", ex);
            }

            return wkStep;
        }

        /// <summary>
        /// Guarda la información de un paso del flujo de trabajo.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="step">Información del paso del flujo de trabajo.</param>
        private void SaveStep(int idTipoDocumento, WorkflowStep step)
        {
            try
            {
                // The step shape is always saved; the options shape is saved only when the step
                // has options, otherwise zero is stored.
                int idStepShape = SaveShape(step.StepShape);
                int idOptionsShape = 0;

                if (step.HasOptions)
                    idOptionsShape = SaveShape(step.OptionsShape);

                StoredProcedure spWorkflowUPD = new StoredProcedure("Documents", "WorkflowUPD",
                    Connection, Transaction);

                // InputOutput lets the procedure return the ID it assigns, and this is written
                // back into step.ID at the end.
                spWorkflowUPD.Parameters.Add("@IdDocumentWorkflow", DbType.Int32, ParameterDirection.InputOutput).Value = step.ID;
                spWorkflowUPD.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spWorkflowUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = step.IdWorkflowStep;
                spWorkflowUPD.Parameters.Add("@Tag", DbType.String).Value = step.Tag;
                spWorkflowUPD.Parameters.Add("@ActionText", DbType.String).Value = step.ActionText;
                spWorkflowUPD.Parameters.Add("@StatusText", DbType.String).Value = step.StatusText;
                spWorkflowUPD.Parameters.Add("@Icon", DbType.String).Value = step.Icon;
                spWorkflowUPD.Parameters.Add("@Duracion", DbType.Decimal).Value = step.Duracion;

                // Zero marks a step with no successor, which matches the NextStep > 0 check on
                // load.
                if (step.NextStep != null)
                    spWorkflowUPD.Parameters.Add("@NextStep", DbType.Int32).Value = step.NextStep.IdWorkflowStep;
                else
                    spWorkflowUPD.Parameters.Add("@NextStep", DbType.Int32).Value = 0;

                spWorkflowUPD.Parameters.Add("@HasOptions", DbType.Boolean).Value = step.HasOptions;
                spWorkflowUPD.Parameters.Add("@StepShape", DbType.Int32).Value = idStepShape;
                spWorkflowUPD.Parameters.Add("@OptionsShape", DbType.Int32).Value = idOptionsShape;
                spWorkflowUPD.Parameters.Add("@LinkVertices", DbType.String).Value = step.LinkVertices;
                spWorkflowUPD.Parameters.Add("@AccessControl", DbType.Boolean).Value = step.AccessControl;
                spWorkflowUPD.Execute();

                // The new ID is copied back so later code, such as SetStartStep, refers to the
                // saved row.
                step.ID = (int)spWorkflowUPD.Parameters["@IdDocumentWorkflow"].Value;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el paso: " + step.Tag, ex);
            }
        }

        /// <summary>
        /// Guarda una opción de un paso del flujo de trabajo.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="idWorkflowStep">Identificador del paso.</param>
        /// <param name="option">Información de la opción.</param>
        private void SaveOption(int idTipoDocumento, int idWorkflowStep, WorkflowOption option)
        {
            try
            {
                StoredProcedure spWorkflowOptionUPD = new StoredProcedure("Documents", "WorkflowOptionUPD",
                    Connection, Transaction);

                spWorkflowOptionUPD.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spWorkflowOptionUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = idWorkflowStep;
                spWorkflowOptionUPD.Parameters.Add("@Tag", DbType.String).Value = option.Tag;
                spWorkflowOptionUPD.Parameters.Add("@OptionText", DbType.String).Value = option.Text;
                spWorkflowOptionUPD.Parameters.Add("@NextStep", DbType.Int32).Value = option.NextStep.IdWorkflowStep;
                spWorkflowOptionUPD.Parameters.Add("@LinkVertices", DbType.String).Value = option.LinkVertices;

                spWorkflowOptionUPD.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la opción: [" + option.Tag + "].", ex);
            }
        }

        /// <summary>
        /// Guarda el vinculo de una actividad con el paso
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="idWorkflowStep">Identificador del paso.</param>
        /// <param name="idActividad">Identificador de la actividad.</param>
        private void SaveWorkflowActivity(int idTipoDocumento, int idWorkflowStep, int idActividad)
        {
            try
            {
                StoredProcedure spWorkflowActividadUPD = new StoredProcedure("Documents", "WorkflowActividadUPD",
                  Connection, Transaction);

                spWorkflowActividadUPD.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spWorkflowActividadUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = idWorkflowStep;
                spWorkflowActividadUPD.Parameters.Add("@IdActividad", DbType.Int32).Value = idActividad;
                spWorkflowActividadUPD.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la actividad del paso.", ex);
            }
        }

        /// <summary>
        /// Guarda una forma en la base de datos.
        /// </summary>
        /// <param name="shape">Información de la forma.</param>
        /// <returns>Regresa el ID de la forma obtenido al guardar.</returns>
        public int SaveShape(WorkflowShape shape)
        {
            try
            {
                StoredProcedure spWorkflowShapeUPD = new StoredProcedure("Documents", "WorkflowShapeUPD",
                    Connection, Transaction);

                // The caller passes the current shape ID and receives the ID the procedure
                // returns, and it must use that return value because shape.ID itself is not
                // updated.
                spWorkflowShapeUPD.Parameters.Add("@IdWorkflowShape", DbType.Int32, ParameterDirection.InputOutput).Value = shape.ID;
                spWorkflowShapeUPD.Parameters.Add("@ShapeType", DbType.String).Value = shape.Type;
                spWorkflowShapeUPD.Parameters.Add("@PosX", DbType.Int32).Value = shape.Position.X;
                spWorkflowShapeUPD.Parameters.Add("@PosY", DbType.Int32).Value = shape.Position.Y;
                spWorkflowShapeUPD.Parameters.Add("@Width", DbType.Int32).Value = shape.Size.Width;
                spWorkflowShapeUPD.Parameters.Add("@Height", DbType.Int32).Value = shape.Size.Height;
                spWorkflowShapeUPD.Parameters.Add("@BackColor", DbType.String).Value = shape.BackColor;
                spWorkflowShapeUPD.Parameters.Add("@FontColor", DbType.String).Value = shape.FontColor;
                spWorkflowShapeUPD.Execute();

                int idWorkflowShape = (int)spWorkflowShapeUPD.Parameters["@IdWorkflowShape"].Value;


                return idWorkflowShape;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la forma del diagráma del flujo.", ex);
            }
        }

        /// <summary>
        /// Guarda la información de un acceso al usuario
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento</param>
        /// <param name="idWorkflowStep">Identificador del paso</param>
        /// <param name="accessUser">Información del acceso al usuario</param>
        public void SaveAccessUser(int idTipoDocumento, int idWorkflowStep, AccessUser accessUser)
        {
            try
            {
                StoredProcedure spUsuarioAccesosUPD = new StoredProcedure("Documents", "UsuarioAccesosUPD",
                    Connection, Transaction);

                spUsuarioAccesosUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = accessUser.ID;
                spUsuarioAccesosUPD.Parameters.Add("@IdUsuario", DbType.Int32).Value = accessUser.IdUser;
                spUsuarioAccesosUPD.Parameters.Add("@IdSucursal", DbType.Int32).Value = accessUser.IdBranch;
                spUsuarioAccesosUPD.Parameters.Add("@IdTipo", DbType.Int32).Value = idTipoDocumento;
                spUsuarioAccesosUPD.Parameters.Add("@IdWorkflowstep", DbType.Int32).Value = idWorkflowStep;
                spUsuarioAccesosUPD.Parameters.Add("@Aplicar", DbType.Boolean).Value = accessUser.Apply;
                spUsuarioAccesosUPD.Parameters.Add("@Cancelar", DbType.Boolean).Value = accessUser.Cancel;
                spUsuarioAccesosUPD.Execute();

                // The ID written back from the procedure is how a later save updates this access
                // entry instead of inserting it again.
                accessUser.ID = (int)spUsuarioAccesosUPD.Parameters["@ID"].Value;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el acceeso al usuario", ex);
            }
        }

        /// <summary>
        /// Guarda la información de un acceso al grupo
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento</param>
        /// <param name="idWorkflowStep">Identificador del paso</param>
        /// <param name="accessGroup">Información del acceso al grupo</param>
        public void SaveAccessGroup(int idTipoDocumento, int idWorkflowStep, AccessGroup accessGroup)
        {
            try
            {
                StoredProcedure spGrupoAccesosUPD = new StoredProcedure("Documents", "GrupoAccesosUPD",
                    Connection, Transaction);

                spGrupoAccesosUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = accessGroup.ID;
                spGrupoAccesosUPD.Parameters.Add("@IdGrupo", DbType.Int32).Value = accessGroup.IdGroup;
                spGrupoAccesosUPD.Parameters.Add("@IdTipo", DbType.Int32).Value = idTipoDocumento;
                spGrupoAccesosUPD.Parameters.Add("@IdWorkflowstep", DbType.Int32).Value = idWorkflowStep;
                spGrupoAccesosUPD.Parameters.Add("@Aplicar", DbType.Boolean).Value = accessGroup.Apply;
                spGrupoAccesosUPD.Parameters.Add("@Cancelar", DbType.Boolean).Value = accessGroup.Cancel;
                spGrupoAccesosUPD.Execute();

                // As with users, the returned ID is stored so the next save updates the same
                // entry.
                accessGroup.ID = (int)spGrupoAccesosUPD.Parameters["@ID"].Value;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el acceeso al grupo", ex);
            }
        }

        /// <summary>
        /// Elimina las opciones asociadas al tipo de documento.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        private void DeleteOptions(int idTipoDocumento)
        {
            try
            {
                StoredProcedure spWorkflowOptionsDEL = new StoredProcedure("Documents", "WorkflowOptionsDEL",
                    Connection, Transaction);
                spWorkflowOptionsDEL.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spWorkflowOptionsDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar las opciones del workflow", ex);
            }
        }

        /// <summary>
        /// Elimina las actividades asociadas al tipo de documento.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        private void DeleteActivities(int idTipoDocumento)
        {
            try
            {
                StoredProcedure spWorkflowActividadesDEL = new StoredProcedure("Documents", "WorkflowActividadesDEL",
                     Connection, Transaction);
                spWorkflowActividadesDEL.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                spWorkflowActividadesDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar las actividades del workflow", ex);
            }
        }

        /// <summary>
        /// Elimina un acceso al usuario para el paso del flujo
        /// </summary>
        /// <param name="idAccesoUsuario">Identificador del acceso al usuario</param>
        public void DeleteAccessUser(int idAccesoUsuario)
        {
            try
            {
                StoredProcedure spUsuarioAccesosDEL = new StoredProcedure("Documents", "UsuarioAccesosDEL",
                    Connection, Transaction);

                spUsuarioAccesosDEL.Parameters.Add("@ID", DbType.Int32).Value = idAccesoUsuario;
                spUsuarioAccesosDEL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el acceso al usuario", ex);
            }
        }

        /// <summary>
        /// Elimina un acceso al grupo para el paso del flujo
        /// </summary>
        /// <param name="idAccesoGrupo">Identificador del acceso al grupo</param>
        public void DeleteAccessGroup(int idAccesoGrupo)
        {
            try
            {
                StoredProcedure spGrupoAccesosDE = new StoredProcedure("Documents", "GrupoAccesosDE",
                    Connection, Transaction);

                spGrupoAccesosDE.Parameters.Add("@ID", DbType.Int32).Value = idAccesoGrupo;
                spGrupoAccesosDE.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el acceso al usuario", ex);
            }
        }
        /// <summary>
        /// Obtiene los detalles de un paso del flujo de un tipo de documento
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento</param>
        /// <param name="idWorkflowStep">Identificador del paso</param>
        /// <returns>Regresa el workflow step con los detalles consultados.</returns>
        public WorkflowStep LoadStep(int idTipoDocumento, int idWorkflowStep)
        {
            WorkflowStep step = null;
            try
            {
                DocumentTypeInfo tipoDocumento = new DocumentTypeInfo();
                // This loads the full document type, including the whole workflow, to get a single
                // step. It returns null when no step has that IdWorkflowStep.
                GetDetail(idTipoDocumento, tipoDocumento, false);
                // Matching is done on IdWorkflowStep, not on the row ID.
                step = tipoDocumento.WorkflowSteps.Find(s => s.IdWorkflowStep == idWorkflowStep);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener información del paso", ex);
            }

            return step;
        }


        /// <summary>
        /// Carga el historial del flujo de trabajo para un documento
        /// </summary>
        /// <param name="idDocumento">Identificador del documento</param>
        public List<WorkflowHistory> LoadWorkflowHistory(string idDocumento)
        {
            List<WorkflowHistory> history = null;
            try
            {
                FunctionSQL fxWorkflowHist = new FunctionSQL("Documents", "fxWorkflowHist", Connection, Transaction);
                fxWorkflowHist.Parameters.Add("@IdDocumento", DbType.String).Value = idDocumento;
                DataTable dtHistory = fxWorkflowHist.GetTable();
                history = DataTableUtils.ToList<WorkflowHistory>(dtHistory);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el hisotrial del documento", ex);
            }
            return history;

        }

        #region Constructors

        /// <summary>
        /// Objeto de negocio tipos de documento
        /// </summary>
        /// <param name="sessionID" >identificador de la session para validar la cache de negocio</param>
        public DocumentTypeService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Documents", "Tipos", sessionID)
        {
            // Connection and Transaction are shared with every helper service this class creates,
            // so all of their queries run in the same transaction when one is provided.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Objeto de negocio tipos de documento
        /// </summary>
        /// <param name="sessionID" >identificador de la session para validar la cache de negocio</param>
        public DocumentTypeService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// Objeto de negocio tipos de documento
        /// </summary>
        /// <param name="sessionID" >identificador de la session para validar la cache de negocio</param>
        public DocumentTypeService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Objeto de negocio tipos de documento
        /// </summary>
        internal DocumentTypeService() : this(Guid.Empty) { }

        #endregion

        #region Business

        //Se agrega la informacion complementaria de los tipos de documento
        public override void GetDetail(int idTipoDocumento, DocumentTypeInfo tipoDocumento, bool checkStatus)
        {
            //Obtiene la informacion del DocumentInfo del padre 
            base.GetDetail(idTipoDocumento, tipoDocumento, checkStatus);

            //Complementa la informacion con la actual
            tipoDocumento.Nombre = ItemInfo["Nombre"].ToString();
            tipoDocumento.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
            tipoDocumento.DocumentClass = ItemInfo["DocumentClass"].ToString();
            tipoDocumento.IdEnsambladoCustom = (int)ItemInfo["IdEnsambladoCustom"];
            tipoDocumento.CustomClass = ItemInfo["CustomClass"].ToString();
            tipoDocumento.UrlEditor = ItemInfo["UrlEditor"].ToString();

            // Zero in IdStartShape means there is no start shape. IdStartStep is compared against
            // the row ID of each step, not against IdWorkflowStep.
            int idStartShape = (int)ItemInfo["IdStartShape"];
            int IdStartStep = (int)ItemInfo["IdStartStep"];
            // The workflow must be loaded before StartStep is resolved, because the start step is
            // searched for in this list.
            tipoDocumento.WorkflowSteps = LoadWorkflow(tipoDocumento);
            tipoDocumento.Activities = LoadActivities(idTipoDocumento);

            // StartStep stays null when no loaded step has that ID.
            tipoDocumento.StartStep = tipoDocumento.WorkflowSteps.Find(s => s.ID == IdStartStep);

            if (idStartShape > 0)
                tipoDocumento.StartShape = LoadShape(idStartShape);

            EnsambladoService ensambladoServicio = new EnsambladoService(SessionID, Connection, Transaction);

            //Busca las clases de ensamblados
            if (tipoDocumento.IdEnsamblado > 0)
            {
                tipoDocumento.Ensamblado = ensambladoServicio.GetDetailFromCache(tipoDocumento.IdEnsamblado);
            }
            if (tipoDocumento.IdEnsambladoCustom > 0)
            {
                tipoDocumento.EnsambladoCustom = ensambladoServicio.GetDetailFromCache(tipoDocumento.IdEnsambladoCustom);
            }
        }

        //Se agrega la informacion complementaria de los tipos de documento
        public override DocumentTypeInfo Update(DocumentTypeInfo tipoDocumento)
        {
            //Agrega parametros de la clase hija para tipo de Documento
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoDocumento.Nombre;
            SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = tipoDocumento.IdEnsamblado;
            SPUpdate.Parameters.Add("@DocumentClass", DbType.String).Value = tipoDocumento.DocumentClass;
            SPUpdate.Parameters.Add("@IdEnsambladoCustom", DbType.Int32).Value = tipoDocumento.IdEnsambladoCustom;
            SPUpdate.Parameters.Add("@CustomClass", DbType.String).Value = tipoDocumento.CustomClass;
            SPUpdate.Parameters.Add("@UrlEditor", DbType.String).Value = tipoDocumento.UrlEditor;
            // Zero is stored when there is no start step, which leaves StartStep null on the next
            // load.
            if (tipoDocumento.StartStep != null)
                SPUpdate.Parameters.Add("@IdStartStep", DbType.Int32).Value = tipoDocumento.StartStep.ID;
            else
                SPUpdate.Parameters.Add("@IdStartStep", DbType.Int32).Value = 0;

            if (tipoDocumento.StartShape != null)
            {
                // The start shape is saved before the parent update so its assigned ID can be
                // passed as a parameter.
                int idStartShape = SaveShape(tipoDocumento.StartShape);
                SPUpdate.Parameters.Add("@IdStartShape", DbType.Int32).Value = idStartShape;
            }
            else
                SPUpdate.Parameters.Add("@IdStartShape", DbType.Int32).Value = 0;
            //Llama a la actualizacion del padre con el objeto DocumentInfo

            DocumentTypeInfo updatedInstance = base.Update(tipoDocumento);
            // Activities are saved only after the base update, using the Identity it returns, so a
            // new document type already has its ID.
            this.SaveActivities(updatedInstance.Identity, tipoDocumento.Activities);
            // The list is reloaded so the caller gets the IDs assigned by the database instead of
            // the edited states.
            updatedInstance.Activities = LoadActivities(updatedInstance.Identity);

            return updatedInstance;
        }

        //Se validan informacion que debe de tener e obbjeto de PDocuments
        protected override bool ValidateInfo(DocumentTypeInfo tipoDocumento)
        {
            // Only an exact empty string is rejected here; a null name or code passes this check.
            if (tipoDocumento.Nombre == string.Empty)
                throw new BusinessException("El nombre del tipo de documento no puede estar vacío");

            if (tipoDocumento.Code == string.Empty)
                throw new BusinessException("El código del tipo de documento no puede estar vacío");

            return base.ValidateInfo(tipoDocumento);
        }

        public override DocumentTypeInfo Create()
        {
            return new DocumentTypeInfo();
        }

        /// <summary>
        /// Carga las actividades configuradas para el documento.
        /// </summary>
        /// <param name="idTipoDocumento">Identificador del tipo de documento</param>
        /// <returns>Regresa la lista de actividades del Tipo de Documento</returns>
        private List<Activity> LoadActivities(int idTipoDocumento)
        {
            List<Activity> actividades = null;
            try
            {
                FunctionSQL fxActividadesDocumento = new FunctionSQL("Documents",
                   "fxActividadesDocumento", Connection, Transaction);
                fxActividadesDocumento.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                DataTable dtActividades = fxActividadesDocumento.GetTable();

                actividades = DataTableUtils.ToList<Activity>(dtActividades);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de actividades definidas para el documento.", ex);
            }
            return actividades;
        }

        private void SaveActivities(int idTipoDocumento, List<Activity> activities)
        {
            try
            {
                // Deletions run before updates, and only activities already stored (ID > 0) are
                // deleted.
                activities.FindAll(a => a.State == "DELETED" && a.ID > 0).ForEach(a =>
                {
                    //Eliminar la actividad
                    StoredProcedure spActividadDEL = new StoredProcedure("Documents",
                        "ActividadDEL", Connection, Transaction);
                    spActividadDEL.Parameters.Add("@ID", DbType.Int32).Value = a.ID;
                    spActividadDEL.Execute();
                });

                activities.FindAll(a => a.State == "ADDED" || a.State == "MODIFIED").ForEach(a =>
                  {
                      //Actualizar la actividad
                      StoredProcedure spActividades = new StoredProcedure("Documents",
                        "ActividadesUPD", Connection, Transaction);
                      // For new activities, the ID passed is the one held in memory; it is not
                      // read back here, which is why Update reloads the list.
                      spActividades.Parameters.Add("@ID", DbType.Int32).Value = a.ID;
                      spActividades.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                      spActividades.Parameters.Add("@Tag", DbType.String).Value = a.Tag;
                      spActividades.Parameters.Add("@Descripcion", DbType.String).Value = a.Descripcion;
                      spActividades.Parameters.Add("@Orden", DbType.Int32).Value = a.Orden;
                      spActividades.Execute();
                  });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar las actividades del tipo de documento", ex);
            }


        }
        #endregion
    }
}
