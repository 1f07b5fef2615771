/*
 * Loads import/export configuration from the database into in-memory parameter objects for an
 * import run. LoadIEPlanification reads one settings row for an IE, preferring the current domain
 * over the shared Lanlavik domain. It then routes the transport fields into either the SFTP or the
 * FTP parameters through SetSFTPParameters or SetFTPParameters. CreateImportVariables reads the
 * variable mappings of one import concept, filters them, and sorts each into the concept-key,
 * referential-key and association-label dictionaries of the passed ImportConcept before linking
 * unit variables through LoadUnitVariable. GetConceptAsso and GetSecondaryConceptAsso gather the
 * concepts that have associated variables, for the main concept at index j and its secondary
 * concepts.
 */
using System.ServiceProcess;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Contracts;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Fills ieParameters in place and, on success, returns that same instance as the result
        /// Value. Only the first row of the ranked query is read. When no row matches, only
        /// ScheduleTaskSettingHour is set, and IsAutoLaunch keeps whatever value the caller passed
        /// in.
        /// </summary>
        public static BusinessResult<IEParametersBase> LoadIEPlanification(IEParametersBase ieParameters, ConnectBase connect)
        {
            BusinessResult<IEParametersBase> businessResult = new BusinessResult<IEParametersBase>();
            // The null check must come before the IESettings access below, which dereferences
            // ieParameters.
            ParameterHelper.CheckNullParameter(ieParameters, "ieParameters");

            if (ieParameters.IESettings == null)
            {
                ieParameters.IESettings = new IESettings();
            }

            // The FTP and SFTP parameters are replaced with fresh objects on every call, so values
            // from an earlier load never survive in the transport kind that this read does not
            // fill.
            ieParameters.IESettings.FTPTransportParameters = new FTPTransportParameters();
            ieParameters.IESettings.FTPTransportParameters.FileTransportParameters = new FileTransportParameters();
            ieParameters.IESettings.SFTPTransportParameters = new SFTPTransportParameters();
            ieParameters.IESettings.SFTPTransportParameters.FileTransportParameters = new FileTransportParameters();

            // Both domain-specific rows and shared Lanlavik-domain rows can match. The ORDER BY
            // ranks current-domain rows (rank 1) before Lanlavik-domain rows (rank 2), so the
            // single row read below is the domain override when one exists. Within a rank, the
            // highest LaunchingId comes first.
            string queryText = @"SELECT  ieSettings.LaunchingId,
                                                    IESettings.TransportKindId,
                                                    ieSettings.IsFileMissingError, 
                                                    IESettings.RecipientLogError, 
                                                    IESettings.RecipientLogSuccess,
                                                    ieFTPSettings.Login,
                                                    ieFTPSettings.Password,
                                                    ieFTPSettings.Host,
                                                    ieFTPSettings.Port,
                                                    ieFTPSettings.FilePath,
                                                    ieFTPSettings.FileName,
                                                    IP.ScheduledTaskSetting.BeginDate,
                                                    IP.ScheduledTaskSetting.IsDisabled,
                                                    ieFTPSettings.IsArchiveDisabled as IsArchiveDisabled,
                                                    PV.TaskPVSetting.TaskPVExecutionModeCode
                                            FROM    PV.IESettings ieSettings
                                            LEFT OUTER JOIN PV.IEFTPSettings ieFTPSettings ON (ieFTPSettings.IESettingsId = ieSettings.Id AND ieFTPSettings.DomainId = ieSettings.DomainId)
                                            LEFT OUTER JOIN IP.ScheduledTaskSetting ON (IP.ScheduledTaskSetting.TaskId = ieSettings.IEId AND IP.ScheduledTaskSetting.DomainId = @domainId)
                                            LEFT OUTER JOIN PV.TaskPVSetting ON (PV.TaskPVSetting.TaskPVId = @IEId AND PV.TaskPVSetting.DomainId = @domainId)
					    					WHERE   ieSettings.IEId = @IEId
                                                AND ieSettings.ThirdId IS NULL
                                                AND (ieSettings.DomainId = @domainId or (ieSettings.DomainId = @LanlavikDomainId))  
                                            ORDER BY CASE 
					                               WHEN ieSettings.DomainId = @LanlavikDomainId THEN 2
					                               WHEN ieSettings.ThirdId IS NULL THEN 1
					                               ELSE 0
				                                 END, LaunchingId desc;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryText))
                {
                    cmd.ClearParams();
                    // @IEId selects the settings row and also matches the TaskPVSetting row
                    // through TaskPVId.
                    cmd.SetParam("@IEId", ieParameters.Id);
                    cmd.SetParam("@IESettingsId", ieParameters.IESettings.SettingsId);
                    // Both domain ids drive the WHERE filter and the ranking, but the
                    // ScheduledTaskSetting and TaskPVSetting joins use the current domain only.
                    cmd.SetParam("@domainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ieParameters.IESettings.LaunchingThirdId = reader.GetNullableValue<Guid>("LaunchingId");

                            // Only the exact code SCHED turns auto launch on. Any other value,
                            // including a different letter case, leaves it off.
                            string paramTaskExecMode = reader.GetStringValue("TaskPVExecutionModeCode");
                            if (paramTaskExecMode == "SCHED")
                            {
                                ieParameters.IsAutoLaunch = true;
                            }
                            else
                            {
                                ieParameters.IsAutoLaunch = false;
                            }

                            // With no ScheduledTaskSetting row, the outer join yields NULL and the
                            // hour defaults to 01:00. Convert.ToDateTime on a time-only string
                            // gives that time on the current date, for example 01:00 today.
                            DateTime? paramDate = reader.GetNullableValue<DateTime>("BeginDate");
                            if (paramDate != null)
                            {
                                ieParameters.ScheduleTaskSettingHour = (DateTime)paramDate;
                            }
                            else
                            {
                                ieParameters.ScheduleTaskSettingHour = Convert.ToDateTime("1:00", CultureInfo.InvariantCulture);
                            }

                            // The flag is read as a short, and only the value 1 counts as true, so
                            // 2 or -1 read as false.
                            if (reader.GetValue<short>("IsFileMissingError") == 1)
                            {
                                ieParameters.IESettings.IsFileMissingError = true;
                            }
                            else
                            {
                                ieParameters.IESettings.IsFileMissingError = false;
                            }

                            ieParameters.IESettings.RecipientLogError = reader.GetStringValue("RecipientLogError");
                            ieParameters.IESettings.RecipientLogSuccess = reader.GetStringValue("RecipientLogSuccess");

                            // Port and IsArchiveDisabled come from the outer-joined FTP settings
                            // table, so they are read as nullable. The helpers keep the defaults
                            // of the fresh transport objects when these are null.
                            int? port = reader.GetNullableValue<int>("Port");
                            short? disabledArchive = reader.GetNullableValue<short>("IsArchiveDisabled");
                            ieParameters.IESettings.TransportKindId = reader.GetValue<int>("TransportKindId");

                            // Only the SFTP kind fills the SFTP parameters. Every other transport
                            // kind, including values not listed in TransportKind, falls back to
                            // the FTP parameters.
                            if (reader.GetValue<int>("TransportKindId") == (int)TransportKind.SFTP)
                            {
                                SetSFTPParameters(ieParameters, port, reader, disabledArchive);
                            }
                            else
                            {
                                SetFTPParameters(ieParameters, port, reader, disabledArchive);
                            }
                        }
                        else
                        {
                            // With no settings row, the same 01:00 default applies.
                            // LaunchingThirdId, TransportKindId and the other IESettings fields
                            // are not touched, and the transport objects stay freshly created.
                            ieParameters.ScheduleTaskSettingHour = Convert.ToDateTime("1:00", CultureInfo.InvariantCulture);
                        }
                    }
                }

                // When businessResult reports failure, Value stays unset and Complete is not
                // called on the session.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = ieParameters;
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Copies the reader's current row into FTPTransportParameters. The host goes to
        /// ServerAdress, whereas the SFTP variant writes it to Host. A null port keeps the fresh
        /// object's port, and any nonzero IsArchiveDisabled, for example 2, reads as true, unlike
        /// the equals-1 test used for IsFileMissingError.
        /// </summary>
        private static void SetFTPParameters(IEParametersBase ieParameters, int? port, DataAccessReaderResult reader, short? disabledArchive)
        {
            ieParameters.IESettings.FTPTransportParameters.FileTransportParameters.FilePath = reader.GetStringValue("FilePath");
            ieParameters.IESettings.FTPTransportParameters.FileName = reader.GetStringValue("FileName");
            ieParameters.IESettings.FTPTransportParameters.Login = reader.GetStringValue("Login");
            ieParameters.IESettings.FTPTransportParameters.Password = reader.GetStringValue("Password");
            if (port != null)
            {
                ieParameters.IESettings.FTPTransportParameters.Port = (int)port;
            }

            if (disabledArchive != null)
            {
                ieParameters.IESettings.FTPTransportParameters.IsArchiveDisabled = disabledArchive != 0;
            }

            ieParameters.IESettings.FTPTransportParameters.ServerAdress = reader.GetStringValue("Host");
        }

        /// <summary>
        /// Mirrors SetFTPParameters for SFTPTransportParameters. It must run while the reader is
        /// still on the row read in LoadIEPlanification, because it takes its columns straight from
        /// that row.
        /// </summary>
        private static void SetSFTPParameters(IEParametersBase ieParameters, int? port, DataAccessReaderResult reader, short? disabledArchive)
        {
            ieParameters.IESettings.SFTPTransportParameters.FileTransportParameters.FilePath = reader.GetStringValue("FilePath");
            ieParameters.IESettings.SFTPTransportParameters.FileName = reader.GetStringValue("FileName");
            ieParameters.IESettings.SFTPTransportParameters.Login = reader.GetStringValue("Login");
            ieParameters.IESettings.SFTPTransportParameters.Password = reader.GetStringValue("Password");
            if (port != null)
            {
                ieParameters.IESettings.SFTPTransportParameters.Port = (int)port;
            }

            if (disabledArchive != null)
            {
                ieParameters.IESettings.SFTPTransportParameters.IsArchiveDisabled = disabledArchive != 0;
            }

            ieParameters.IESettings.SFTPTransportParameters.Host = reader.GetStringValue("Host");
        }

        /// <summary>
        /// Returns the distinct concepts that have at least one associated variable in
        /// ImportConcepts[j], plus Concept.UNIT and the secondary concepts. It returns an empty
        /// list when that entry is null or has no variables.
        /// </summary>
        private static List<Concept> GetConceptAsso(ImportParameters importParameters, int j)
        {
            List<Concept> conceptAsso = new List<Concept>();
            if (importParameters.ImportConcepts[j] != null && importParameters.ImportConcepts[j].ImportVariables != null && importParameters.ImportConcepts[j].ImportVariables.Count > 0)
            {
                conceptAsso = importParameters.ImportConcepts[j]
                    .ImportVariables.Where(item => item.IsAssociated == true)
                    .Select(variable => variable.Concept)
                    .Distinct()
                    .ToList();

                if (conceptAsso != null)
                {
                    // FirstOrDefault returns the zero value of Concept when no variable has an
                    // associated unit variable. UNIT is therefore added only when at least one
                    // such variable exists and the first one has a nonzero concept. Because UNIT
                    // is added after Distinct, it can appear twice if it was already among the
                    // associated concepts.
                    if (importParameters.ImportConcepts[j]
                        .ImportVariables.Where(asso => asso.UnitVariable != null && asso.UnitVariable.IsAssociated == true)
                        .Select(assovar => assovar.Concept)
                        .FirstOrDefault() != 0)
                    {
                        conceptAsso.Add(Concept.UNIT);
                    }
                }
                else
                {
                    conceptAsso = importParameters.ImportConcepts[j].ImportVariables.Where(asso => asso.UnitVariable != null && asso.UnitVariable.IsAssociated == true)
                    .Select(assovar => assovar.Concept)
                    .ToList();
                }

                // Secondary concepts are appended to the same list without a further Distinct.
                if (importParameters.ImportConcepts[j].ImportSecondaryConcept != null && importParameters.ImportConcepts[j].ImportSecondaryConcept.Count > 0)
                {
                    conceptAsso = GetSecondaryConceptAsso(importParameters.ImportConcepts[j].ImportSecondaryConcept, conceptAsso);
                }
            }

            return conceptAsso;
        }

        /// <summary>
        /// For each secondary import concept, appends the distinct concepts of its associated
        /// variables to conceptAsso and returns that same list instance. Distinct works per
        /// secondary concept only, so two secondaries that both associate concept X add X twice.
        /// </summary>
        private static List<Concept> GetSecondaryConceptAsso(List<ImportConcept> importSecondaryConcept, List<Concept> conceptAsso)
        {
            foreach (ImportConcept item in importSecondaryConcept)
            {
                List<Concept> secondaryConceptAsso = item.ImportVariables.Where(item => item.IsAssociated == true)
                                                                         .Select(variable => variable.Concept)
                                                                         .Distinct()
                                                                         .ToList();

                if (secondaryConceptAsso != null)
                {
                    conceptAsso.AddRange(secondaryConceptAsso);
                }
            }

            return conceptAsso;
        }

        /// <summary>
        /// Fonction de création variables import
        /// </summary>
        /// <param name="connect">La connexion en cours</param>
        /// <param name="importId">Identifiant de l'import en cours de déroulement</param>
        /// <param name="ieFilter">Les informations du filtre d'import</param>
        /// <param name="importConcept">Le concept d'import en cours</param>
        /// <returns>Les variables d'import</returns>
        private ImportConcept CreateImportVariables(Progiciel.Data.Connect connect, Guid importId, IEFilter ieFilter, ImportConcept importConcept, bool isBO, FunctionManager functionManager)
        {
            // Reads every IE_Variable mapping of importConcept.Concept for this import, across the
            // current and Lanlavik domains, and fills importConcept itself. The returned object is
            // that same instance, or null when the query yields no row.
            SqlCommand command;
            SqlDataReader dataReader;
            ImportConcept tempImportConcept = null;
            ImportVariable tempImportVariable;
            List<ImportVariable> listRN = null;
            List<Concept> conceptLinkeds = null;
            List<Concept> conceptLinkedRNs = null;
            #region --------------request--------------
            // IsInImportedConceptKey is 1 when the variable, or its main variable through
            // ISNULL(MainVariableId, Id), belongs to a concept key defined for this import and
            // concept. IsInRecognizedConceptKey is 1 when the variable's own concept differs from
            // the imported concept.
            string queryText = @" SELECT PV.Variable.Id as VariablePVId,
                                        PV.Variable.MainVariableId as MainVariableId,
                                        PV.Variable.Code as VariablePVCode,
                                        PV.Variable.ConceptId as VariableConcept,
                                        PV.Variable.VariableTypeKindId as VariableTypeKindId,
                                        PV.Variable.MaxLength as MaxLength,
                                        PV.IE_Variable.ConceptId as ImportConcept,
                                        PV.IE_Variable.VariableConceptId as VariableConceptId,
                                        PV.IE_Variable.ColumnName as ColumnName,
                                        " + SqlQueryService.GetResourceStringFromTarget("PV.IE_Variable.ColumnResourceId", "ColumnNameTrad") + @",
                                        PV.IE_Variable.ColumnResourceId as ColumnResourceId,
                                        PV.IE_Variable.ColumnNumber as ColumnNumber,
                                        PV.IE_Variable.IsAssociated as IsAssociated,
                                        PV.IE_Variable.UnitId as UnitId,
                                        PV.IE_Variable.IsReferential as IsReferential,
                                        PV.Variable.IsKeptInTraceMode as IsKeptInTraceMode,
                                        PV.IE_Variable.IsNaming as IsNaming,
                                        PV.Variable.UnitVariableId as UnitVariableId,
                                        PV.IE_Variable.IEIsRequired as IsRequired,
                                        (CASE
                                            WHEN (ISNULL(PV.Variable.MainVariableId,PV.Variable.Id) IN (
                                                        SELECT  PV.IEConceptKey_Variable.VariableId as VariablePVId
                                                        FROM    PV.IE_IEConceptKey
                                                            INNER JOIN PV.IEConceptKey ON PV.IEConceptKey.ConceptId = @ImportConcept AND PV.IEConceptKey.Id = PV.IE_IEConceptKey.IEConceptKeyId
                                                            INNER JOIN PV.IEConceptKey_Variable ON PV.IEConceptKey_Variable.IEConceptKeyId = PV.IE_IEConceptKey.IEConceptKeyId
                                                        WHERE (PV.IE_IEConceptKey.DomainId = @LanlavikDomainId OR PV.IE_IEConceptKey.DomainId = @DomainId)
                                                        AND PV.IE_IEConceptKey.IEId = @ImportId))
                                            THEN 1
                                            ELSE 0
                                         END) as IsInImportedConceptKey,
                                        (CASE
                                            WHEN (PV.Variable.ConceptId <> @ImportConcept)
                                            THEN 1
                                            ELSE 0
                                         END) as IsInRecognizedConceptKey,
                                        PV.IE_Variable.IsAssociationLabel as IsAssociationLabel,
                                        PV.IE_Variable.AssociationLabelOrder as AssociationLabelOrder,
                                        PV.IE_Variable.CanChooseColumn as CanChooseColumn ";
            // Rows come ordered by column number, then main variable, then association label
            // order. ImportVariables and the key and label lists are filled in that order.
            queryText += @"    FROM PV.Variable
                                        INNER JOIN PV.IE_Variable ON PV.IE_Variable.VariableId = PV.Variable.Id
                                    WHERE (PV.Variable.DomainId = @LanlavikDomainId OR PV.Variable.DomainId = @DomainId)
                                        AND (PV.IE_Variable.DomainId = @LanlavikDomainId OR PV.IE_Variable.DomainId = @DomainId)
                                        AND PV.IE_Variable.ConceptId = @ImportConcept
                                        AND PV.IE_Variable.IEId = @ImportId
                                    ORDER BY ColumnNumber, MainVariableId, AssociationLabelOrder;";
            #endregion
            using (command = (SqlCommand)connect.CreateSqlCommand(queryText))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImportId", importId));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ImportConcept", (int)importConcept.Concept));

                // The flag is reset to false before any row of this call is processed.
                _isFarmRightManaged = false;
                dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    // Every row points tempImportConcept at the same importConcept. After the loop
                    // it is therefore non-null exactly when at least one row was read, even if
                    // every row was filtered out.
                    tempImportConcept = importConcept;
                    tempImportVariable = InitImportVariable(dataReader, tempImportConcept);
                    // With FilterInfoLevels.KnownVariables, every row is kept without calling
                    // AuthorizeVariableTreatment. Otherwise the default filter settings, the
                    // function rights and isBO decide.
                    if (ieFilter.FilterInfoLevels == FilterInfoLevels.KnownVariables || AuthorizeVariableTreatment(ieFilter.DefaultFilterSettings, tempImportConcept.Concept, tempImportVariable, functionManager, isBO))
                    {
                        short? isAssoLabel = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsAssociationLabel");
                        #region ConceptKey
                        // Variables of another concept are sorted three ways. Referential ones go
                        // into ConceptAndKeyVariableRNs. Non-label ones go with their full
                        // variable into ConceptAndKeyVariables. Association labels, meaning any
                        // nonzero flag, are added by concept only through AddNewAssoRecoKey. The
                        // same listRN reference is passed to both AddNewRecoKey calls across all
                        // rows.
                        if (SqlQueryService.GetIntFromDataReader(dataReader, "IsInRecognizedConceptKey") == 1)
                        {
                            if (tempImportVariable.IsReferential)
                            {
                                tempImportConcept.ConceptAndKeyVariableRNs = AddNewRecoKey(tempImportVariable, ref listRN, tempImportConcept.ConceptAndKeyVariableRNs, ref conceptLinkedRNs);
                            }
                            else if (isAssoLabel == null || isAssoLabel.Value == 0)
                            {
                                tempImportConcept.ConceptAndKeyVariables = AddNewRecoKey(tempImportVariable, ref listRN, tempImportConcept.ConceptAndKeyVariables, ref conceptLinkeds);
                            }
                            else
                            {
                                tempImportConcept.ConceptAndKeyVariables = AddNewAssoRecoKey(tempImportVariable.Concept, tempImportConcept.ConceptAndKeyVariables, ref conceptLinkeds);
                            }
                        }

                        // This is checked independently of the branch above, so a row flagged in
                        // both columns is filed in both places. Imported-key variables are grouped
                        // under the imported concept itself: for an import of concept X, they go
                        // to ConceptAndKeyVariables[X].
                        if (SqlQueryService.GetIntFromDataReader(dataReader, "IsInImportedConceptKey") == 1)
                        {
                            if (tempImportConcept.ConceptAndKeyVariables == null)
                            {
                                tempImportConcept.ConceptAndKeyVariables = new Dictionary<Concept, List<ImportVariable>>();
                            }

                            if (tempImportConcept.ConceptAndKeyVariables.ContainsKey(tempImportConcept.Concept))
                            {
                                tempImportConcept.ConceptAndKeyVariables[tempImportConcept.Concept].Add(tempImportVariable);
                            }
                            else
                            {
                                tempImportConcept.ConceptAndKeyVariables.Add(tempImportConcept.Concept, new List<ImportVariable>() { tempImportVariable });
                            }
                        }

                        // Referential variables in neither key also reach the referential
                        // dictionary. As a result, every referential row lands there except one
                        // flagged only as an imported-key variable.
                        if (SqlQueryService.GetIntFromDataReader(dataReader, "IsInImportedConceptKey") == 0 && SqlQueryService.GetIntFromDataReader(dataReader, "IsInRecognizedConceptKey") == 0 && tempImportVariable.IsReferential)
                        {
                            tempImportConcept.ConceptAndKeyVariableRNs = AddNewRecoKey(tempImportVariable, ref listRN, tempImportConcept.ConceptAndKeyVariableRNs, ref conceptLinkedRNs);
                        }
                        #endregion

                        // This runs for every authorized row, whether it is a key or not. Here
                        // only a flag of exactly 1 counts, whereas the recognized-key branch above
                        // treats any nonzero flag as a label.
                        CreateAssociationLabelVariables(tempImportConcept, tempImportVariable, isAssoLabel);

                        // In BO mode only variables with a column name are listed, yet rows
                        // without one have already been placed in the key and label dictionaries
                        // above.
                        if (!isBO || !string.IsNullOrEmpty(tempImportVariable.ColumnName))
                        {
                            tempImportConcept.ImportVariables.Add(tempImportVariable);
                        }
                    }
                }
                // The reader is closed before the linked-concept helpers receive the same
                // connection. Without multiple active result sets, a SqlConnection allows only one
                // open data reader.
                dataReader.Close();

                // conceptLinkeds and conceptLinkedRNs stay null unless the add helpers above
                // filled them through their ref arguments.
                CreateLinkedConcept(conceptLinkeds, tempImportConcept, connect);
                CreateLinkedConceptRN(conceptLinkedRNs, tempImportConcept, connect);
            }

            // Unit variables are linked only outside BO mode, and only after all rows are in
            // ImportVariables, because a unit variable can come from any row.
            if (tempImportConcept != null && !isBO)
            {
                LoadUnitVariable(tempImportConcept);
            }

            return tempImportConcept;
        }

        /// <summary>
        /// Création du label d'association de l'import 
        /// </summary>
        /// <param name="tempImportConcept">Le concept à importer</param>
        /// <param name="tempImportVariable">La variable à importer</param>
        /// <param name="isAssoLabel">Label d'association existe</param>
        private static void CreateAssociationLabelVariables(ImportConcept tempImportConcept, ImportVariable tempImportVariable, short? isAssoLabel)
        {
            // Only a flag of exactly 1 files the variable; null, 0 and other values do nothing.
            // Variables are grouped by their own concept, and the dictionary is created on first
            // use. For example, two label variables of concept Y end up in
            // AssociationLabelVariables[Y] in query order.
            if (isAssoLabel != null)
            {
                if (isAssoLabel == 1)
                {
                    if (tempImportConcept.AssociationLabelVariables == null)
                    {
                        tempImportConcept.AssociationLabelVariables = new Dictionary<Concept, List<ImportVariable>>();
                    }

                    if (tempImportConcept.AssociationLabelVariables.ContainsKey(tempImportVariable.Concept))
                    {
                        tempImportConcept.AssociationLabelVariables[tempImportVariable.Concept].Add(tempImportVariable);
                    }
                    else
                    {
                        tempImportConcept.AssociationLabelVariables.Add(tempImportVariable.Concept, new List<ImportVariable>() { tempImportVariable });
                    }
                }
            }
        }

        /// <summary>
        /// Chargement la variable Unité
        /// </summary>
        /// <param name="tempImportConcept">Le concept à importer</param>
        private static void LoadUnitVariable(ImportConcept tempImportConcept)
        {
            // Replaces each placeholder UnitVariable with the matching row from ImportVariables
            // and removes that row from the top level, so a unit column appears only nested under
            // its variable. For example, [A with unit id U, Ucol with id U] becomes [A] with
            // A.UnitVariable set to Ucol.
            ImportVariable impVar;
            // ToList takes a snapshot first. This is needed because the loop removes items from
            // ImportVariables, and enumerating that list directly while removing would throw.
            foreach (ImportVariable item in tempImportConcept.ImportVariables.Where(importVariable => importVariable.UnitVariable != null && !GuidHelper.IsNullOrEmpty(importVariable.UnitVariable.VariablePVId)).ToList())
            {
                // If no row has that id, FirstOrDefault yields null, and that null replaces
                // UnitVariable.
                impVar = tempImportConcept.ImportVariables.FirstOrDefault(unitVariable => unitVariable.VariablePVId == item.UnitVariable.VariablePVId);
                item.UnitVariable = impVar;
                tempImportConcept.ImportVariables.Remove(impVar);
            }
        }
    }
}
