/*
 * Builds import and export data from the PV database for the IEDalService partial class.
 * CreateLinkedConceptRN reads the referential keys of each given concept and uses FindKey to pick
 * the first key whose variables all appear in the import. It then appends any missing key
 * variables to that concept's linked list. GetPlotAuthorizedWithOAD narrows a list of plots to
 * those on the current user's farms that pass HasValidateCommand, optionally matching a
 * fertilizing OAD. CreateIEParameter fills an IEParametersBase from the IE row.
 * CreateExportsParameters lists the exports the user may see, capped by a threshold and then
 * filtered by computed rights.
 */
#region USING

using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Transactions;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third;

using Lanlavik.Progiciel.Data;


#endregion

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service de chargement, modification d'imports ou exports
    /// </summary>
    public partial class IEDalService 
    {
        /// <summary>
        /// For each concept in conceptsForFindingKeys, loads the concept's referential keys, lets
        /// FindKey choose one, and makes sure the concept's entry in
        /// tempImportConcept.ConceptAndKeyVariableRNs holds an import variable for every variable
        /// of that key. A null or empty concept list does nothing, and no query is run.
        /// </summary>
        private void CreateLinkedConceptRN(List<Concept> conceptsForFindingKeys, ImportConcept tempImportConcept, Connect connect)
        {
            string query;
            SqlCommand command;
            Dictionary<Guid, List<Guid>> possibleKeys = null;
            List<Guid> variablesWhoFormKey = null;
            // tempKeyId is declared once for all concepts, but FindKey overwrites it through ref
            // on each call, so a stale value is never used after a successful match.
            Guid tempKeyId = Guid.Empty;

            // Rows are sorted by default key first, then by number of variables in the key, then
            // by key Id. Because K.Id is the last sort term, all rows of one key are adjacent. The
            // grouping loop below depends on this: a key split across non-adjacent rows would be
            // added twice to the dictionary, and Add would throw.
            query = @"SELECT IEConceptKeyId AS IEConceptKeyId, VariableId AS VariableId, K.IsDefaultKey, T_NB AS NbVariableInKey
                                            FROM PV.IEConceptKey AS K
                                            INNER JOIN PV.IEConceptKey_Variable AS KV ON K.Id = KV.IEConceptKeyId
                                            INNER JOIN
                                                    (   SELECT ConceptId, IsDefaultKey, K1.ID, COUNT(1) AS T_NB 
                                                        FROM PV.IEConceptKey AS K1
                                                        INNER JOIN PV.IEConceptKey_Variable AS KV1 ON K1.Id = KV1.IEConceptKeyId
                                                        WHERE K1.ConceptId = @ConceptId
                                                        AND K1.DomainId = @DomainId
                                                        AND KV1.DomainId = @DomainId
                                                        GROUP BY ConceptId, K1.ID, IsDefaultKey
                                                    ) AS T_Temp ON K.ConceptId=T_TEMP.ConceptId AND K.ID=T_TEMP.ID
                                            WHERE K.IsReferential = 1
                                            AND K.DomainId = @DomainId
                                            ORDER BY K.IsDefaultKey DESC, T_TEMP.T_NB DESC, K.Id;";

            if (conceptsForFindingKeys != null
                && conceptsForFindingKeys.Count > 0)
            {
                Guid tempCurrentConceptKeyId, currentConceptKeyId;
                ImportVariable tempImportVariable;

                foreach (Concept variablesConceptId in conceptsForFindingKeys)
                {
                    // State is reset for each concept so that keys and variables of one concept
                    // never leak into the next.
                    possibleKeys = null;
                    currentConceptKeyId = Guid.Empty;
                    variablesWhoFormKey = null;

                    using (command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        // The concept's string value is parsed as an invariant-culture integer; a
                        // value that is not an integer string makes Convert.ToInt32 throw a
                        // FormatException.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(variablesConceptId), System.Globalization.CultureInfo.InvariantCulture)));

                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                tempCurrentConceptKeyId = SqlQueryService.GetGuidFromDataReader(dr, "IEConceptKeyId");

                                // A change of IEConceptKeyId closes the previous key's group and
                                // starts a new variable list for the key just read.
                                if (tempCurrentConceptKeyId != currentConceptKeyId)
                                {
                                    if (possibleKeys == null)
                                    {
                                        possibleKeys = new Dictionary<Guid, List<Guid>>();
                                    }

                                    // On the first row currentConceptKeyId is still Guid.Empty, so
                                    // there is no finished group to store yet.
                                    if (currentConceptKeyId != Guid.Empty)
                                    {
                                        possibleKeys.Add(currentConceptKeyId, variablesWhoFormKey);
                                    }

                                    variablesWhoFormKey = new List<Guid>();
                                    currentConceptKeyId = tempCurrentConceptKeyId;
                                }
                                variablesWhoFormKey.Add(SqlQueryService.GetGuidFromDataReader(dr, "VariableId"));
                            }
                        }

                        if (possibleKeys != null)
                        {
                            // The last group is never closed inside the loop, so it is stored
                            // here. For example, rows (K1,V1), (K1,V2), (K2,V3) give {K1:[V1,V2],
                            // K2:[V3]}: K1 is stored when K2 appears, and K2 is stored here.
                            possibleKeys.Add(currentConceptKeyId, variablesWhoFormKey);

                            //voir si les variables de l'import rattaché appartiennent à une des clés possibles trouvées
                            if (FindKey(tempImportConcept, possibleKeys, ref tempKeyId, out tempImportVariable))
                            {
                                // tempKeyId now identifies the chosen key, and its variable list
                                // replaces the list left over from the read loop.
                                variablesWhoFormKey = possibleKeys.First(keyId => keyId.Key == tempKeyId).Value;

                                //s'il existe des regles et qu'il y a des variables de cet import rattachées
                                List<ImportVariable> tempImportVariables = tempImportConcept.ConceptAndKeyVariableRNs[variablesConceptId];
                                // Key variables are added only when the concept already has at
                                // least one linked import variable. A null or empty list is left
                                // unchanged.
                                if (tempImportVariables != null && tempImportVariables.Count > 0)
                                {
                                    bool isInTempImportVariable = false;
                                    foreach (Guid keyId in variablesWhoFormKey)
                                    {
                                        isInTempImportVariable = false;
                                        foreach (ImportVariable tempImportVariableTest in tempImportVariables)
                                        {
                                            // A key variable counts as present if it equals an
                                            // import variable's own VariablePVId, or its
                                            // MainVariablePVId when that is set.
                                            if (keyId == tempImportVariableTest.VariablePVId || (!GuidHelper.IsNullOrEmpty(tempImportVariableTest.MainVariablePVId) && keyId == tempImportVariableTest.MainVariablePVId))
                                            {
                                                isInTempImportVariable = true;
                                                break;
                                            }
                                        }

                                        // FindKey matched every variable of this key using the
                                        // same VariablePVId or MainVariablePVId test that the
                                        // lookup below uses, so the lookup finds the variable to
                                        // append.
                                        if (!isInTempImportVariable)
                                        {
                                            // First throws if no import variable has this
                                            // VariablePVId or MainVariablePVId.
                                            tempImportConcept.ConceptAndKeyVariableRNs[variablesConceptId].Add(tempImportConcept.ImportVariables.First(variable => variable.VariablePVId == keyId || variable.MainVariablePVId == keyId));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks possibleKeys in the dictionary's enumeration order and returns true at the first
        /// key whose variables all match an import variable by VariablePVId or MainVariablePVId.
        /// For example, {K1:[A,B], K2:[C]} against an import holding A and C fails on K1 at B and
        /// succeeds on K2, returning true with tempKeyId = K2. tempImportVariable ends as the match
        /// for the found key's last variable.
        /// </summary>
        private static bool FindKey(ImportConcept tempImportConcept, Dictionary<Guid, List<Guid>> possibleKeys, ref Guid tempKeyId, out ImportVariable tempImportVariable)
        {
            bool keyFound = false;
            tempImportVariable = null;
            foreach (KeyValuePair<Guid, List<Guid>> tempIEConceptKey in possibleKeys)
            {
                // keyFound starts true for each key and is cleared at the first variable with no
                // matching import variable. A key with no variables would therefore count as
                // found.
                keyFound = true;

                // tempKeyId is written before the variables are checked, so after a false return
                // it holds the last key tried rather than a match.
                tempKeyId = tempIEConceptKey.Key;

                foreach (Guid partOfKeyVariableId in tempIEConceptKey.Value)
                {
                    tempImportVariable = tempImportConcept.ImportVariables.FirstOrDefault(variable => variable.VariablePVId == partOfKeyVariableId || variable.MainVariablePVId == partOfKeyVariableId);
                    if (tempImportVariable == null)
                    {
                        keyFound = false;
                        break;
                    }
                }
                if (keyFound)
                {

                    break;
                }
            }
            // An empty possibleKeys returns false, since the loop never runs.
            return keyFound;
        }

        /// <summary>
        /// Obtenir adhérent qui habilite la commande d'apport
        /// </summary>
        /// <param name="plotIds">List of PlotIds</param> 
        /// <param name="oADFertilizingId">OADFertilizingId from EPLAN</param>
        /// <param name="harvestYearId">Harvest Year</param>
        /// <returns>renvoie un businessResult avec la liste des ids des plots dont le user courrant</returns>
        /// <include file='../../../............XDoc/PV.Core.Contracts/Doc/PV.Core.Contracts.IIEService.doc.xml' path='GetPlotAuthorizedWithOAD/*' />
        public static BusinessResult<List<Guid>> GetPlotAuthorizedWithOAD(List<Guid> plotIds, Guid oADFertilizingId, Guid harvestYearId)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            string query;
            SqlCommand command;
            SqlDataReader dr;

            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            LoadThirdService thirdLoadService = new LoadThirdService();
            BusinessResult innerBusinessResult;
            // Farm ids come from the current user. Each one is tested below before it can be used
            // as a filter.
            List<Guid> currentUserFarmList = thirdLoadService.LoadCurrentUserFarmIds(out innerBusinessResult);
            List<Guid> authorizedFarmList = new List<Guid>();

            // Each farm is checked with HasValidateCommand, with the last argument false. Only
            // farms whose result Value is true go into the @FarmIds table.
            foreach (Guid farmId in currentUserFarmList)
            {
                if (HasValidateCommand(farmId, oADFertilizingId, harvestYearId, false).Value)
                {
                    authorizedFarmList.Add(farmId);
                }
            }

            // RequiresNew runs the query in its own transaction, independent of any ambient
            // transaction.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        // The inner join on @FarmIds keeps only plots of authorized farms, and the
                        // IN clause keeps only the requested plots. An empty authorized farm list
                        // therefore yields an empty result. The left joins bring in fertilizing
                        // data only for the optional OAD filter.
                        query = @"SELECT     PV.Plot.Id 
                                             FROM       PV.Plot 
                                             INNER JOIN @FarmIds F ON (PV.Plot.FarmId = F.Id)                                              
                                             LEFT OUTER JOIN PV.FertiPlot On PV.FertiPlot.PlotId = PV.Plot.Id
                                             LEFT OUTER JOIN PV.FertiPlotOAD On PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId 

                                             WHERE      PV.Plot.DomainId = @DomainId 
                                               AND      PV.Plot.Id IN (SELECT Id FROM @PlotIds) 
                                            ";

                        //s'il y a un oad on filtre dessus
                        if (!GuidHelper.IsNullOrEmpty(oADFertilizingId))
                        {
                            // Filtering on a FertiPlotOAD column drops plots that have no
                            // FertiPlot or FertiPlotOAD row, so the left joins behave like inner
                            // joins only when an OAD is given. A plot is returned once per joined
                            // FertiPlot row.
                            query += " AND PV.FertiPlotOAD.OADFertilizingId = @OADFertilizingId";
                        }

                        using (command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            // This parameter fills @DomainId with the current domain, whereas
                            // CreateLinkedConceptRN uses the Lanlavik domain parameter.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", authorizedFarmList));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                            // The OAD parameter is added under the same test that appended its
                            // clause, so the SQL text and its parameters stay in step.
                            if (!GuidHelper.IsNullOrEmpty(oADFertilizingId))
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OADFertilizingId", oADFertilizingId));
                            }

                            using (dr = command.ExecuteReader())
                            {
                                List<Guid> valueList = new List<Guid>();
                                while (dr.Read())
                                {
                                    valueList.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
                                }
                                // Value is assigned only after every row is read. When a
                                // SqlException occurs, it is not set here.
                                businessResult.Value = valueList;
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // SQL errors become business violations in the result instead of propagating.
                    // Other exception types are not caught here.
                    new SqlDataExceptionHandler<List<Guid>>().Analyze(e, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Reads the IE row for ieId from the current or the Lanlavik domain and copies its format,
        /// converter, right and scheduling settings into the caller's ieParameters, which is also
        /// returned as Value.
        /// </summary>
        private static BusinessResult<IEParametersBase> CreateIEParameter(Guid ieId, Connect connect, IEParametersBase ieParameters, FilterBase filter)
        {
            BusinessResult<IEParametersBase> businessResult = new BusinessResult<IEParametersBase>();

            //récupérer import
            string query = @"SELECT PV.IEFormatTxtCsv.IsFirstRowHeader as IsFirstRowHeader,
                                                PV.IEFormatTxtCsv.ColumnSeparator as ColumnSeparator,
                                                PV.IEFormatTxtCsv.DecimalSeparator as DecimalSeparator,
                                                PV.IEFormatTxtCsv.CharSystem as CharSystem,
                                                PV.IEFormatTxtCsv.StringSeparator as StringSeparator,
                                                PV.IEFormatTxtCsv.FormatDate as FormatDate,
                                                PV.IEFormat.IsSpecific as IsSpecific,
                                                PV.IEFormat.NameResourceId as IEFormatNameResourceId, 
                                                PV.IEFormat.Extension as IEFormatExtension, 
                                                PV.IE.ImportCategoryId as ImportCategoryId,
                                                PV.TaskPVSetting.TaskPVExecutionModeCode,                                   
                                                PV.IE.Id as Id,
                                                PV.IE.NeedCallWebService as NeedCallWebService,
                                                PV.IEFormatTxtCsv.IEId as IEFormatIEId,
                                                PV.IE.IEFormatId as FormatId,
                                                PV.IEConverter.Id as IdConverter,
                                                PV.IEConverter.Version as Version,
                                                PV.IEConverter.TypeName as TypeName,
                                                PV.IEConverter.AssemblyName as AssemblyName, 
                                                PV.IE.Comment as Comment, 
                                                PV.TaskPV.InstanceRightId,
                                                PV.TaskPV.Name as ImportNameBis,
											    PV.TaskPV.IsSchedulable as IsSchedulable," + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "ImportName") + @" FROM PV.IE 
                                                INNER JOIN PV.TaskPV ON PV.TaskPV.Id = IE.Id
                                                LEFT OUTER JOIN PV.TaskPVSetting ON PV.TaskPVSetting.TaskPVId = PV.TaskPV.Id                          
                                                INNER JOIN PV.IEFormat ON PV.IE.IEFormatId = PV.IEFormat.Id
                                                LEFT OUTER JOIN PV.IEFormatTxtCsv ON (PV.IEFormatTxtCsv.IEId = PV.IE.Id AND (PV.IEFormatTxtCsv.DomainId = @DomainId OR PV.IEFormatTxtCsv.DomainId = @LanlavikDomainId))
                                                LEFT OUTER JOIN PV.IEConverter ON PV.IEConverter.Id = PV.IEFormat.IEConverterId
                                                WHERE PV.IE.Id = @ImportId
                                                AND (PV.IE.DomainId = @DomainId OR PV.IE.DomainId = @LanlavikDomainId)
                                                AND (PV.IEFormat.DomainId = @DomainId OR PV.IEFormat.DomainId = @LanlavikDomainId)
                                                ORDER BY CASE 
													                               WHEN PV.IE.DomainId = @LanlavikDomainId THEN 2					                               
													                               ELSE 1
								                                 END;";

            // The session reports into businessResult and is completed only when no violation was
            // recorded.
            using (DataAccessSession<SqlDataExceptionHandlerImportParameters> session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@ImportId", ieId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every row overwrites the fields. Rows are sorted with current-domain
                            // rows first and Lanlavik-domain rows last, so when both domains
                            // return a row, the Lanlavik row's values are the ones kept.
                            ieParameters.Id = reader.GetGuidValue("Id");
                            ieParameters.FormatId = reader.GetValue<int>("FormatId");
                            ieParameters.IEFormatNameResourceId = reader.GetStringValue("IEFormatNameResourceId");
                            ieParameters.IEFormatExtension = reader.GetStringValue("IEFormatExtension");
                            // ImportName is the translated resource text. When it is empty, the
                            // untranslated TaskPV name is used.
                            ieParameters.Name = reader.GetStringValue("ImportName");

                            //cas ou la traduction n'existe pas
                            if (string.IsNullOrEmpty(ieParameters.Name))
                            {
                                ieParameters.Name = reader.GetStringValue("ImportNameBis");
                            }

                            ieParameters.CategoryId = reader.GetValue<int>("ImportCategoryId");
                            // Flags stored as short values map to true only when the value is 1.
                            ieParameters.IsSpecific = reader.GetValue<short>("IsSpecific") == 1;
                            ieParameters.Comment = reader.GetStringValue("Comment");

                            Guid? IEFormatIEId = reader.GetNullableValue<Guid>("IEFormatIEId");

                            // A fresh format object is created for every row. CSV settings are
                            // copied only when an IEFormatTxtCsv row was joined and FormatId is
                            // not 3; otherwise the object keeps its defaults.
                            ieParameters.IEFormat = new IEFormatTxtCsvV1();
                            if (!GuidHelper.IsNullOrEmpty(IEFormatIEId)
                                && ieParameters.FormatId != 3)
                            {
                                ieParameters.IEFormat.CharSys = EnumHelperPV.EnumValueOf<CharSystem>(reader.GetStringValue("CharSystem"));
                                ieParameters.IEFormat.ColumnSep = EnumHelperPV.EnumValueOf<ColumnSeparator>(reader.GetStringValue("ColumnSeparator"));
                                ieParameters.IEFormat.DecimalSep = EnumHelperPV.EnumValueOf<DecimalSeparator>(reader.GetStringValue("DecimalSeparator"));
                                ieParameters.IEFormat.FileFormatDate = EnumHelperPV.EnumValueOf<FormatDate>(reader.GetStringValue("FormatDate"));
                                ieParameters.IEFormat.StringSep = EnumHelperPV.EnumValueOf<StringSeparator>(reader.GetStringValue("StringSeparator"));
                                ieParameters.IEFormat.IsFirstRowHeader = reader.GetValue<short>("IsFirstRowHeader") == 1;
                            }
                            // NeedCallWS is set whether or not CSV settings were copied.
                            ieParameters.IEFormat.NeedCallWS = reader.GetValue<short>("NeedCallWebService") == 1;

                            // A converter is built only when AssemblyName is non-empty. Otherwise
                            // IEConverter keeps whatever value ieParameters already had, and the
                            // same holds for RoleInstanceRights below.
                            if (!string.IsNullOrEmpty(reader.GetStringValue("AssemblyName")))
                            {
                                ieParameters.IEConverter = new IEConverter();
                                ieParameters.IEConverter.Id = reader.GetGuidValue("IdConverter");
                                ieParameters.IEConverter.AssemblyName = reader.GetStringValue("AssemblyName");

                                ieParameters.IEConverter.TypeName = reader.GetStringValue("TypeName");
                                ieParameters.IEConverter.Version = reader.GetStringValue("Version");
                            }

                            // When the task has an instance right, RoleInstanceRights is replaced
                            // by a new collection holding one entry that carries only that right's
                            // id.
                            Guid? InstanceRightId = reader.GetNullableValue<Guid>("InstanceRightId");
                            if (InstanceRightId.HasValue)
                            {
                                ieParameters.RoleInstanceRights = new RoleInstanceRightCollection();
                                ieParameters.RoleInstanceRights.Add(new RoleInstanceRight
                                                                    {
                                                                        InstanceRightId = InstanceRightId.Value
                                                                    });
                            }

                            // A null IsSchedulable does not equal 1, so it falls into the
                            // non-schedulable branch.
                            if (reader.GetNullableValue<short>("IsSchedulable") == 1)
                            {
                                ieParameters.IsSchedulable = true;

                                //sauf pour la page d'administration des tâches on vérifie est ce que c'est un auto run
                                if (filter != null && filter.FilterInfoLevels != FilterInfoLevels.Sync)
                                    ieParameters.IsAutoLaunch = reader.GetStringValue("TaskPVExecutionModeCode") == "SCHED";
                            }
                            else
                            {
                                ieParameters.IsSchedulable = false;
                                ieParameters.IsAutoLaunch = false;
                            }
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Value is set even when no row was read or a violation was recorded. In that case
            // ieParameters comes back as it was passed in, or partly filled.
            businessResult.Value = ieParameters;
            return businessResult;
        }

        /// <summary>
        /// Chargement d'une collection IEParameters générique
        /// </summary>
        /// <param name="userId">Le currentuserId</param>   
        /// <include file='../../../............XDoc/PV.Core.Contracts/Doc/PV.Core.Import.IDataLoadService.doc.xml' path='IEDataLoadService/CreateExportsParameters/*' />
        private static BusinessResult<List<ExportParameters>> CreateExportsParameters(string userId, IEFilter ieFilter, ConnectBase connect)
        {
            SyncSqlQueryService.CheckSyncNullParameter(ieFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult<List<ExportParameters>> businessResult = new BusinessResult<List<ExportParameters>>();
            List<ExportParameters> exports = new List<ExportParameters>();

            int threshold = 0;

            //verifie est ce qu'on est sur le site O365
            BusinessResult thresholdBusinessResult = new BusinessResult();
            // The list threshold is read first, and its violations are merged into the result
            // before the query runs.
            threshold = ThresholdService.GetThresholdValue(ThresholdConcept.ExportList, connect, thresholdBusinessResult);
            businessResult.Merge(thresholdBusinessResult);

            // Only rows with IEKindId 2 and task kind EXP are selected. Category 1 exports count
            // as authorized outright; other rows use the instance-right check built by
            // RightRuleService for the task's InstanceRightId and userId. The @SELECT, @FROM and
            // @WHERE markers stay in the text, and the query is run only after
            // SqlQueryService.CompleteQuery has worked on the command.
            string query = @"  @SELECT PV.IE.Id as Id, 
                            PV.IE.ComputedRightId,
                            PV.IE.ImportCategoryId,
                            (CASE   WHEN PV.IE.ImportCategoryId = 1 THEN 1 
                                    ELSE (" + RightRuleService.GetQueryIsAuthorizedInstanceRight("PV.TaskPV.InstanceRightId", userId) + @") END)
                                as IsAuthorizedInstanceRight  @FROM   PV.IE 
                            INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.IE.Id                          
                    @WHERE  PV.IE.IEKindId = 2 
                                AND PV.TaskPV.TaskPVKindCode = 'EXP' 
                                AND (PV.IE.DomainId = @DomainId OR PV.IE.DomainId = @LanlavikDomainId) ";
            // The Id filter clause is added only for a non-empty Ids list, and the matching table
            // parameter below uses the same test.
            if (!ieFilter.Ids.IsNullOrEmpty())
            {
                query += @" AND PV.IE.Id in (SELECT Id FROM @ieIds) ";
            }
            // Current-domain rows sort before shared Lanlavik-domain rows.
            query += @" ORDER BY CASE 
								WHEN PV.IE.DomainId = @LanlavikDomainId THEN 2					                               
								ELSE 1
							END;";

            using (DataAccessSession<SqlDataExceptionHandlerImportParameters> session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    if (!ieFilter.Ids.IsNullOrEmpty())
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ieIds", ieFilter.Ids));

                    //complete la requete pour faire un first/skip
                    SqlQueryService.CompleteQuery(command, "PV.IE", "Id", threshold, ieFilter);

                    // The reader runs the command as CompleteQuery left it, paging included.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The count is tested before a row is added, and only authorized rows
                            // are counted. With a threshold of 2, the first three authorized rows
                            // are kept, and the next row, authorized or not, triggers the
                            // violation. When RespectThreshold is false, no cap applies.
                            if (!ieFilter.RespectThreshold
                                || exports.Count <= threshold)
                            {
                                // Only rows whose authorization column reads as 1 become exports;
                                // other rows are skipped without counting toward the threshold.
                                if (reader.GetValue<int>("IsAuthorizedInstanceRight", 2) == 1)
                                {
                                    ExportParameters export = new ExportParameters();

                                    export.Id = reader.GetEntityId<Guid>("Id");
                                    export.ComputedRightId = reader.GetNullableValue<int>("ComputedRightId");
                                    exports.Add(export);
                                }
                            }
                            else
                            {
                                //Trop d'éléments dans la liste
                                exports = null;
                                // A null exports list together with this Strong violation tells
                                // the caller the list was too long. The loop stops at once.
                                businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Strong);
                                break;
                            }
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The computed-rights pass runs only when the threshold was not exceeded.
            if (exports != null)
            {
                //Charge tous les ids des droits d'exports valides
                List<int?> exportComputedRightIds = exports.Select(item => item.ComputedRightId).ToList();
                // ComputedRightId values, including nulls, are passed as they are to
                // GetAuthorizedComputedRights.
                RightRuleService rightRuleService = new RightRuleService();

                ///////////////////////////////////////////
                ///BUSINESS RESULT DECLARATION (HORS BD)///
                /////////////////////////////////////////
                #region BUSINESS RESULT DECLARATION

                /////////////
                ///RETOURS///
                /////////////
                BusinessResult<List<int?>> loadExportComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();

                //////////////
                ///EXECUTE///
                ////////////
                loadExportComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(exportComputedRightIds, connect as Lanlavik.Progiciel.Data.Connect);

                //////////////////////////
                ///RETURN BUSINESS RESULT/
                //////////////////////////
                businessResult.Merge(loadExportComputedRightIdsBusinessResult);

                #endregion BUSINESS RESULT DECLARATION

                // Exports are filtered only when no violation was recorded. Otherwise they are
                // returned unfiltered, along with the violations.
                if (businessResult.IsSuccess)
                {
                    //Filtre sur droit SS
                    if (loadExportComputedRightIdsBusinessResult.Value != null)
                    {
                        // An export is dropped when its ComputedRightId is absent from the
                        // authorized list. A null ComputedRightId survives only if the list itself
                        // contains null.
                        exports.RemoveAll(item => !loadExportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                    }
                }
            }

            // Value is null when the threshold was exceeded, and a list otherwise, possibly empty.
            businessResult.Value = exports;
            return businessResult;
        }
    }
}
