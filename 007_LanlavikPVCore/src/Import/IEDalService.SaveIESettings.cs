/*
 * Saves an import/export definition into the PV tables, keyed by the IE id and the current domain
 * id. Most writes try an UPDATE first and fall back to an INSERT when the update reports zero
 * rows. SaveImportDescription works out whether a text/CSV format row applies and passes that flag
 * and its own session to UpdateImportDescription, then to InsertImportDescription, so both helpers
 * write in one session. SaveImportedData deletes and rewrites the concept, threshold and variable
 * rows of the first import concept. The rights methods and SaveIEPlanification chain other DAL
 * calls and stop at the first failed step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Right.InstanceRight;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Consts = Lanlavik.PV.Common.Consts;
using Ctx = Lanlavik.PV.Common.Converter.ContextIdentifier;
using BackOffice = Lanlavik.PV.Common.BackOffice;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Manages data access layer functions of ie
    /// </summary>
    public partial class IEDalService
    {
        #region Import part

        /// <summary>
        /// Saves the IE settings.
        /// </summary>
        /// <param name="ieParameters">The ie parameters.</param>
        /// <param name="connect">The connect parameter.</param>
        /// <returns></returns>
        public static BusinessResult SaveIESettings(IEParametersBase ieParameters, ConnectBase connect)
        {
            var result = new BusinessResult();
            // Holds the row count reported by the UPDATE; it stays 0 until the update has run.
            var commandResult = 0;
            // The INSERT fills LaunchingId from @LaunchingThirdId. The UPDATE below sets it
            // from the same parameter, so a row that already exists takes the new launching third.
            string saveOrUpdateQueryText = @"INSERT INTO PV.IESettings (Id, TransportKindId, DomainId, IEId, LaunchingId, IsFileMissingError, RecipientLogError, RecipientLogSuccess)
                                             VALUES (@Id, @TransportKindId, @DomainId, @IEId, @LaunchingThirdId, @IsFileMissingError, @RecipientLogError, @RecipientLogSuccess);";
            //Update Saving 
            string updateQueryText = @"UPDATE PV.IESettings
                                             SET TransportKindId = @TransportKindId,
                                                 DomainId = @DomainId,
                                                 IEId = @IEId,
                                                 LaunchingId = @LaunchingThirdId,
                                                 IsFileMissingError = @IsFileMissingError,
                                                 RecipientLogError = @RecipientLogError,
                                                 RecipientLogSuccess = @RecipientLogSuccess
                                             WHERE PV.IESettings.IEId = @IEId
                                              AND PV.IESettings.ThirdId IS NULL
                                              AND PV.IESettings.DomainId = @DomainId;";

            // The session is built with result, and Complete is called only when result reports
            // success, so the update and the fallback insert share that outcome.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The UPDATE runs first and only touches the row for this IE in the current domain
                // whose ThirdId is null.
                using (var command = session.CreateSqlCommand(updateQueryText))
                {
                    // @Id is set even though the UPDATE text does not reference it. A change to
                    // its value here has no effect on the update path.
                    command.SetParam("@Id", ieParameters.IESettings.SettingsId);
                    command.SetParam("@TransportKindId", ieParameters.IESettings.TransportKindId);
                    // The domain comes from the current context, not from ieParameters, so the
                    // same IE saved under two domains gives two separate rows.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@IEId", ieParameters.Id);
                    command.SetParam("@LaunchingThirdId", ieParameters.IESettings.LaunchingThirdId);
                    // The boolean is passed as 1 or 0 rather than as a bool.
                    if (ieParameters.IESettings.IsFileMissingError)
                    {
                        command.SetParam("@IsFileMissingError", 1);
                    }
                    else
                    {
                        command.SetParam("@IsFileMissingError", 0);
                    }
                    command.SetParam("@RecipientLogError", ieParameters.IESettings.RecipientLogError);
                    command.SetParam("@RecipientLogSuccess", ieParameters.IESettings.RecipientLogSuccess);
                    // CommandResult is read only on this path; the insert below ignores its own
                    // count.
                    commandResult = command.ExecuteNonQuery().CommandResult;
                }
                // Zero rows updated means no matching row exists, so it is inserted. For example,
                // a first save of IE 42 updates 0 rows and inserts one; a second save updates 1
                // row and skips the insert.
                if (commandResult == 0)
                {
                    // The insert binds the same values as the update, plus @Id, which only the
                    // INSERT text uses.
                    using (DataAccessCommand command = session.CreateSqlCommand(saveOrUpdateQueryText))
                    {
                        command.SetParam("@Id", ieParameters.IESettings.SettingsId);
                        command.SetParam("@TransportKindId", ieParameters.IESettings.TransportKindId);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@IEId", ieParameters.Id);
                        if (ieParameters.IESettings.IsFileMissingError)
                        {
                            command.SetParam("@IsFileMissingError", 1);
                        }
                        else
                        {
                            command.SetParam("@IsFileMissingError", 0);
                        }
                        command.SetParam("@RecipientLogError", ieParameters.IESettings.RecipientLogError);
                        command.SetParam("@RecipientLogSuccess", ieParameters.IESettings.RecipientLogSuccess);
                        command.SetParam("@LaunchingThirdId", ieParameters.IESettings.LaunchingThirdId);
                        command.ExecuteNonQuery();
                    }
                }
                // Complete is reached only on success; otherwise the session is disposed without
                // it.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the import description.
        /// </summary>
        /// <param name="importParameters">The import parameters.</param>
        /// <param name="isBO">Pour BackOffice</param>
        /// <param name="connect">The connect parameter.</param>
        /// <returns></returns>
        private static BusinessResult SaveImportDescription(ImportParameters importParameters, bool isBO, Lanlavik.Progiciel.Data.Connect connect)
        {
            // hasIEFormatTxtCsv decides whether the IEFormatTxtCsv row is written along with the
            // IE description.
            BusinessResult result = new BusinessResult();
            bool hasIEFormatTxtCsv = false;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Outside the BackOffice path, the extension already carried by importParameters
                // is trusted as is.
                if (!isBO)
                {
                    // The comparison is exact and case-sensitive, so "txt" or "Csv" leaves the
                    // flag false and no format row is written.
                    if (importParameters.IEFormatExtension == "TXT" || importParameters.IEFormatExtension == "CSV")
                    {
                        hasIEFormatTxtCsv = true;
                    }
                }
                else
                {
                    // On the BackOffice path, the format is loaded by FormatId through
                    // LoadIEService on this session's connection, and its Extension is used
                    // instead.
                    LookupIEFormatFilter lookupIEFormatFilter = new LookupIEFormatFilter()
                    {
                        LoadingLevel = LoadingLevel.Default,
                        IdsToLoad = new HashSet<int> { importParameters.FormatId }
                    };
                    var lookupIEFormatBa = new LoadIEService().LoadIEFormat(lookupIEFormatFilter, session.Connection);
                    // Merging carries any lookup violations into result, and those can stop the
                    // Complete call below.
                    result.Merge(lookupIEFormatBa);
                    // The flag is set only when the lookup has no violations and returns exactly
                    // one format. Zero formats, several formats or a failed lookup leave it false.
                    if (!lookupIEFormatBa.HasViolations() &&
                        lookupIEFormatBa.Value.Count == 1)
                    {
                        if (lookupIEFormatBa.Value[0].Extension == "TXT" || lookupIEFormatBa.Value[0].Extension == "CSV")
                        {
                            hasIEFormatTxtCsv = true;
                        }
                    }
                }
                // Save description
                var updateBa = UpdateImportDescription(importParameters, hasIEFormatTxtCsv, session);
                result.Merge(updateBa);
                // UpdateImportDescription returns the count from the IE/TaskPV update batch. Zero
                // means no IE row was matched, so InsertImportDescription creates the task, the IE
                // row and, when flagged, the format row.
                if (updateBa.Value == 0)
                {
                    result.Merge(InsertImportDescription(importParameters, hasIEFormatTxtCsv, session));
                }
                // Both helpers ran on this session, so their writes are completed together or not
                // at all.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Updates the description.
        /// </summary>
        /// <param name="importParameters">The import parameters.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        private static BusinessResult<int> UpdateImportDescription(ImportParameters importParameters, bool hasIEFormatTxtCsv, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            // Value ends up as the count from the IE/TaskPV update batch. The IEFormatTxtCsv
            // counts are used only inside this method.
            var ba = new BusinessResult<int>();
            var commandText = string.Empty;
            var commandTextTextCsv = string.Empty;
            int commandResult = 0;
            int commandResultTxtCsv = 0;

            // The format UPDATE text is built only when the flag is set. Otherwise
            // commandTextTextCsv stays empty and is never executed.
            if (hasIEFormatTxtCsv)
            {
                //Update Saving IEFormatTxtCsv
                commandTextTextCsv = @"UPDATE PV.IEFormatTxtCsv
                                           SET IsFirstRowHeader = @IsFirstRowHeader, 
                                               ColumnSeparator = @ColumnSeparator, 
                                               DecimalSeparator = @DecimalSeparator, 
                                               CharSystem = @CharSystem, 
                                               StringSeparator = @StringSeparator, 
                                               FormatDate = @FormatDate
                                           WHERE IEId = @IEId 
                                           AND DomainId = @DomainId ";
            }

            //Update Saving IE
            commandText = @"    UPDATE PV.IE 
                                                    SET IEFormatId = @IEFormatId, 
                                                        Comment = @Comment 
                                                    WHERE Id = @IEId 
                                                    AND DomainId = @DomainId 


                                                    UPDATE PV.TaskPV 
                                                    SET Name = @Name,
														IsSchedulable = @IsSchedulable 
                                                    WHERE Id = @IEId 
                                                    AND NameResourceId IS NULL
                                                    AND DomainId = @DomainId ";

            // One batch updates PV.IE and PV.TaskPV. The task name and schedulable flag change
            // only when the task has no NameResourceId, so tasks named through a resource keep
            // their name.
            using (var command = session.CreateSqlCommand(commandText))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@IEId", importParameters.Id);
                command.SetParam("@IEFormatId", importParameters.FormatId);
                command.SetParam("@Comment", importParameters.Comment);
                command.SetParam("@Name", importParameters.Name);
                command.SetParam("@IsSchedulable", importParameters.IsSchedulable);
                // The sync context is added to this IE batch only, not to the IEFormatTxtCsv
                // commands below.
                SyncSqlQueryService.UseContextInQuery(SyncConcept.ImportExport, command);
                // commandResult is the single value reported for the whole two-statement batch.
                commandResult = command.ExecuteNonQuery().CommandResult;
            }
            if (hasIEFormatTxtCsv)
            {
                using (var command = session.CreateSqlCommand(commandTextTextCsv))
                {
                    // IsFirstRowHeader is always written as 1, whatever the format settings hold.
                    command.SetParam("@IsFirstRowHeader", 1);
                    // Each separator and setting is stored as the string returned by StringValueOf
                    // on the IEFormat member.
                    command.SetParam("@ColumnSeparator", importParameters.IEFormat.ColumnSep.StringValueOf());
                    command.SetParam("@DecimalSeparator", importParameters.IEFormat.DecimalSep.StringValueOf());
                    command.SetParam("@CharSystem", importParameters.IEFormat.CharSys.StringValueOf());
                    command.SetParam("@StringSeparator", importParameters.IEFormat.StringSep.StringValueOf());
                    command.SetParam("@FormatDate", importParameters.IEFormat.FileFormatDate.StringValueOf());
                    command.SetParam("@IEId", importParameters.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    commandResultTxtCsv = command.ExecuteNonQuery().CommandResult;
                }
            }

            // The missing format row is added only when the IE batch matched something. When it
            // matched nothing, the caller's insert path writes the format row instead.
            if (commandResult != 0)
            {
                // For example, an IE saved earlier as XML and now switched to CSV updates its IE
                // row (non-zero) and finds no IEFormatTxtCsv row (zero), so the row is inserted
                // here.
                if (hasIEFormatTxtCsv && commandResultTxtCsv == 0)
                {
                    //Save
                    commandTextTextCsv = @" INSERT INTO PV.IEFormatTxtCsv (IEId, DomainId, IsFirstRowHeader, ColumnSeparator, DecimalSeparator, CharSystem, StringSeparator, FormatDate) 
                                                 VALUES (@IEId, @DomainId, @IsFirstRowHeader, @ColumnSeparator, @DecimalSeparator, @CharSystem, @StringSeparator, @FormatDate); ";

                    using (var command = session.CreateSqlCommand(commandTextTextCsv))
                    {
                        command.SetParam("@IsFirstRowHeader", 1);
                        command.SetParam("@ColumnSeparator", importParameters.IEFormat.ColumnSep.StringValueOf());
                        command.SetParam("@DecimalSeparator", importParameters.IEFormat.DecimalSep.StringValueOf());
                        command.SetParam("@CharSystem", importParameters.IEFormat.CharSys.StringValueOf());
                        command.SetParam("@StringSeparator", importParameters.IEFormat.StringSep.StringValueOf());
                        command.SetParam("@FormatDate", importParameters.IEFormat.FileFormatDate.StringValueOf());
                        command.SetParam("@IEId", importParameters.Id);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.ExecuteNonQuery();
                    }
                }
            }
            // Only the IE batch count is returned. A format-row insert made here does not change
            // it, so the caller does not insert the IE again.
            ba.Value = commandResult;
            return ba;
        }

        /// <summary>
        /// Inerts the description.
        /// </summary>
        /// <param name="importParameters">The import parameters.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        private static BusinessResult InsertImportDescription(ImportParameters importParameters, bool hasIEFormatTxtCsv, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            // ba collects only the result of the task creation. The INSERT batch below adds
            // nothing to it.
            var ba = new BusinessResult();
            var taskPV = new TaskPV();
            BusinessResult result;
            var commandText = string.Empty;

            // The task reuses the IE id, which is why the IE, TaskPV and IEFormatTxtCsv rows all
            // join on the same id.
            taskPV.Id = importParameters.Id;
            taskPV.ExecutionKind = TaskPVExecutionKind.Direct;
            taskPV.Kind = TaskPVKind.ingestion; // Value = 6
            taskPV.Name = importParameters.Name;
            taskPV.Order = 0;
            taskPV.IsAvailable = Consts.INT16_TRUE;
            taskPV.IsSchedulable = importParameters.IsSchedulable;
            // IsAutoLaunch picks Automatic, otherwise Manual.
            taskPV.ExecutionMode = (importParameters.IsAutoLaunch ? TaskPVExecutionMode.Automatic : TaskPVExecutionMode.Manual);
            TaskPVCollection taskPVCollection = new TaskPVCollection();
            taskPVCollection.Add(taskPV);
            // The task is created through TaskPVDalService on this session's connection, cast with
            // as to the Progiciel Connect type that AddTaskPVs expects.
            result = TaskPVDalService.AddTaskPVs(taskPVCollection, session.Connection as Progiciel.Data.Connect);

            // The task result is merged, but the IE insert below still runs whether or not the
            // task creation failed.
            ba.Merge(result);
            //Save Description 
            commandText += @" INSERT INTO PV.IE (Id, IEKindId, IEFormatId, DisplayOrder, DomainId, ComputedRightId, ImportCategoryId, Comment, NeedCallWebService)
                                                     VALUES (@IEId, @IEKindId, @IEFormatId, @DisplayOrder, @DomainId, NULL, @ImportCategoryId, @Comment, 0);";


            // The format INSERT is appended to the same batch, so both rows go in through one
            // command.
            if (hasIEFormatTxtCsv)
            {
                commandText += @" INSERT INTO PV.IEFormatTxtCsv (IEId, DomainId, IsFirstRowHeader, ColumnSeparator, DecimalSeparator, CharSystem, StringSeparator, FormatDate) 
                                                            VALUES (@IEId, @DomainId, @IsFirstRowHeader, @ColumnSeparator, @DecimalSeparator, @CharSystem, @StringSeparator, @FormatDate); ";
            }

            using (var command = session.CreateSqlCommand(commandText))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@IEId", importParameters.Id);
                // IEKindId and DisplayOrder are fixed values for every description inserted here.
                command.SetParam("@IEKindId", 1);
                command.SetParam("@IEFormatId", importParameters.FormatId);
                command.SetParam("@DisplayOrder", 999);
                command.SetParam("@ImportCategoryId", importParameters.CategoryId);
                command.SetParam("@Comment", importParameters.Comment);


                // The format parameters are bound only when the format INSERT was appended, which
                // keeps the parameters and the SQL text matched.
                if (hasIEFormatTxtCsv)
                {
                    command.SetParam("@IsFirstRowHeader", 1);
                    command.SetParam("@ColumnSeparator", importParameters.IEFormat.ColumnSep.StringValueOf());
                    command.SetParam("@DecimalSeparator", importParameters.IEFormat.DecimalSep.StringValueOf());
                    command.SetParam("@CharSystem", importParameters.IEFormat.CharSys.StringValueOf());
                    command.SetParam("@StringSeparator", importParameters.IEFormat.StringSep.StringValueOf());
                    command.SetParam("@FormatDate", importParameters.IEFormat.FileFormatDate.StringValueOf());
                }

                SyncSqlQueryService.UseContextInQuery(SyncConcept.ImportExport, command);
                command.ExecuteNonQuery();
            }
            return ba;
        }


        /// <summary>
        /// Saves import data, concept and variable
        /// </summary>
        /// <param name="importParameters"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static BusinessResult SaveImportedData(ImportParameters importParameters, Lanlavik.Progiciel.Data.Connect connect)
        {
            var result = new BusinessResult();
            string commandText;
            // Only the first import concept is used, and an empty ImportConcepts fails here before
            // the session opens. The concept value is parsed as an integer with the invariant
            // culture, and text that is not a whole number throws a FormatException.
            int conceptStringValue = Convert.ToInt32(importParameters.ImportConcepts[0].Concept.StringValueOf(),
                                                     CultureInfo.InvariantCulture);

            // This session uses the handler specific to import parameters, not the generic handler
            // used by the other methods.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, result))
            {
                // Save concept 
                result.Merge(DeleteImportedData(importParameters.Id, session.Connection));
                // The earlier rows for this IE are deleted first, so a re-save replaces the
                // concept, threshold, key and variable rows instead of duplicating them. The batch
                // writes one IE_Concept row marked main with order 1, one IE_SelectedConcept row,
                // and three IEThreshold rows.
                commandText = @" INSERT INTO PV.IE_Concept (IEId, ConceptId, IsMain, IEOrder, DomainId) 
                                            VALUES (@IEId, @ConceptId, @IsMain, @IEOrder, @DomainId); 

                                        INSERT INTO PV.IE_SelectedConcept (IEId, ConceptId, DomainId) 
                                            VALUES (@IEId, @ConceptId, @DomainId); 

                                        INSERT INTO PV.IEThreshold (Id, DomainId, ConceptId, ConfigurationTypeId, IETaskPVId, Value) 
                                            VALUES (NEWID(), @DomainId, @ConceptId, 0, @IEId, @IEThresholdValue); 
                                        INSERT INTO PV.IEThreshold (Id, DomainId, ConceptId, ConfigurationTypeId, IETaskPVId, Value) 
                                            VALUES (NEWID(), @DomainId, @ConceptId, 1, @IEId, @IEThresholdValue); 
                                        INSERT INTO PV.IEThreshold (Id, DomainId, ConceptId, ConfigurationTypeId, IETaskPVId, Value) 
                                            VALUES (NEWID(), @DomainId, @ConceptId, 2, @IEId, @IEThresholdValue); ";

                // The concept key row is appended only when a key id is present. The same test
                // guards its parameter below.
                if (!importParameters.ImportConcepts[0].ConceptKeyId.IsNullOrEmpty())
                {
                    commandText += @" INSERT INTO PV.IE_IEConceptKey (IEId, IEConceptKeyId, DomainId) 
                                                    VALUES (@IEId, @IEConceptKeyId, @DomainId); ";
                }

                using (var command = session.CreateSqlCommand(commandText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@IEId", importParameters.Id);
                    command.SetParam("@ConceptId", conceptStringValue);
                    command.SetParam("@IsMain", 1);
                    command.SetParam("@IEOrder", 1);
                    // The threshold value comes from GetIEThreshold for the first concept.
                    command.SetParam("@IEThresholdValue", GetIEThreshold(importParameters.ImportConcepts[0].Concept));
                    if (!importParameters.ImportConcepts[0].ConceptKeyId.IsNullOrEmpty())
                    {
                        command.SetParam("@IEConceptKeyId", importParameters.ImportConcepts[0].ConceptKeyId);
                    }
                    command.ExecuteNonQuery();
                }
                // Save IE variables
                foreach (var variable in importParameters.ImportConcepts[0].ImportVariables)
                {
                    // The SQL for each variable is built separately because the column list and
                    // the VALUES list change with the variable's data.
                    var variableQueryText = new StringBuilder();
                    variableQueryText.Append(
                        @" INSERT INTO PV.IE_Variable (IEId, VariableId, ConceptId, ColumnName, ColumnNumber, IsAssociated, IEIsRequired, DomainId, UnitId, IsReferential, IsNaming, ColumnResourceId, IsAssociationLabel, AssociationLabelOrder, CanChooseColumn");
                    // VariableConceptId is appended last in both the column list and the VALUES
                    // list, so the two lists stay aligned.
                    if (variable.VariableConceptId["VariableConceptId"] != null)
                    {
                        variableQueryText.Append(", VariableConceptId) ");
                    }
                    else
                    {
                        variableQueryText = variableQueryText.Append(") ");
                    }
                    // When ColumnResourceId is null or empty, a literal NULL takes its slot and
                    // @ColumnResourceId is never bound. For example, a variable with no resource
                    // and no VariableConceptId gives 15 columns and 15 values, with NULL in the
                    // twelfth place.
                    if (!string.IsNullOrEmpty(variable.ColumnResourceId))
                    {
                        variableQueryText = variableQueryText.Append(
                            @"VALUES (@IEId, @VariableId, @ConceptId, @ColumnName, @ColumnNumber, @IsAssociated, @IEIsRequired, @DomainId, @UnitId, @IsReferential, @IsNaming, @ColumnResourceId, @IsAssociationLabel, @AssociationLabelOrder, @CanChooseColumn");
                    }
                    else
                    {
                        variableQueryText = variableQueryText.Append(
                            @"VALUES (@IEId, @VariableId, @ConceptId, @ColumnName, @ColumnNumber, @IsAssociated, @IEIsRequired, @DomainId, @UnitId, @IsReferential, @IsNaming, NULL, @IsAssociationLabel, @AssociationLabelOrder, @CanChooseColumn");
                    }
                    if (variable.VariableConceptId["VariableConceptId"] != null)
                    {
                        variableQueryText = variableQueryText.Append(", @VariableConceptId);");
                    }
                    else
                    {
                        variableQueryText=variableQueryText.Append(");");
                    }
                    // commandText is reused here. It now holds only this variable's INSERT.
                    commandText = variableQueryText.ToString();

                    using (var command = session.CreateSqlCommand(commandText))
                    {
                        command.SetParam("@IEId", importParameters.Id);
                        command.SetParam("@VariableId", variable.VariablePVId);
                        // The concept id is parsed again from the same value, giving the same
                        // integer as conceptStringValue.
                        command.SetParam("@ConceptId", Convert.ToInt32(importParameters.ImportConcepts[0].Concept.StringValueOf(), CultureInfo.InvariantCulture));
                        if (!string.IsNullOrEmpty(variable.ColumnResourceId))
                        {
                            command.SetParam("@ColumnResourceId", variable.ColumnResourceId);
                        }
                        // The column name is trimmed before it is saved. A null ColumnName throws
                        // here.
                        command.SetParam("@ColumnName", variable.ColumnName.Trim());
                        command.SetParam("@ColumnNumber", variable.ColumnNumber);
                        command.SetParam("@IsAssociated", variable.IsAssociated);
                        command.SetParam("@IEIsRequired", variable.IsRequired);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@UnitId", variable.UnitId);
                        command.SetParam("@IsReferential", variable.IsReferential);
                        command.SetParam("@IsNaming", variable.IsNaming);
                        if( variable.VariableConceptId["VariableConceptId"]!=null)
                        {
                            // The stored value is cast to int before binding, to match the
                            // @VariableConceptId slot added to the SQL above.
                            command.SetParam("@VariableConceptId", (int)variable.VariableConceptId["VariableConceptId"]);
                        }
                        command.SetParam("@IsAssociationLabel", variable.IsAssociationLabel);
                        command.SetParam("@AssociationLabelOrder", variable.AssociationLabelOrder);
                        command.SetParam("@CanChooseColumn", variable.CanChooseColumn);

                        command.ExecuteNonQuery();
                    }
                }
                // Completion is gated on HasViolations rather than on IsSuccess as in the other
                // methods. The delete, the concept batch and every variable insert share this
                // session.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Saves instance right of ie
        /// </summary>
        /// <param name="importParameters"></param>
        /// <param name="connect"></param>
        /// <param name="ieFilter"></param>
        /// <returns></returns>
        public static BusinessResult SaveInstanceRights(IEParametersBase importParameters,
                                                        ConnectBase connect, FilterBase ieFilter)
        {
            var result = new BusinessResult();
            BusinessResult ba;

            // UpdateInstanceRights returns a collection, and that collection is passed to
            // AddInstanceRights as is.
            BusinessResult<RoleInstanceRightCollection> roleInstanceRightCollection =
                InstanceRightDalService.UpdateInstanceRights(importParameters.RoleInstanceRights, connect);
            result.Merge(roleInstanceRightCollection);
            // The add runs only after a successful update that returned at least one right. A null
            // or empty collection skips it.
            if (result.IsSuccess && roleInstanceRightCollection.Value != null && roleInstanceRightCollection.Value.Any())
            {
                // The IE filter is copied into a new RightFilter before it is handed to
                // AddInstanceRights.
                ba = InstanceRightDalService.AddInstanceRights(roleInstanceRightCollection.Value, connect,
                                                               ieFilter.CopyFilterBase(new RightFilter()));
                result.Merge(ba);
            }
            return result;
        }

        /// <summary>
        /// Saves the instance right of the ie task
        /// </summary>
        /// <param name="importParameters"></param>
        /// <returns></returns>
        public static BusinessResult SaveImportInstanceRights(IEParametersBase importParameters)
        {
            var result = new BusinessResult();
            // The domain test also matches rows of the Lanlavik domain, so tasks shared from there
            // get the right as well.
            string commandText = @" UPDATE PV.TaskPV
                                    SET InstanceRightId = @instanceRightId
                                    WHERE Id = @IEId
                                    AND (DomainId = @domainId OR DomainId = @lanlavikDomainId)";
            // Unlike the other methods, this session is opened without a connection argument.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(commandText))
                {
                    // Only the InstanceRightId of the first role right is applied. An empty
                    // RoleInstanceRights fails here.
                    command.SetParam("@instanceRightId", importParameters.RoleInstanceRights[0].InstanceRightId);
                    command.SetParam("@IEId", importParameters.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // The update result is not checked: matching zero rows still counts as
                    // success.
                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Saves iE services.
        /// </summary>
        /// <param name="ieParameters">The ie parameters.</param>
        /// <param name="ieFilter">The ie filter.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult SaveIEPlanification(IEParametersBase ieParameters, FilterBase ieFilter,
                                                         ConnectBase connect, string clientId = null)
        {
            // The planning parameters are saved first. The scheduled settings are saved only if
            // that succeeds, and their result is merged into the same BusinessResult.
            var result = SaveIEPlanificationParameters(ieParameters, ieFilter, connect);
            if (result.IsSuccess)
            {
                // clientId is passed through unchanged and may be null.
                result.Merge(SaveScheduledIESettings(ieParameters, clientId, connect));
            }
            return result;
        }

        #endregion
    }
}
