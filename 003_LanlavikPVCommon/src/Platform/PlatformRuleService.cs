/*
 * Decides whether a platform import or export order can run and, if so, builds the TaskPVInstance
 * for it. GetIETaskPVInstance is the entry point: it checks the domain and the database and
 * application versions, points _connect at the domain's database, then checks maintenance state,
 * country code and task kind. For export tasks it also runs CheckData, and it finishes by calling
 * CreateTaskPVInstance. CheckData, GetVariableIds and IsDatabaseStateOk all read through _connect,
 * and CreateTaskPVInstance uses _taskPV, so GetIETaskPVInstance must set both fields before those
 * methods are used.
 */
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts.Platform;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Common.Platform
{
    public class PlatformRuleService : Lanlavik.ServiceModel.ServiceBase, IPlatformRuleService
    {
        /// <summary>
        /// Connection to the subscriber domain; set in GetIETaskPVInstance once the version checks
        /// pass and used by every database call in this class.
        /// </summary>
        private Lanlavik.Progiciel.Data.Connect _connect;
        /// <summary>
        /// Task loaded by GetIETaskPVInstance and attached to the instance that
        /// CreateTaskPVInstance builds.
        /// </summary>
        private TaskPV _taskPV;

        /// <summary>
        /// Task ids for which IEExportsFields returns false, so that CheckData skips the plot
        /// checks for them.
        /// </summary>
        public static readonly Guid ExportExchangeGeofoliaActionsId = new Guid("4DC046F9-84F4-43E9-94B1-0CA4D2AB254B");
        public static readonly Guid ExportExchangeGeofoliaActionsWithEquipmentId = new Guid("53E6C0DB-A34E-4159-B0D8-FDD751550B8D");

        #region CheckFiltre

        /// <summary>
        /// Appelle les méthodes de contrôles sur les données des parcelles et islots de la filter
        /// </summary>
        /// <param name="dataFilter"></param>
        /// <param name="domainId"></param>
        /// <returns>Retourne false la vérification a échouée</returns>
        public bool CheckData(IEDataFilter dataFilter, int domainId, Guid iEId)
        {
            // Each platform check returns a count in Value; the first positive count means there
            // is data to export and ends the method with true.
            BusinessResult<int> businessResult;
            // Without the customer kind of the domain no DAL service can be built, so the order is
            // treated as having nothing to export.
            var res = PVUserDirectoryService.GetCustomerKindWhenNoUserLogged(_connect, domainId);
            if (!res.IsSuccess)
            {
                return false;
            }
            var platformDalService = new PlatformDalService(res.Value, _connect);

            businessResult = new BusinessResult<int>();
            // Farms are resolved from the identification codes of the filter; when no farm
            // matches, nothing else is checked and the result is false.
            var resFarmIds = platformDalService.GetFarmIds(dataFilter.IdentificationCodes);
            businessResult.Merge(resFarmIds);
            if (resFarmIds.Value.Count > 0)
            {
                // Unsubscribed elements are checked before plots; a positive count returns true
                // without looking at plots or actions.
                businessResult = platformDalService.CheckUnsubscribedElements(dataFilter, resFarmIds.Value);
                if (businessResult.Value > 0)
                {
                    return true;
                }

                // Plot ids are looked up within the resolved farms; the plot and action checks
                // below run only when at least one plot is found.
                var resPlotIds = platformDalService.GetPlotIds(dataFilter, resFarmIds.Value);
                businessResult.Merge(resPlotIds);
                if (resPlotIds.IsSuccess && resPlotIds.Value.Count > 0)
                {
                    if (businessResult.Value > 0)
                    { return true; }

                    // The plot checks are skipped for the two task ids listed in IEExportsFields.
                    if (PlatformRuleService.IEExportsFields(iEId))
                    {
                        businessResult = CheckPlots(dataFilter, platformDalService, resPlotIds.Value);
                        if (businessResult.Value > 0)
                        { return true; }
                    }

                    // Actions are checked only when the filter asks for action statuses; a zero
                    // value leaves the decision to the earlier checks.
                    if (dataFilter.ActionStatuses > 0)
                    {
                        //contrôle que la planification ou la réalisation des opérations des parcelles de $resPlotIds ont été mis à jours depuis la date de dernier export
                        businessResult = platformDalService.CheckAction(dataFilter, resPlotIds.Value);
                        if (businessResult.Value > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached when no farm or plot was found, or when no check gave a positive count.
            return false;
        }

        /// <summary>
        /// Runs four plot checks against the last export timestamp in a fixed order and returns the
        /// first one with a positive count. If none is positive, the result of the last check is
        /// returned, so the caller sees its Value.
        /// </summary>
        private static BusinessResult<int> CheckPlots(IEDataFilter dataFilter, PlatformDalService platformDalService, List<Guid> plotIds)
        {
            var businessResult = platformDalService.CheckAmaAmpPlotBasedOnLastExportTimestamp(dataFilter, plotIds);
            if (businessResult.Value > 0)
                return businessResult;
            businessResult = platformDalService.CheckAmoPartnerAmoPlotBasedOnLastExportTimestamp(dataFilter, plotIds);
            if (businessResult.Value > 0)
                return businessResult;
            businessResult = platformDalService.CheckAmaAmpCIPPlotBasedOnLastExportTimestamp(dataFilter, plotIds);
            if (businessResult.Value > 0)
                return businessResult;
            businessResult = platformDalService.CheckAmoPartnerAmoCIPPlotBasedOnLastExportTimestamp(dataFilter, plotIds);
            return businessResult;
        }

        /// <summary>
        /// Returns false only for the two export task ids declared above; every other id, including
        /// Guid.Empty, gives true.
        /// </summary>
        public static bool IEExportsFields(Guid iEId)
        {
            if (iEId.Equals(ExportExchangeGeofoliaActionsId) || iEId.Equals(ExportExchangeGeofoliaActionsWithEquipmentId))
            {
                // la tâche d'export des relevés ne le prend pas en compte
                // les islots non plus par conséquent ne le prennent pas non plus en compte
                return false;
            }
            return true;
        }
        #endregion

        #region TaskPV

        /// <summary>
        /// Crée la TaskPVInstance depuis le message d'interface
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public BusinessResult<TaskPVInstance> CreateTaskPVInstance(PlatformIEOrderParameters param)
        {
            // Builds the instance in memory only; nothing is saved here, and the variable lookup
            // is the only database access.
            var businessResult = new BusinessResult<TaskPVInstance>();

            var taskPVInstance = new TaskPVInstance();
            // The instance id is the task id from the order, and TaskQueueId stays Guid.Empty.
            taskPVInstance.Id = param.IEId;
            taskPVInstance.TaskQueueId = Guid.Empty;
            taskPVInstance.TaskPVInstanceVariables = new List<TaskPVInstanceVariable>();
            taskPVInstance.TransportParameters = new TaskPVInstanceTransportParams();
            taskPVInstance.TransportMail = new TaskPVInstanceMailParams();
            taskPVInstance.TaskPV = _taskPV;
            taskPVInstance.TransportMail.RecepientLogError = param.ErrorEmails;
            taskPVInstance.TransportMail.RecepientLogSuccess = param.SuccesEmails;
            // When a data order id is given, it is appended to the mail body after two blank
            // lines.
            if (!GuidHelper.IsNullOrEmpty(param.DataOrderId))
            {
                taskPVInstance.TransportMail.TextComplementBody = "\r\n\r\nGeofolink - DataOrderId : " + param.DataOrderId.ToString();
            }
            taskPVInstance.TransportParameters.TransportKind = TransportKind.Api;

            taskPVInstance.TransportParameters.FileName = param.FileName;
            // Example: SubscriberDomainId 12 and ServiceId 3 give
            // ";SubscriberDomainId=12;ServiceId=3"; InvariantCulture keeps the text the same
            // whatever the machine culture.
            taskPVInstance.TokenUnicityCriterion = string.Format(CultureInfo.InvariantCulture, ";SubscriberDomainId={0};ServiceId={1}", param.SubscriberDomainId, param.ServiceId);
            taskPVInstance.TransportParameters.TaskPVInstanceParameterType = TaskPVInstanceParameterType.Parameters;
            // The whole order, data filter included, is stored as JSON in the transport
            // parameters; for import tasks GetIETaskPVInstance has already set DataFilter to null,
            // so it is written as null.
            taskPVInstance.TransportParameters.Parameters = JsonConvert.SerializeObject(param);

            if (param.DataFilter != null)
            {
                // The five variable codes are resolved in one query; if the lookup fails, the
                // build stops and the result is returned without a value.
                var resGetVariableIds = GetVariableIds(new List<string>() {
                    "VAR_ACTIONSTATUS_ID",
                    "VAR_HARVESTYEAR_NAME",
                    "VAR_FARM_SIRET",
                    "VAR_SPECIFICATION_SUBSCRIPTIONCODE",
                    "VAR_IE_LASTEXPORTTIMESTAMP"
                });
                businessResult.Merge(resGetVariableIds);
                if (!businessResult.IsSuccess)
                { return businessResult; }

                // Each filter part adds one variable only when it is set: a non-empty list of
                // codes, a non-zero year or status, or a non-empty string. Each lookup by code
                // below needs that code to have come back from GetVariableIds.
                if (param.DataFilter.IdentificationCodes != null && param.DataFilter.IdentificationCodes.Count > 0)
                {
                    var taskPVInstanceVariable = new TaskPVInstanceVariable();
                    taskPVInstanceVariable.VariableId = resGetVariableIds.Value["VAR_FARM_SIRET"];
                    taskPVInstanceVariable.Values = param.DataFilter.IdentificationCodes;
                    taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);
                }

                if (param.DataFilter.Year != 0)
                {
                    var taskPVInstanceVariable = new TaskPVInstanceVariable();
                    taskPVInstanceVariable.VariableId = resGetVariableIds.Value["VAR_HARVESTYEAR_NAME"];
                    // The year is stored as its invariant-culture text, as the single value of the
                    // variable.
                    taskPVInstanceVariable.Values = new List<string>() { string.Format(CultureInfo.InvariantCulture, "{0}", param.DataFilter.Year) };
                    taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);
                }

                if (param.DataFilter.ActionStatuses != 0)
                {
                    var taskPVInstanceVariable = new TaskPVInstanceVariable();
                    taskPVInstanceVariable.VariableId = resGetVariableIds.Value["VAR_ACTIONSTATUS_ID"];
                    // The action statuses are written as one text value, formatted with the
                    // invariant culture.
                    taskPVInstanceVariable.Values = new List<string>() { string.Format(CultureInfo.InvariantCulture, "{0}", param.DataFilter.ActionStatuses) };
                    taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);
                }

                if (!StringHelper.IsNullOrEmpty(param.DataFilter.SubscriptionCode))
                {
                    var taskPVInstanceVariable = new TaskPVInstanceVariable();
                    taskPVInstanceVariable.VariableId = resGetVariableIds.Value["VAR_SPECIFICATION_SUBSCRIPTIONCODE"];
                    taskPVInstanceVariable.Values = new List<string>() { param.DataFilter.SubscriptionCode };
                    taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);
                }

                if (!StringHelper.IsNullOrEmpty(param.DataFilter.LastExportTimeStamp))
                {
                    var taskPVInstanceVariable = new TaskPVInstanceVariable();
                    taskPVInstanceVariable.VariableId = resGetVariableIds.Value["VAR_IE_LASTEXPORTTIMESTAMP"];
                    taskPVInstanceVariable.Values = new List<string>() { param.DataFilter.LastExportTimeStamp };
                    taskPVInstance.TaskPVInstanceVariables.Add(taskPVInstanceVariable);
                }
            }

            businessResult.Value = taskPVInstance;
            return businessResult;
        }

        /// <summary>
        /// Retourne les ids des Variable depuis leur code.
        /// </summary>
        /// <param name="variables">Ensemble des codes des Variable</param>
        /// <returns>BusinessResult + Dictionnaire  (code:id)</returns>
        public BusinessResult<Dictionary<string, Guid>> GetVariableIds(List<string> variables)
        {
            // Value stays null when no row matches, so the caller then gets a successful result
            // without a dictionary.
            BusinessResult<Dictionary<string, Guid>> businessResult = new BusinessResult<Dictionary<string, Guid>>();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, businessResult))
            {
                // Only variables of the current domain that have no MainVariableId are returned,
                // matched against the codes passed in as a table parameter.
                const string sql = @"   SELECT PV.Variable.Code, PV.Variable.Id
                                    FROM PV.Variable
                                    WHERE PV.Variable.DomainId = @DomainId
                                        AND PV.Variable.Code IN (SELECT Code FROM @Variables)
                                        AND PV.Variable.MainVariableId IS NULL";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetLanlavikDomainId()));
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Variables", variables));

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            if (businessResult.Value == null)
                            {
                                businessResult.Value = new Dictionary<string, Guid>();
                            }
                            // Dictionary.Add throws if the same code is read twice, so the query
                            // must return each code at most once.
                            businessResult.Value.Add(
                                        SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Code"),
                                        SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "Id"));
                        }
                    }
                }

                // The session is completed only when no error was recorded during the read.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }
        #endregion TaskPV

        /// <summary>
        /// Méthode appellé par l'interface pour créer une TaskPVInstance
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public BusinessResult<TaskPVInstance> GetIETaskPVInstance(PlatformIEOrderParameters param, string datasetLabel = "")
        {
            // A null order throws; every other invalid input is reported as an error in the
            // returned result instead.
            if (param == null)
            {
                throw new ArgumentNullException("param");
            }
            var businessResult = new BusinessResult<TaskPVInstance>();
            if (GuidHelper.IsNullOrEmpty(param.IEId))
            {
                businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.IEIdNullOrEmpty, "L'ID de tâche n'est pas renseigné.");
                return businessResult;
            }
            // The domain is found from the configured data sources, the application name, the
            // dataset label and the order's domain id.
            var applicationDomain = DomainSqlHelper.GetApplicationDomain(SqlHelper.GetDataSources(), ConfigurationDeployment.ApplicationInformations.ApplicationName, datasetLabel, param.DomainId);
            if (applicationDomain == null)
            {
                businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.DomainLocationNull, "Le domaine " + param.DomainId.ToString() + " n'a pas été trouvé.");
                return businessResult;
            }
            // The database version must equal the service's VersionBaseMax exactly before anything
            // else is checked.
            businessResult.Merge(IsDatabaseVersionAppVersionSame(applicationDomain, ConfigurationDeployment.ApplicationInformations.VersionBaseMax));
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            //Vérification que la version de GF est supérieur ou égale à celle de la plateforme
            businessResult.Merge(IsAppVersionGreaterEqualsThanPlatformMinVersion(param.CompatibleMiniVersion));
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // From here on, _connect targets the order's domain; the checks that follow and
            // CreateTaskPVInstance depend on it.
            _connect = DalHelper.SetCurrentConnectDomain(applicationDomain.Id, datasetLabel);

            //Vérifie si la base n'est pas en train d'être maintenue
            businessResult.Merge(IsDatabaseStateOk());
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            //Vérification que l'Lanlavik domainId soit accessible
            PVDomainHelper.GetCountryFromLanlavikDomainId(SqlQueryService.GetLanlavikDomainId(), out string countryCode);
            // The country of the domain is compared with the partner's country code by exact,
            // case-sensitive string equality.
            if (!param.PartnerCountryCode.Equals(countryCode))
            {
                businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.PartnerCountryCodeWrong, "Le Code Pays de l'abonné " + countryCode + " est différent de celui du partenaire " + param.PartnerCountryCode + ".");
                return businessResult;
            }

            //Vérification que la tâche est gérée par GF
            var res = TaskPVDalService.GetTaskPV(param.IEId, _connect);
            businessResult.Merge(res);
            // A failed lookup and a missing task both produce the InexistantTaskId error.
            if (!businessResult.IsSuccess || res.Value == null)
            {
                businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.InexistantTaskId, "L'identifiant de la tâche n'existe pas.");
                return businessResult;
            }
            else
            {
                _taskPV = res.Value;
                // Web tasks are handled as exports and WebWorkOrder tasks as imports; any other
                // kind goes straight to building the instance with no extra check.
                if (res.Value.Kind == TaskPVKind.Web)
                {
                    //Params obligatoires pour les tâches d'export
                    if (param.DataFilter == null || param.DataFilter.Year == 0 || param.DataFilter.IdentificationCodes == null || param.DataFilter.IdentificationCodes.Count == 0)
                    {
                        // Exports need a year and at least one identification code, because
                        // CheckData and the variables built later rely on them.
                        businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.MissingYearOrSIRET, "Pour une tâche d'export, l'année et les SIRETs sont obligatoires.");
                        return businessResult;
                    }
                    //Vérification que les éléments du filtre existent dans GF avec au moins une culture actionnées dans la période 
                    if (!CheckData(param.DataFilter, param.DomainId, param.IEId))
                    {
                        // When CheckData finds nothing to export, the result is returned with no
                        // error and no instance.
                        return businessResult;
                    }
                }
                else if (res.Value.Kind == TaskPVKind.WebWorkOrder)
                {
                    //Pas de filtre obligatif pour les tâches d'import, il est donc supprimé afin de ne pas être pris en compte
                    param.DataFilter = null;
                    //Params obligatoires pour les tâches d'import
                    if (string.IsNullOrEmpty(param.FileName))
                    {
                        // Imports only need a file name; the filter was cleared just above, so no
                        // filter variables go into the instance.
                        businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.MissingFileName, "Pour une tâche d'import, le nom de fichier est obligatoire.");
                        return businessResult;
                    }
                }
            }
            // Errors from building the instance are merged, and its value is passed on even when
            // it is null.
            var resCreateTaskPVInstance = CreateTaskPVInstance(param);
            businessResult.Merge(resCreateTaskPVInstance);
            businessResult.Value = resCreateTaskPVInstance.Value;
            return businessResult;
        }

        /// <summary>
        /// Compares the two versions as whole strings with object.Equals, so "3.1.0" and "3.1"
        /// differ, while two nulls count as equal.
        /// </summary>
        public static BusinessResult IsDatabaseVersionAppVersionSame(DomainLocation domainLocation, string versionBaseMax)
        {
            BusinessResult result = new BusinessResult();
            if (!object.Equals(domainLocation.VersionBase, versionBaseMax))
            {
                result.AddError(BusinessErrorKindsPV.PlatformAPI.DatabaseVersionAppVersionNotSame,
                "Version BDD " + domainLocation.VersionBase + " du domaine " + domainLocation.Id + " incompatible avec le service " + ConfigurationDeployment.ApplicationInformations.VersionBaseMax);
            }

            return result;
        }

        /// <summary>
        /// Vérifie si la version de GF est inférieure à la version minimale nécessaire à l'abonnement du partenaire
        /// </summary>
        /// <param name="compatibleMinVersion"></param>
        /// <returns></returns>
        public static BusinessResult IsAppVersionGreaterEqualsThanPlatformMinVersion(string compatibleMinVersion)
        {
            // Compares the two dotted versions part by part from the left. Example: with service
            // "3.2.0" and minimum "3.4.1", the first parts are equal, then 4 > 2 gives
            // PlatformVersionGreaterThanAppVersion. With "3.5.0" against "3.4.9", the second part,
            // 5 > 4, ends the loop with success.
            BusinessResult result = new BusinessResult();

            string[] versionBaseMax = ConfigurationDeployment.ApplicationInformations.VersionBaseMax.Split('.');
            string[] compMinVersion = compatibleMinVersion.Split('.');

            // compatibleMinVersion must not be null, since Split is called on it. Versions without
            // exactly three parts skip the comparison and pass with no error.
            if (versionBaseMax != null && compMinVersion != null
                    && versionBaseMax.Length == 3 && compMinVersion.Length == 3)
            {
                for (int i = 0; i < compMinVersion.Length; i++)
                {
                    int verMax, verMin;
                    if (!int.TryParse(versionBaseMax[i], out verMax)
                        || !int.TryParse(compMinVersion[i], out verMin))
                    {
                        result.AddError(BusinessErrorKindsPV.PlatformAPI.AppVersionBadFormat,
                                        "La version du service ou de la plateforme ne permet pas d'être traduit en entier.");
                        // A part that is not an integer ends the comparison with
                        // AppVersionBadFormat.
                        break;
                    }

                    if (verMin > verMax)
                    {
                        result.AddError(BusinessErrorKindsPV.PlatformAPI.PlatformVersionGreaterThanAppVersion,
                                        "Version de " + ConfigurationDeployment.ApplicationInformations.ApplicationName +
                                        " (" + ConfigurationDeployment.ApplicationInformations.VersionBaseMax + ") inférieure à la version minimale requise pour l'abonnement " + compatibleMinVersion);
                        break;
                    }
                    else if (verMax > verMin)
                    {
                        // A higher service part settles the comparison in the service's favour, so
                        // later parts are not compared; equal parts move on to the next one.
                        break;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Vérifie si la base est en train d'être maintenue à chaud.
        /// </summary>
        /// <returns></returns>
        public BusinessResult IsDatabaseStateOk()
        {
            // Any value of the 'IsUpgraded' extended property on the database means maintenance is
            // running, whatever that value is.
            BusinessResult result = new BusinessResult();
            string metadata = null;
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, result))
            {
                // The IF EXISTS guard returns no rows when the property is absent, so nothing is
                // read and metadata stays null.
                const string SQL_QUERY = @"IF EXISTS (Select name From fn_listextendedproperty('IsUpgraded', null, null, null, null, null, null))
                            BEGIN
                                Select value From fn_listextendedproperty('IsUpgraded', null, null, null, null, null, null);
                            END";

                using (var command = dataAccessSession.CreateSqlCommand(SQL_QUERY))
                {
                    command.Parameters.Clear();
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        if (dataAccessReaderResult.Read())
                        {
                            metadata = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "value");
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            // The maintenance error is added after the session is closed, so it has no effect on
            // whether the session was completed.
            if (metadata != null)
            {
                //La maintenance à chaud est en cours
                result.AddError(BusinessErrorKindsPV.PlatformAPI.UpgradeDatabaseRunning,
                    "La base qui contient le domaine est en cours de maintenance à chaud.");
            }

            return result;
        }
    }
}
