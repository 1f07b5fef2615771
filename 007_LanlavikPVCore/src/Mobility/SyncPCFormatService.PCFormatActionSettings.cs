/*
 * Part of the PC Format sync service that turns action-related settings into XML setting nodes and
 * reads filter and geometry data back from stored sync XML. AddPCFormatActionSettings first
 * creates the parent nodes, then sends each setting object to a per-type builder. Each builder
 * emits one self-closing PCFormatActionSetting element per value, tagged with the Inserted or
 * Updated status. The geometry readers query the stored geometry XML and cache the parsed
 * id-to-data map in the _geometries field, so later lookups skip the database when every requested
 * id is already cached. Static helpers convert Mileos rain corrections to and from PC Format XML
 * and the JSON model.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using Data;
    using Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Mobility.Json;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// SyncService implementation
    /// </summary>
    public partial class SyncPCFormatService : ISyncPCFormatService
    {
        #region ISyncPCFormatService Methods
        /// <summary>
        /// Récupérer la liste des modèles de campagnes (ids)
        /// </summary>
        /// <param name="syncDeviceHistoryId">SyncDeviceHistoryId</param>
        /// <param name="syncDirection">SyncDirection</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult<List<Guid>> GetFilterHarvestYearIds(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, Connect connect)
        {
            // Value starts as an empty list, so a successful call with no matching nodes returns
            // an empty list rather than null. Value is reset to null only when a step reports
            // violations.
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            businessResult.Value = new List<Guid>();

            string parentPath = null;
            BusinessResult<string> getSelectQueryBusinessResult;

            // The parent path locates the filter harvest year list container, so the generated
            // select reads only harvest year nodes under that list.
            parentPath = this.SyncPCFormatRule.GetNodePath(PCFormatNode.PCFormatFilterHarvestYearList, true);

            // The first step only builds the SQL text from the query parameters; GetNodes runs it
            // next. Violations from either step stop the method before any XML is parsed.
            getSelectQueryBusinessResult = XmlDalService.GetSelectQuery(PrepareQueryParameters(syncDeviceHistoryId, syncDirection, PCFormatNode.PCFormatFilterHarvestYear, parentPath));
            businessResult.Merge(getSelectQueryBusinessResult);
            if (businessResult.HasViolations())
            {
                businessResult.Value = null;
                return businessResult;
            }

            // The variable is reused here: its Value now holds the XML fragment that GetNodes
            // returned, not the query text.
            getSelectQueryBusinessResult = GetNodes(connect, getSelectQueryBusinessResult.Value);
            businessResult.Merge(getSelectQueryBusinessResult);
            if (businessResult.HasViolations())
            {
                businessResult.Value = null;
                return businessResult;
            }

            // A null or empty fragment means no harvest year nodes were stored, and the empty list
            // is returned as it is.
            if (!string.IsNullOrEmpty(getSelectQueryBusinessResult.Value))
            {
                // Every descendant of the loaded root is treated as a harvest year node. Each one
                // must carry an Id attribute in a format the Guid constructor accepts, or the
                // constructor throws.
                foreach (XElement node in XElement.Load(XmlReader.Create(new System.IO.StringReader(getSelectQueryBusinessResult.Value))).Descendants())
                {
                    businessResult.Value.Add(new Guid(node.Attribute("Id").Value));
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Récupérer les paramètres associés aux actions (comme l'activation du statut met à jour)
        ///     - IsSupplyAuthorizationCheck
        ///     - IsMixtureCheck
        ///     - IsApprovalDoseCheck
        ///     - IsApplicationMaxNumberCheck
        ///     - IsActionDiagnosisPhytoActive
        ///     - IsHarvedstYieldKept
        ///     - IsSupplyYieldKept
        ///     - IsUnlicensedPhytoShowed
        ///     - IsUnlicensedTargetShowed
        ///     - ActionStatus
        ///     - IsSecondaryCropsManaged
        ///     - IsUndersownCropsManaged
        ///     - IsRealizedActionReadonly
        ///     - StartingActionFilterDate
        ///     - EndingActionFilterDate
        /// </summary>
        /// <param name="addedSettings">addedSettings</param>
        /// <param name="updatedSettings">updatedSettings</param>
        /// <param name="deviceSyncFilter">deviceSyncFilter</param>
        /// <param name="syncDirection">syncDirection</param>
        /// <param name="connect">Connect</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult AddPCFormatActionSettings(SettingsBaseCollection addedSettings, SettingsBaseCollection updatedSettings,
                                                        DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Connect connect = null)
        {
            // The parent nodes must exist before any setting node is added. If creating them
            // fails, the failed result is returned and no setting is serialized.
            BusinessResult bResult = CreateParentNodes(deviceSyncFilter, PCFormatNode.PCFormatActionSetting, syncDirection, connect);

            if (bResult.IsSuccess)
            {
                // Nodes from both collections go into one list, so AddNodes is called once for the
                // whole batch. Added settings come first and are tagged Inserted; updated ones
                // follow, tagged Updated.
                List<string> addingNodes = new List<string>();

                if (addedSettings != null && addedSettings.Any())
                {
                    addingNodes.AddRange(this.AddPCFormatActionSettings(addedSettings, SyncStatus.Inserted));
                }

                if (updatedSettings != null && updatedSettings.Any())
                {
                    addingNodes.AddRange(this.AddPCFormatActionSettings(updatedSettings, SyncStatus.Updated));
                }

                // AddNodes is called even when both collections are null or empty, with an empty
                // node list. Its violations are merged into the result from CreateParentNodes.
                bResult.Merge(this.AddNodes(deviceSyncFilter.SyncDeviceHistoryId, addingNodes, PCFormatNode.PCFormatActionSetting, syncDirection, connect));
            }

            return bResult;
        }

        /// <summary>
        /// Méthode privée de génération du flux PC FORMAT à partir d'une liste de paramétrages
        /// </summary>
        /// <param name="settings">Une liste de paramétrages</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Liste des noeuds en xml</returns>
        private List<string> AddPCFormatActionSettings(SettingsBaseCollection settings, SyncStatus syncStatus)
        {
            // Each setting becomes one or more XML strings, in the order the settings are
            // enumerated.
            List<string> pcFormatNodes = new List<string>();

            foreach (SettingsBase setting in settings)
            {
                // The checks run in order and the first matching type wins, so each setting
                // produces nodes from only one builder. A setting of any other type adds nothing
                // and raises no error.
                if (setting is DiagnosisDomainSettings)
                {
                    pcFormatNodes.AddRange(this.GetDiagnosisDomainSettings(setting as DiagnosisDomainSettings, syncStatus));
                }
                else if (setting is ActionDomainSettings)
                {
                    pcFormatNodes.AddRange(this.GetActionDomainSettings(setting as ActionDomainSettings, syncStatus));
                }
                else if (setting is ActionUserSettings)
                {
                    pcFormatNodes.AddRange(this.GetActionUserSettings(setting as ActionUserSettings, syncStatus));
                }
                else if (setting is ActionFilterSettings)
                {
                    pcFormatNodes.AddRange(this.GetActionFilterSettings(setting as ActionFilterSettings, syncStatus));
                }
                else if (setting is PlotSettings)
                {
                    pcFormatNodes.AddRange(this.GetPlotSettings(setting as PlotSettings, syncStatus));
                }
                else if (setting is SyncSettings)
                {
                    pcFormatNodes.AddRange(this.GetSyncSettings(setting as SyncSettings, syncStatus));
                }
            }

            return pcFormatNodes;
        }

        /// <summary>
        /// Récupère les paramètres spécifiques d'un domaine diagnostic et les transforme en flux PCFormat
        /// </summary>
        /// <param name="diagnosisDomainSetting">Aire de diagnostic</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Flux noeud PC FORMAT</returns>
        private List<string> GetDiagnosisDomainSettings(DiagnosisDomainSettings diagnosisDomainSetting, SyncStatus syncStatus)
        {
            // Always emits exactly five boolean nodes, whatever their values, so the receiver gets
            // every diagnosis check flag on each sync.
            return new List<string>
            {
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsSupplyAuthorizationCheck, diagnosisDomainSetting.IsSupplyAuthorizationCheck, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsMixtureCheck, diagnosisDomainSetting.IsMixtureCheck, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsApprovalDoseCheck, diagnosisDomainSetting.IsApprovalDoseCheck, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsApplicationMaxNumberCheck, diagnosisDomainSetting.IsApplicationMaxNumberCheck, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsActionDiagnosisPhytoActive, diagnosisDomainSetting.IsActionDiagnosisPhytoActive, syncStatus),
            };
        }

        /// <summary>
        /// Récupère les paramètres spécifiques d'un domaine action et les transforme en flux PCFormat
        /// </summary>
        /// <param name="actionDomainSetting">Aire action</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Flux noeud PC FORMAT</returns>
        private List<string> GetActionDomainSettings(ActionDomainSettings actionDomainSetting, SyncStatus syncStatus)
        {
            // EndingDateInput is sent as a boolean flag alongside the two yield-kept flags, giving
            // three nodes.
            return new List<string>
            {
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsHarvestYieldKept, actionDomainSetting.IsHarvestYieldKept, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsSupplyYieldKept, actionDomainSetting.IsSupplyYieldKept, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.EndingDateInput, actionDomainSetting.EndingDateInput, syncStatus),
            };
        }

        /// <summary>
        /// Récupère les paramètres spécifiques aux actions utilisateurs et les transforme en flux PCFormat
        /// </summary>
        /// <param name="actionUserSetting">User action</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Flux noeud PC FORMAT</returns>
        private List<string> GetActionUserSettings(ActionUserSettings actionUserSetting, SyncStatus syncStatus)
        {
            // The two unlicensed-visibility flags are always sent. The Meteus credential nodes are
            // added only when the condition below holds.
            List<string> settingValues = new List<string>();

            settingValues.Add(AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsUnlicensedPhytoShowed, actionUserSetting.IsUnlicensedPhytoShowed, syncStatus));
            settingValues.Add(AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsUnlicensedTargetShowed, actionUserSetting.IsUnlicensedTargetShowed, syncStatus));

            // Meteus settings, email and password must all be non-null. Otherwise none of the
            // three credential nodes is written, so a partial credential never reaches the device.
            if (actionUserSetting.MeteusSettings != null && actionUserSetting.MeteusSettings.Email != null && actionUserSetting.MeteusSettings.Password != null)
            {
                settingValues.Add(AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.MeteusEmail, actionUserSetting.MeteusSettings.Email, syncStatus));
                // The password is AES-encrypted by AESEncodingHelper and Base64-encoded, so the
                // XML attribute holds only text characters. The MeteusKeyVersion node written next
                // labels the value with "Aes".
                settingValues.Add(AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.MeteusPassword, Convert.ToBase64String(new AESEncodingHelper().Encrypt(actionUserSetting.MeteusSettings.Password)), syncStatus));
                settingValues.Add(AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.MeteusKeyVersion, "Aes", syncStatus));
            }

            return settingValues;
        }

        /// <summary>
        /// Récupère les paramètres spécifiques du filtre d'Action et les transforme en flux PCFormat
        /// </summary>
        /// <param name="actionFilterSetting">Filtre action</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Flux noeud PC FORMAT</returns>
        private List<string> GetActionFilterSettings(ActionFilterSettings actionFilterSetting, SyncStatus syncStatus)
        {
            // ActionStatuses is cast to int, so the node carries the enum's numeric value rather
            // than its name.
            return new List<string>
            {
                AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.ActionStatus, (int)actionFilterSetting.ActionStatuses, syncStatus)
            };
        }

        /// <summary>
        /// Récupère les paramètres spécifiques liées au traitement mutualisé et les transforme en flux PCFormat
        /// </summary>
        /// <param name="fieldSetting">Parcelle</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Flux noeud PC FORMAT</returns>
        private List<string> GetPlotSettings(PlotSettings fieldSetting, SyncStatus syncStatus)
        {
            // Produces the two crop-management flags, secondary crops and undersown crops, as
            // boolean nodes.
            return new List<string>
            {
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsSecondaryCropsManaged, fieldSetting.IsSecondaryCropsManaged, syncStatus),
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsUndersownCropsManaged, fieldSetting.IsUndersownCropsManaged, syncStatus),
            };
        }

        /// <summary>
        /// Récupère les paramètres spécifiques de la synchronisation utilisateur et les transforme en flux PCFormat
        /// </summary>
        /// <param name="syncSetting">syncSetting</param>
        /// <param name="syncStatus">syncStatus</param>
        /// <returns>Liste de PCFormat</returns>
        private List<string> GetSyncSettings(SyncSettings syncSetting, SyncStatus syncStatus)
        {
            // Both filter dates go through JSONHelper.GetIsoFormatDate, so they are stored as
            // ISO-format strings rather than in a culture-dependent form.
            return new List<string>
            {
                AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue.IsRealizedActionReadonly, syncSetting.IsRealizedActionReadonly, syncStatus),
                AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.StartingActionFilterDate, JSONHelper.GetIsoFormatDate(syncSetting.StartingActionFilterDate), syncStatus),
                AddPCFormatActionSetting(PCFormatActionSettingPropertyValue.EndingActionFilterDate, JSONHelper.GetIsoFormatDate(syncSetting.EndingActionFilterDate), syncStatus),
            };
        }

        /// <summary>
        /// Construit une chaîne de caractère de PCFormatActionSetting à partir d'une valeur booléenne
        /// </summary>
        /// <param name="actionSettingProperty">La propriété de PCFormatActionSetting</param>
        /// <param name="booleanValue">La valeur booléenne du paramétrage</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Chaîne de caractère xml</returns>
        private string AddBooleanPCFormatActionSetting(PCFormatActionSettingPropertyValue actionSettingProperty, object booleanValue, SyncStatus syncStatus)
        {
            // The raw value is first mapped by XmlHelper to its PC Format boolean representation,
            // then reduced by EnumHelper.GetDataValue to the data value written into the
            // attribute.
            return this.AddPCFormatActionSetting(actionSettingProperty, EnumHelper.GetDataValue(XmlHelper.GetPCFormatBooleanValue(booleanValue)), syncStatus);
        }
        
        /// <summary>
        /// Construit une chaîne de caractère de PCFormatActionSetting à partir d'une valeur
        /// </summary>
        /// <param name="actionSettingProperty">La propriété de PCFormatActionSetting</param>
        /// <param name="value">La valeur du paramétrage</param>
        /// <param name="syncStatus">Indique le type de synchronisation (Inserted, Updated)</param>
        /// <returns>Chaîne de caractère xml</returns>
        private string AddPCFormatActionSetting(PCFormatActionSettingPropertyValue actionSettingProperty, object value, SyncStatus syncStatus)
        {
            // The verbatim string begins with a line break and indentation, so each returned node
            // carries that leading whitespace. The element has three attributes: the setting Id
            // from the property's data value, the Value, and the SyncStatus data value. The Value
            // is inserted as given, formatted with the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, @"
                                        <{0} {1}=""{2}"" {3}=""{4}"" {5}=""{6}""/>", PCFormatNode.PCFormatActionSetting, PCFormatActionSettingProperty.Id, EnumHelper.GetDataValue(actionSettingProperty), PCFormatActionSettingProperty.Value, value, PCFormatFolderProperty.SyncStatus, EnumHelper.GetDataValue(syncStatus));
        }

        /// <summary>
        /// Returns a result whose Value is true only when the geometry was found. geometryData then
        /// holds its Data attribute; otherwise geometryData stays an empty string.
        /// </summary>
        private BusinessResult<bool> GetGeometry(Guid syncDeviceHistoryId, Guid geometryId, out string geometryData, SyncMobilityDirection syncDirection, Connect connect)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            geometryData = string.Empty;
            // Goes through the cached list overload, so repeated single lookups reuse _geometries
            // instead of querying each time.
            BusinessResult<Dictionary<Guid, string>> businessResultGetGeometry = this.GetGeometries(syncDeviceHistoryId, new List<Guid> { geometryId }, syncDirection, connect);

            businessResult.Merge(businessResultGetGeometry);

            if (businessResult.IsSuccess && businessResultGetGeometry.Value != null && businessResultGetGeometry.Value.Count > 0)
            {
                // FirstOrDefault returns the default pair when the id is missing. The pair is
                // compared with that default to tell "not found" from a real entry.
                KeyValuePair<Guid, string> keyValuePair = businessResultGetGeometry.Value.FirstOrDefault(item => item.Key == geometryId);
                if (!keyValuePair.Equals(default(KeyValuePair<Guid, string>)))
                {
                    businessResult.Value = true;
                    geometryData = keyValuePair.Value;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads every geometry node for the sync history into a dictionary. If the query cannot be
        /// built, it returns an empty dictionary without touching the database.
        /// </summary>
        private BusinessResult<Dictionary<Guid, string>> GetGeometries(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, Connect connect)
        {
            CommonRule commonRule = new CommonRule();
            BusinessResult<string> getSelectQueryBusinessResult;
            BusinessResult<Dictionary<Guid, string>> businessResult = new BusinessResult<Dictionary<Guid, string>>();
            businessResult.Value = new Dictionary<Guid, string>();

            GetQueryParameters getQueryParameters = PrepareQueryParameters(syncDeviceHistoryId, syncDirection, PCFormatNode.PCFormatGeometry, this.SyncPCFormatRule.GetNodePath(PCFormatNode.PCFormatGeometry, true));
            // Declares the Id and Data geometry attributes with their SQL types for the generated
            // select query.
            getQueryParameters.Attributes = new Dictionary<string, SqlDbType> { { PCFormatGeometryProperty.Id.ToString(), SqlDbType.UniqueIdentifier }, { PCFormatGeometryProperty.Data.ToString(), SqlDbType.NVarChar } };
            getSelectQueryBusinessResult = XmlDalService.GetSelectQuery(getQueryParameters);

            if (getSelectQueryBusinessResult.IsSuccess)
            {
                // The scope option comes from the caller's connect object, so this read can join
                // an outer transaction.
                using (var scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // A connection is obtained from the caller's connect object or created
                    // locally, and the finally block below hands it back to DalHelper for
                    // disposal.
                    var connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(getSelectQueryBusinessResult.Value))
                        {
                            // Adds the domain id parameter that the generated query expects.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                            using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                            {
                                while (dataReader.Read()) //seule une ligne sera retournée
                                {
                                    // The Data column holds an XML fragment. It is streamed with
                                    // comments and whitespace ignored, so ReadToFollowing moves
                                    // straight from one geometry element to the next.
                                    using (var strReader = new System.IO.StringReader(SqlQueryService.GetStringFromDataReader(dataReader, "Data")))
                                    {
                                        XmlReader reader = XmlReader.Create(strReader, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true });
                                        while (reader.ReadToFollowing(PCFormatNode.PCFormatGeometry.ToString()))
                                        {
                                            Guid geometryId = commonRule.ConvertStringTo<Guid>(reader.GetAttribute(PCFormatGeometryProperty.Id.ToString()));
                                            // If an id appears more than once, only its first Data
                                            // value is kept and later ones are skipped without
                                            // error.
                                            if (!businessResult.Value.Keys.Contains(geometryId))
                                            {
                                                businessResult.Value.Add(geometryId, reader.GetAttribute(PCFormatGeometryProperty.Data.ToString()));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // SQL errors are turned into violations on the result instead of
                        // propagating, and the caller sees them through HasViolations or
                        // IsSuccess.
                        SqlDataExceptionHandler<object> sqlExceptionHandler = new SqlDataExceptionHandler<object>();
                        sqlExceptionHandler.Analyze(sqlEx, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }

                    // The transaction scope is completed only when no violation was recorded.
                    // Otherwise disposing the scope rolls it back.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns only the requested ids found in the cached map. _geometries is filled lazily and
        /// replaced whenever a requested id is missing from it.
        /// </summary>
        private BusinessResult<Dictionary<Guid, string>> GetGeometries(Guid syncDeviceHistoryId, List<Guid> geometryIds, SyncMobilityDirection syncDirection, Connect connect)
        {
            BusinessResult<Dictionary<Guid, string>> businessResult = new BusinessResult<Dictionary<Guid, string>>();

            //On vérifie que le flux contient ces géométries
            if (this._geometries == null || this._geometries.Select(item => item.Key).Intersect(geometryIds).Count() != geometryIds.Count)
            {   //Si la liste des géométries n'a pas déjà été transmise
                //On recharge le flux
                businessResult = this.GetGeometries(syncDeviceHistoryId, syncDirection, connect);
                // The cache is replaced only on success. A failed reload leaves the previous
                // _geometries in place and returns the failed result.
                if (businessResult.IsSuccess)
                {
                    this._geometries = businessResult.Value;
                }
            }

            //A technical exception can happen when getting the geometry list
            if (businessResult.IsSuccess && this._geometries != null)
            {
                // Requested ids with no geometry are simply absent from the returned dictionary.
                // With cached ids A and B, a request for A and C reloads the cache first, then
                // returns only A if C is still not stored.
                businessResult.Value = this._geometries.Where(item => geometryIds.Contains(item.Key)).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value);
            }

            return businessResult;
        }

        /// <summary>
        /// Serialise les retraits pluie Méteus pour PC Format XML
        /// </summary>
        /// <param name="items">Liste de retraits pluie à serialiser</param>
        /// <returns>La representation du résultat de la serialisation en string</returns>
        private static string SerializePlotMileosRainCorrectionToPcFormat(IList<PlotMileosRainCorrection> items)
        {
            // A null or empty list returns an empty string rather than an empty container element.
            // On the way back that case comes out as null, not as an empty list.
            if (items.IsNullOrEmpty())
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<MileosRainCorrections>");
            foreach (PlotMileosRainCorrection item in items)
            {
                // FormattableString.Invariant formats Date and the decimals with the invariant
                // culture, so 12.5 is written with a dot, matching the invariant parsing in
                // DeserializePlotMileosRainCorrectionFromPcFormat. A null decimal is written as an
                // empty attribute.
                builder.Append(FormattableString.Invariant($@"<MileosRainCorrection Date=""{item.Date}"" BeforeTreatment=""{item.BeforeTreatment}"" AfterTreatment=""{item.AfterTreatment}""/>"));
            }

            builder.Append("</MileosRainCorrections>");
            return builder.ToString();
        }

        /// <summary>
        /// Desérialise un noeud PCF en liste de retraits pluie Méteus
        /// </summary>
        /// <param name="plotNode">XElement du noeud PCF</param>
        /// <returns>Liste de retraits pluie deserialisés</returns>
        private static List<PlotMileosRainCorrection> DeserializePlotMileosRainCorrectionFromPcFormat(XElement plotNode)
        {
            // A missing MileosRainCorrections container yields null. A container with no children
            // yields an empty list.
            XElement corrections = plotNode.Element("MileosRainCorrections");
            if (corrections == null)
            {
                return null;
            }
            List<PlotMileosRainCorrection> result = new List<PlotMileosRainCorrection>();
            foreach (XElement item in corrections.Elements("MileosRainCorrection"))
            {
                // Date is required and parsed with the invariant culture. The two decimal
                // attributes become null when absent, empty or unparsable; for example
                // BeforeTreatment="" gives null, and "3.2" gives 3.2.
                PlotMileosRainCorrection plotCorrection = new PlotMileosRainCorrection
                {
                    Date = DateTime.Parse(item.Attribute("Date").Value, CultureInfo.InvariantCulture),
                    BeforeTreatment = decimal.TryParse(item.Attribute("BeforeTreatment")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal beforeTreatmentValue) ? beforeTreatmentValue : default(decimal?),
                    AfterTreatment = decimal.TryParse(item.Attribute("AfterTreatment")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal afterTreatmentValue) ? afterTreatmentValue : default(decimal?),
                };
                result.Add(plotCorrection);
            }

            return result;
        }

        /// <summary>
        /// Convertit en modèle de données JSON
        /// </summary>
        /// <param name="items">Liste retraits pluie Méteus à convertit</param>
        /// <returns>Liste de modèles retraits pluie Méteus JSON</returns>
        private static List<JsonPlotMileosRainCorrection> ToJson(IList<PlotMileosRainCorrection> items)
        {
            // A null list maps to null and an empty list to an empty list, so the caller can still
            // tell "no data" from "none recorded".
            if (items == null)
            {
                return null;
            }

            List<JsonPlotMileosRainCorrection> result = new List<JsonPlotMileosRainCorrection>();
            foreach (PlotMileosRainCorrection item in items)
            {
                // Copies the three fields one to one with no conversion; FromJson performs the
                // reverse mapping.
                JsonPlotMileosRainCorrection plotMileosRainCorrection = new JsonPlotMileosRainCorrection
                {
                    Date = item.Date,
                    BeforeTreatment = item.BeforeTreatment,
                    AfterTreatment = item.AfterTreatment,
                };
                result.Add(plotMileosRainCorrection);
            }

            return result;
        }

        /// <summary>
        /// Convertit depuis le modèle de données JSON
        /// </summary>
        /// <param name="items">Liste modèles retraits pluie Méteus JSON</param>
        /// <returns>Liste retraits pluie Méteus</returns>
        private static List<PlotMileosRainCorrection> FromJson(IList<JsonPlotMileosRainCorrection> items)
        {
            // Same null rule as ToJson: null in gives null out.
            if (items == null)
            {
                return null;
            }

            List<PlotMileosRainCorrection> result = new List<PlotMileosRainCorrection>();
            foreach (JsonPlotMileosRainCorrection item in items)
            {
                PlotMileosRainCorrection plotMileosRainCorrection = new PlotMileosRainCorrection
                {
                    Date = item.Date,
                    BeforeTreatment = item.BeforeTreatment,
                    AfterTreatment = item.AfterTreatment,
                };
                result.Add(plotMileosRainCorrection);
            }

            return result;
        }

        /// <summary>
        /// Création des noeuds des surfaces des traitements neufs
        /// </summary>
        /// <param name="addingNode">Noeud existant du traitement (optionnel)</param>
        /// <param name="plotSurfaces">Informations surface du traitement neuf</param>
        /// <param name="surfaceKinds">Surfaces pulvérisées en PC Format</param>
        /// <returns>Noeud surface du nouveau traitement</returns>
        private string AddPlotSurfaces(string addingNode, PlotSurfaces plotSurfaces, SurfaceKindCollection surfaceKinds)
        {
            // With no surfaces the node is returned unchanged, so no empty surface list element is
            // appended.
            if (plotSurfaces == null)
            {
                return addingNode;
            }

            // The running minimum starts at the total plot surface. It changes only through the
            // residential branch below.
            var plotSurfaceSum = plotSurfaces.Surface;

            // The surface list is appended to the caller's node text, so addingNode may already
            // contain the treatment's own XML.
            addingNode += string.Format(CultureInfo.InvariantCulture, "<{0}>", PCFormatNode.PCFormatPlotSurfaceList);

            // Each ZNT and SPE spreading surface becomes its own PlotSurface element, keyed by the
            // formatted kind id.
            foreach (PlotZNTSpreadingSurface plotZNTSpreadingSurface in plotSurfaces.PlotZNTSpreadingSurfaces)
            {
                addingNode += string.Format(CultureInfo.InvariantCulture, @"<{0} {1}=""{2}"" {3}=""{4}""/>", PCFormatNode.PCFormatPlotSurface, PCFormatPlotSurfaceProperty.Id, this.SyncPCFormatRule.GetFormatedGuid(plotZNTSpreadingSurface.ZNTKindId), PCFormatPlotSurfaceProperty.Value, plotZNTSpreadingSurface.SpreadingSurface);
            }

            foreach (PlotSPESpreadingSurface plotSpeSpreadingSurface in plotSurfaces.PlotSPESpreadingSurfaces)
            {
                addingNode += string.Format(CultureInfo.InvariantCulture, @"<{0} {1}=""{2}"" {3}=""{4}""/>", PCFormatNode.PCFormatPlotSurface, PCFormatPlotSurfaceProperty.Id, this.SyncPCFormatRule.GetFormatedGuid(plotSpeSpreadingSurface.SPEKindId), PCFormatPlotSurfaceProperty.Value, plotSpeSpreadingSurface.SpreadingSurface);
            }

            // The residential entry is written only when the given surface kinds include the
            // residential code.
            SurfaceKind surfaceKind = surfaceKinds.FirstOrDefault(sk => sk.Code == EnumHelperPV.StringValueOf(SPEKinds.Residential));
            if (surfaceKind != null)
            {
                foreach (PlotSPESpreadingSurface plotSpeSpreadingSurface in plotSurfaces.PlotSPESpreadingSurfaces)
                {
                    // The residential value is the smallest remainder of the total surface after
                    // removing one SPE spreading surface. With a surface of 10 and SPE spreads of
                    // 2 and 3, the remainders are 8 and 7, so 7 is written. With no SPE spreads it
                    // stays the full surface.
                    var soldeSurface = plotSurfaces.Surface - plotSpeSpreadingSurface.SpreadingSurface;
                    if (soldeSurface < plotSurfaceSum)
                    {
                        plotSurfaceSum = soldeSurface;
                    }
                }

                addingNode += string.Format(CultureInfo.InvariantCulture, @"<{0} {1}=""{2}"" {3}=""{4}""/>", PCFormatNode.PCFormatPlotSurface, PCFormatPlotSurfaceProperty.Id, this.SyncPCFormatRule.GetFormatedGuid(surfaceKind.Id), PCFormatPlotSurfaceProperty.Value, plotSurfaceSum);
            }

            // The list element is always closed, even when no PlotSurface entry was written.
            addingNode += string.Format(CultureInfo.InvariantCulture, "</{0}>", PCFormatNode.PCFormatPlotSurfaceList);
            return addingNode;
        }

        #endregion ISyncPCFormatService Methods
    }
}
