/*
 * Reads and writes a document version's workflow: its steps, the branch options of each step and
 * the diagram shapes drawn for them, plus per-user and per-group step permissions. LoadWorkflow
 * fetches all step rows and all option rows once. CreateStep then turns each row into a
 * WorkflowStep, resolving next-step links through FindStep one level deep and reading shapes with
 * LoadShape. SaveWorkflow reverses this: it deletes all options of the version, deletes removed
 * steps, writes changed steps with their shapes, and reinserts every option. Every query uses the
 * Connection and Transaction given at construction, except the two permission loaders, which pass
 * only the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
   public class WorkflowService : Service
   {
      public WorkflowService(Guid sessionID, IDbConnection connection)
         : base(sessionID, connection, null)
      { }

      public WorkflowService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
         : base(sessionID, connection, transaction)
      { }

      /// <summary>
      /// Filters the steps table by IdWorkflowStep and returns the first current row, or null when
      /// no row matches. NextStep values are resolved this way.
      /// </summary>
      private DataRow FindStep(int idWorkflowStep, DataTable workflow)
      {
         DataView view = new DataView(workflow, "IdWorkflowStep=" + idWorkflowStep.ToString(), string.Empty, DataViewRowState.CurrentRows);
         if (view.Count > 0)
            return view[0].Row;
         else
            return null;
      }

      /// <summary>
      /// Builds one step from its row. With isRoot true, the step's next step, or each option's
      /// next step, is built as well. Those are built with isRoot false, so links go one level deep
      /// and a loop among steps cannot recurse forever. Any error, including the validation errors
      /// thrown here, is rethrown wrapped in a BusinessException.
      /// </summary>
      private WorkflowStep CreateStep(DataRow drStep, DataTable workflow, DataTable options, bool isRoot)
      {
         WorkflowStep step = new WorkflowStep();
         try
         {
            // The direct casts require these columns to be non-null and of exactly these types; a
            // DBNull or a different numeric type throws InvalidCastException.
            step.ID = (int)drStep["ID"];
            step.IdWorkflowStep = (int)drStep["IdWorkflowStep"];
            step.Tag = drStep["Tag"].ToString();
            step.ActionText = drStep["ActionText"].ToString();
            step.StatusText = drStep["StatusText"].ToString();
            step.Optional = (bool)drStep["Optional"];
            step.Order = (int)drStep["Order"];
            step.Icon = drStep["Icon"].ToString();
            step.IdFormulario = (int)drStep["IdFormulario"];
            step.Duracion = (decimal)drStep["Duracion"];
            step.Offline = (bool)drStep["Offline"];
            step.IsStart = (bool)drStep["IsStart"];
            step.IsEnd = (bool)drStep["IsEnd"];
            step.LinkVertices = drStep["LinkVertices"].ToString();
            // An empty string is normalised to "[]", the same default a new WorkflowOption gets.
            if (step.LinkVertices == string.Empty)
               step.LinkVertices = "[]";

            step.HasOptions = (bool)drStep["HasOptions"];
            // When a step has options, its own NextStep column is not read; branching comes only
            // from the option rows.
            if (step.HasOptions)
            {
               //Cargar las opciones del paso workflow
               DataView dvOptions = new DataView(options, "IdWorkflowStep=" + step.IdWorkflowStep.ToString(), string.Empty, DataViewRowState.CurrentRows);
               foreach (DataRowView drvOption in dvOptions)
               {
                  WorkflowOption option = new WorkflowOption();
                  option.Tag = drvOption["Tag"].ToString();
                  option.Text = drvOption["OptionText"].ToString();
                  option.LinkVertices = drvOption["LinkVertices"].ToString();
                  if (option.LinkVertices == string.Empty)
                     option.LinkVertices = "[]";

                  // For example, an option of step 7 whose NextStep is 7 is rejected here. A
                  // NextStep of 9 with no row for 9 in the steps table is rejected below.
                  int nextStep = (int)drvOption["NextStep"];

                  if (step.IdWorkflowStep == nextStep)
                     throw new BusinessException("Al menos una de las opciones del paso [" + step.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

                  DataRow drNextStep = FindStep(nextStep, workflow);
                  if (drNextStep != null)
                  {
                     // Nested steps get no option targets, so their option.NextStep stays null.
                     // The target row is still checked to exist.
                     if (isRoot)
                        option.NextStep = CreateStep(drNextStep, workflow, options, false);
                  }
                  else
                     throw new BusinessException("La opción: [" + option.Tag + "] del paso: [" + step.Tag + "] no está ligada a un paso válido.");
                  step.Options.Add(option);
               }
            }
            else
            {
               //Identificar el paso siguiente
               int idNextStep = (int)drStep["NextStep"];
               if (step.IdWorkflowStep == idNextStep)
                  throw new BusinessException("El paso [" + step.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

               // A value of 0 or less means the step has no successor, so no lookup is made and
               // NextStep is not assigned.
               if (idNextStep > 0)
               {
                  DataRow drNextStep = FindStep(idNextStep, workflow);
                  if (drNextStep != null)
                  {
                     if (isRoot)
                        step.NextStep = CreateStep(drNextStep, workflow, options, false);
                  }
                  else
                     throw new BusinessException("El paso: [" + step.Tag + "] del documento no está ligado a un paso válido.");
               }
            }

            //Cargar la información de las formas del diagrama
            int idStepShape = (int)drStep["StepShape"];
            int idOptionsShape = (int)drStep["OptionsShape"];

            // Shape ids of 0 or less mean there is no shape. Each other id is read with its own
            // query, and a missing shape row aborts the whole step.
            if (idStepShape > 0)
               step.StepShape = LoadShape(idStepShape);

            if (idOptionsShape > 0)
               step.OptionsShape = LoadShape(idOptionsShape);
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al crear una instancia del paso.", ex);
         }
         return step;
      }

      /// <summary>
      /// Reads one shape row by id and copies its type, position, size and colours. A missing row
      /// throws, and the catch wraps that error again with the shape id in the message.
      /// </summary>
      public WorkflowShape LoadShape(int idWorkflowShape)
      {
         WorkflowShape shape = new WorkflowShape();
         try
         {
            FunctionSQL fxWorkflowShapeSEL = new FunctionSQL("Bpm", "fxWorkflowShapeSEL", Connection, Transaction);
            fxWorkflowShapeSEL.Parameters.Add("@IdWorkflowShape", DbType.Int32).Value = idWorkflowShape;
            DataTable dtShape = fxWorkflowShapeSEL.GetTable();

            if (dtShape.Rows.Count > 0)
            {
               DataRow drShape = dtShape.Rows[0];
               shape.ID = idWorkflowShape;
               shape.Type = drShape["ShapeType"].ToString();
               shape.PositionX = (int)drShape["PosX"];
               shape.PositionY = (int)drShape["PosY"];
               shape.Width = (int)drShape["Width"];
               shape.Height = (int)drShape["Height"];
               shape.BackColor = drShape["BackColor"].ToString();
               shape.FontColor = drShape["FontColor"].ToString();
            }
            else
               throw new BusinessException("No se encontró una forma con el ID: " + idWorkflowShape.ToString());
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar información de la forma: " + idWorkflowShape.ToString(), ex);
         }
         return shape;
      }

      /// <summary>
      /// Returns the steps in the order the function returns them. Each step is built as a root, so
      /// its successors are attached.
      /// </summary>
      public List<WorkflowStep> LoadWorkflow(int idDocumento, int version)
      {
         List<WorkflowStep> workflow = new List<WorkflowStep>();

         try
         {
            FunctionSQL fxDocumentWorkflow = new FunctionSQL("Bpm", "fxDocumentWorkflow", Connection, Transaction);
            fxDocumentWorkflow.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            fxDocumentWorkflow.Parameters.Add("@Version", DbType.Int32).Value = version;
            DataTable dtSteps = fxDocumentWorkflow.GetTable();

            // Both tables are fetched once and shared by every CreateStep call, so next-step and
            // option lookups run in memory.
            FunctionSQL fxWorkflowOptions = new FunctionSQL("Bpm", "fxWorkflowOptions", Connection, Transaction);
            fxWorkflowOptions.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            fxWorkflowOptions.Parameters.Add("@Version", DbType.Int32).Value = version;
            DataTable dtOptions = fxWorkflowOptions.GetTable("Options");   //Especificar el nombre de la tabla para identificar en las relaciones entre tablas

            // subID numbers shapes in load order. For a first step without options and a second
            // step with options, the shapes get 1, 2 and 3, and each options shape takes the
            // number after its step shape.
            int subID = 0;
            foreach (DataRow drStep in dtSteps.Rows)
            {
               subID++;
               WorkflowStep step = CreateStep(drStep, dtSteps, dtOptions, true);
               // A step's _clientID is its IdWorkflowStep, the same key that NextStep references
               // use.
               step._clientID = step.IdWorkflowStep;

               step.StepShape._clientID = subID;

               if (step.OptionsShape != null)
               {
                  subID++;
                  step.OptionsShape._clientID = subID;
               }

               workflow.Add(step);
            }
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar el flujo de trabajo del documento.", ex);
         }

         return workflow;
      }

      /// <summary>
      /// Loads the whole workflow and returns the first step whose ID (the row id, not
      /// IdWorkflowStep) equals the argument, or null when no step matches.
      /// </summary>
      public WorkflowStep GetWorkflowStep(int idDocumento, int version, int idWorkflowStep)
      {
         WorkflowStep step = null;

         try
         {
            List<WorkflowStep> workflow = LoadWorkflow(idDocumento, version);

            foreach (WorkflowStep ws in workflow)
            {
               if (ws.ID == idWorkflowStep)
               {
                  step = ws;
                  break;
               }
            }
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al obtener el paso: " + idWorkflowStep.ToString() + " del documento: " + idDocumento.ToString() + "." + version.ToString(), ex);
         }

         return step;
      }

      /// <summary>
      /// Sends the shape's current ID in an input-output parameter and returns the value the
      /// procedure leaves there, which is the id the step row then stores.
      /// </summary>
      public int SaveShape(WorkflowShape shape)
      {
         try
         {
            StoredProcedure spWorkflowShapeUPD = new StoredProcedure("Bpm", "WorkflowShapeUPD", Connection, Transaction);
            spWorkflowShapeUPD.Parameters.Add("@IdWorkflowShape", DbType.Int32, ParameterDirection.InputOutput).Value = shape.ID;
            spWorkflowShapeUPD.Parameters.Add("@ShapeType", DbType.String).Value = shape.Type;
            spWorkflowShapeUPD.Parameters.Add("@PosX", DbType.Int32).Value = shape.PositionX;
            spWorkflowShapeUPD.Parameters.Add("@PosY", DbType.Int32).Value = shape.PositionY;
            spWorkflowShapeUPD.Parameters.Add("@Width", DbType.Int32).Value = shape.Width;
            spWorkflowShapeUPD.Parameters.Add("@Height", DbType.Int32).Value = shape.Height;
            spWorkflowShapeUPD.Parameters.Add("@BackColor", DbType.String).Value = shape.BackColor;
            spWorkflowShapeUPD.Parameters.Add("@FontColor", DbType.String).Value = shape.FontColor;
            spWorkflowShapeUPD.Execute();

            // The cast to int requires the procedure to leave a non-null integer in the parameter.
            int id = (int)spWorkflowShapeUPD.Parameters["@IdWorkflowShape"].Value;
            return id;
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al guardar la forma del diagráma del flujo.", ex);
         }
      }

      /// <summary>
      /// Writes the step's shapes first because the step row stores their ids. The options shape is
      /// saved only when HasOptions is set; otherwise OptionsShape is stored as 0.
      /// </summary>
      private void SaveStep(int idDocumento, int version, WorkflowStep step)
      {
         try
         {
            //Guardar los datos de las formas del diagrama del paso
            int idStepShape = SaveShape(step.StepShape);

            int idOptionsShape = 0;
            if (step.HasOptions)
               idOptionsShape = SaveShape(step.OptionsShape);

            StoredProcedure spWorkflowUPD = new StoredProcedure("bpm", "WorkflowUPD", Connection, Transaction);
            // @IdWorkflow is declared input-output, but its returned value is not read back, so
            // this call does not update step.ID.
            spWorkflowUPD.Parameters.Add("@IdWorkflow", DbType.Int32, ParameterDirection.InputOutput).Value = step.ID;
            spWorkflowUPD.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            spWorkflowUPD.Parameters.Add("@Version", DbType.Int32).Value = version;
            spWorkflowUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = step.IdWorkflowStep;
            spWorkflowUPD.Parameters.Add("@Tag", DbType.String).Value = step.Tag;
            spWorkflowUPD.Parameters.Add("@ActionText", DbType.String).Value = step.ActionText;
            spWorkflowUPD.Parameters.Add("@StatusText", DbType.String).Value = step.StatusText;
            spWorkflowUPD.Parameters.Add("@Optional", DbType.Boolean).Value = step.Optional;
            spWorkflowUPD.Parameters.Add("@Order", DbType.Int32).Value = step.Order;
            spWorkflowUPD.Parameters.Add("@Icon", DbType.String).Value = step.Icon;
            spWorkflowUPD.Parameters.Add("@IdFormulario", DbType.Int32).Value = step.IdFormulario;
            spWorkflowUPD.Parameters.Add("@Duracion", DbType.Decimal).Value = step.Duracion;
            spWorkflowUPD.Parameters.Add("@Offline", DbType.Boolean).Value = step.Offline;

            // A missing successor is stored as 0, which CreateStep reads back as no next step.
            if (step.NextStep != null)
               spWorkflowUPD.Parameters.Add("@NextStep", DbType.Int32).Value = step.NextStep.IdWorkflowStep;
            else
               spWorkflowUPD.Parameters.Add("@NextStep", DbType.Int32).Value = 0;

            spWorkflowUPD.Parameters.Add("@HasOptions", DbType.Boolean).Value = step.HasOptions;
            spWorkflowUPD.Parameters.Add("@StepShape", DbType.Int32).Value = idStepShape;
            spWorkflowUPD.Parameters.Add("@OptionsShape", DbType.Int32).Value = idOptionsShape;
            spWorkflowUPD.Parameters.Add("@IsStart", DbType.Boolean).Value = step.IsStart;
            spWorkflowUPD.Parameters.Add("@LinkVertices", DbType.String).Value = step.LinkVertices;
            spWorkflowUPD.Parameters.Add("@IsEnd", DbType.Boolean).Value = step.IsEnd;
            spWorkflowUPD.Execute();
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al guardar el paso: [" + step.Tag + "]", ex);
         }
      }

      private void SaveOption(int idDocumento, int version, int idWorkflowStep, WorkflowOption option)
      {
         try
         {
            StoredProcedure spWorkflowOptionUPD = new StoredProcedure("bpm", "WorkflowOptionUPD", Connection, Transaction);
            spWorkflowOptionUPD.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            spWorkflowOptionUPD.Parameters.Add("@Version", DbType.Int32).Value = version;
            spWorkflowOptionUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = idWorkflowStep;
            spWorkflowOptionUPD.Parameters.Add("@Tag", DbType.String).Value = option.Tag;
            spWorkflowOptionUPD.Parameters.Add("@OptionText", DbType.String).Value = option.Text;
            // The link is stored as the target's IdWorkflowStep, the key FindStep looks up on
            // load.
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
      /// Replaces the version's stored workflow with the in-memory list, and the order of steps
      /// matters. First all options are deleted, then removed steps, then the surviving steps are
      /// written and every option is reinserted. "DELETED" steps are removed, "ADDED" and
      /// "MODIFIED" steps are written, and other steps keep their stored row. Links to deleted
      /// steps are cleared in place on the caller's objects. A failure midway leaves the options
      /// already deleted, so callers run this inside a transaction.
      /// </summary>
      public void SaveWorkflow(int idDocumento, int version, List<WorkflowStep> workflow)
      {
         try
         {
            //Eliminar todas las opciones de workflow
            StoredProcedure spWorkflowOptionsDEL = new StoredProcedure("Bpm", "WorkflowOptionsDEL", Connection, Transaction);
            spWorkflowOptionsDEL.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            spWorkflowOptionsDEL.Parameters.Add("@Version", DbType.Int32).Value = version;
            spWorkflowOptionsDEL.Execute();

            //Eliminar los steps y actualizar las referencias a los steps eliminados
            workflow.FindAll(delegate(WorkflowStep w)
                                 {
                                    // Steps with an ID of 0 or less have no stored row, so only
                                    // saved steps are deleted.
                                    return (w.State == "DELETED" && w.ID > 0);
                                 }
            ).ForEach(delegate(WorkflowStep w)
            {
               StoredProcedure spWorkflowDEL = new StoredProcedure("bpm", "WorkflowDEL", Connection, Transaction);
               spWorkflowDEL.Parameters.Add("@IdWorkflow", DbType.Int32).Value = w.ID;
               spWorkflowDEL.Execute();

               //Si el step hace referencia a un step eliminado asignarle null al paso siguiente en workflow actual
               workflow.FindAll(delegate(WorkflowStep step)
                                    {
                                       // Links are matched by row ID. If a referring step is then
                                       // written as "ADDED" or "MODIFIED", it stores 0 as its next
                                       // step.
                                       return (step.NextStep != null && step.NextStep.ID == w.ID);
                                    }
               ).ForEach(delegate(WorkflowStep step)
               {
                  step.NextStep = null;
               });
            });

            //Insertar o actualizar steps
            workflow.FindAll(delegate(WorkflowStep step)
                                 {
                                    // Los pasos UNCHANGED no se reescriben, pero sus opciones sí:
                                    // arriba se eliminaron todas las de la versión.
                                    return (step.State != "DELETED");
                                 }
            ).ForEach(delegate(WorkflowStep step)
            {
               // Every surviving step is checked before anything is written, mirroring the check
               // CreateStep makes on load.
               if (step.NextStep != null && step.NextStep.IdWorkflowStep == step.IdWorkflowStep)
                  throw new BusinessException("El paso [" + step.Tag + "] hace referencia a sí mismo y crea una referencia circular.");

               if (step.State == "ADDED" || step.State == "MODIFIED")
                  SaveStep(idDocumento, version, step);

               foreach (WorkflowOption option in step.Options)
               {
                  // Each option must have a NextStep here. Its target's IdWorkflowStep is compared
                  // first and then written by SaveOption.
                  if (step.IdWorkflowStep == option.NextStep.IdWorkflowStep)
                     throw new BusinessException("La opción [" + option.Tag + "] hace referencia al paso que la contiene[" + step.Tag + "] y crea una referencia circular.");

                  // Options are written under the step's IdWorkflowStep, which is the key
                  // CreateStep's option filter uses to find them again.
                  SaveOption(idDocumento, version, step.IdWorkflowStep, option);
               }
            });
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al guardar la definición del flujo de trabajo del tipo de documento.", ex);
         }
      }

      /// <summary>
      /// Returns the rows of the Bpm function fxWorkflowAccess for a user, an idSucursal, a
      /// document and a version, sorted by Order ascending. The result is a raw table, not
      /// WorkflowStep objects.
      /// </summary>
      public DataTable LoadWorkflow(int idUsuario, int idSucursal, int idDocumento, int version)
      {
         DataTable table = null;
         try
         {
            FunctionSQL fxFlujoTrabajoDocumentosGrupo = new FunctionSQL("Bpm", "fxWorkflowAccess", Connection, Transaction);
            fxFlujoTrabajoDocumentosGrupo.SortExpression = "[Order] ASC";
            fxFlujoTrabajoDocumentosGrupo.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
            fxFlujoTrabajoDocumentosGrupo.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
            fxFlujoTrabajoDocumentosGrupo.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
            fxFlujoTrabajoDocumentosGrupo.Parameters.Add("@Version", DbType.Int32).Value = version;
            table = fxFlujoTrabajoDocumentosGrupo.GetTable();
         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar el flujo de trabajo de documentos.", ex);
         }
         return table;

      }

      /// <summary>
      /// Returns the per-step permission rows of one user on a document version. Only the
      /// connection is passed, with no transaction. Errors become a BusinessException with the
      /// original text appended to the message.
      /// </summary>
      public DataTable LoadStepsSecurityByUsuario(int IdDocumento, int Version, int IdUsuario)
      {
         DataTable table = new DataTable();
         try
         {
            FunctionSQL fxWorkflowAccesosUsuario = new FunctionSQL("Bpm", "[fxWorkflowAccesosUsuario]", Connection);

            fxWorkflowAccesosUsuario.Parameters.Add("@IdDocumento", DbType.Int32).Value = IdDocumento;
            fxWorkflowAccesosUsuario.Parameters.Add("@Version", DbType.Int32).Value = Version;
            fxWorkflowAccesosUsuario.Parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;

            table = fxWorkflowAccesosUsuario.GetTable();

         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar la informacion" + ex);
         }
         return table;
      }

      /// <summary>
      /// Works like LoadStepsSecurityByUsuario, but for a group, through fxWorkflowAccesosGrupo.
      /// </summary>
      public DataTable LoadStepsSecurityByGrupo(int IdDocumento, int Version, int IdGrupo)
      {
         DataTable table = new DataTable();
         try
         {
            FunctionSQL fxWorkflowAccesosGrupo = new FunctionSQL("Bpm", "fxWorkflowAccesosGrupo", Connection);

            fxWorkflowAccesosGrupo.Parameters.Add("@IdDocumento", DbType.Int32).Value = IdDocumento;
            fxWorkflowAccesosGrupo.Parameters.Add("@Version", DbType.Int32).Value = Version;
            fxWorkflowAccesosGrupo.Parameters.Add("@IdGrupo", DbType.Int32).Value = IdGrupo;

            table = fxWorkflowAccesosGrupo.GetTable();

         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al cargar la informacion" + ex);
         }
         return table;
      }

      /// <summary>
      /// Writes only the rows whose _modified column equals 1, with one WorkflowUsuarioUPD call per
      /// row. IdSucursal comes from each row, so one call can cover several values. Returns true on
      /// success; a failure throws instead of returning false.
      /// </summary>
      public bool SaveStepsSecurityByUsuario(int IdDocumento, int Version, int IdUsuario, DataTable PermisosTable)
      {
         try
         {
            DataView dv_FW_Data = new DataView(PermisosTable, "_modified = 1", string.Empty, DataViewRowState.CurrentRows);

            foreach (DataRowView drv in dv_FW_Data)
            {
               StoredProcedure spWorkflowUsuarioUPD = new StoredProcedure("Bpm", "WorkflowUsuarioUPD", Connection, Transaction);

               spWorkflowUsuarioUPD.Parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;
               spWorkflowUsuarioUPD.Parameters.Add("@IdSucursal", DbType.Int32).Value = drv["IdSucursal"];
               spWorkflowUsuarioUPD.Parameters.Add("@IdDocumento", DbType.Int32).Value = IdDocumento;
               spWorkflowUsuarioUPD.Parameters.Add("@Version", DbType.Int32).Value = Version;
               spWorkflowUsuarioUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = drv["IdWorkflowStep"];
               spWorkflowUsuarioUPD.Parameters.Add("@Aplicar", DbType.Boolean).Value = drv["Aplicar"];
               spWorkflowUsuarioUPD.Parameters.Add("@Cancelar", DbType.Boolean).Value = drv["Cancelar"];

               spWorkflowUsuarioUPD.Execute();
            }

         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al guardar los permisos del flujo de trabajo de los documentos.", ex);
         }
         return true;
      }

      /// <summary>
      /// The group counterpart uses the same _modified = 1 filter and one call per row, but sends
      /// no IdSucursal. It returns true on success and throws on failure.
      /// </summary>
      public bool SaveStepsSecurityByGrupo(int IdDocumento, int Version, int IdGrupo, DataTable PermisosTable)
      {
         try
         {
            DataView dv_FW_Data = new DataView(PermisosTable, "_modified = 1", string.Empty, DataViewRowState.CurrentRows);

            foreach (DataRowView drv in dv_FW_Data)
            {
               StoredProcedure spWorkflowGrupoUPD = new StoredProcedure("Bpm", "WorkflowGrupoUPD", Connection, Transaction);

               spWorkflowGrupoUPD.Parameters.Add("@IdGrupo", DbType.Int32).Value = IdGrupo;
               spWorkflowGrupoUPD.Parameters.Add("@IdDocumento", DbType.Int32).Value = IdDocumento;
               spWorkflowGrupoUPD.Parameters.Add("@Version", DbType.Int32).Value = Version;
               spWorkflowGrupoUPD.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = drv["IdWorkflowStep"];
               spWorkflowGrupoUPD.Parameters.Add("@Aplicar", DbType.Boolean).Value = drv["Aplicar"];
               spWorkflowGrupoUPD.Parameters.Add("@Cancelar", DbType.Boolean).Value = drv["Cancelar"];

               spWorkflowGrupoUPD.Execute();
            }

         }
         catch (Exception ex)
         {
            throw new BusinessException("Error al guardar los permisos del flujo de trabajo de los documentos.", ex);
         }
         return true;
      }
   }
}
