/*
 * Serves the sync client's requests against a domain database. It identifies or authenticates the
 * client, reads and writes client and server synchronization versions, and keeps a per-server
 * context id. It also builds and removes change-tracking triggers and temporary tracking tables,
 * creates packages, and handles settings, availability flags, blocking state and logs. Most public
 * methods pass straight through to SynchroDalService, SyncTrackingService, SyncLogDalService or
 * SyncSettingsDalService, and failures travel inside a BusinessResult whose IsSuccess gates each
 * later step. GetChangeTrackingSyncData installs one SyncContext per tracked concept with tracking
 * tables and context triggers, and DeleteChangeTrackingUpdateData later drops those triggers and
 * the Update tables by the same TempId. CreateSyncTrackingTable picks concept-specific SQL
 * fragments through three switch dispatchers before building the tracking table and its packages.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third.MergeFarmGroup;
using Lanlavik.PV.Core.Tfi;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Trace = Lanlavik.Diagnostics.Trace;
using TraceLevel = Lanlavik.Diagnostics.TraceLevel;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Synchro service
    /// </summary>
    public class SyncManagerService : ServiceBase, ISyncManagerService
    {
        /// <summary>
        /// Charge les derniers versions de synchro du client pour chaque concept à synchroniser
        /// </summary>
        /// <param name="synchronization">Synchronisation.</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #GET_LAST_SYNCHRONIZATION_VERSIONS_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSynchronizationVersions(Synchronization synchronization, SyncFilter syncFilter)
        {
            // A new SynchroDalService is created per call and this service keeps no state between
            // calls. The returned dictionary is keyed by Guid; GetChangeTrackingSyncData indexes
            // it by sync task id, one set of SyncVersions per task.
            return new SynchroDalService().GetLastSynchronizationVersions(synchronization, syncFilter);
        }

        /// <summary>
        /// Mets à jour la version de fin de synchro sur les versions de synchro du client
        /// </summary>
        /// <param name="synchronization">Synchronisation</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SERVER_INPUT_UPDATE_SYNC_VERSIONS_FORMAT#
        /// </returns>
        public BusinessResult UpdateSynchronizationState(Synchronization synchronization, SyncFilter syncFilter)
        {
            // Only the synchronization is handed to InputSyncService, which does all the work and
            // returns the outcome unchanged.
            return new InputSyncService().UpdateSynchronizationState(synchronization);
        }

        /// <summary>
        /// Retourne l'id de contexte qui correspond au ContextKind et SyncServerId
        /// </summary>
        /// <param name="syncServerId">Id du serveur</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SERVER_GET_CONTEXT_ID_FORMAT#
        /// </returns>
        public BusinessResult<Guid> GetContextId(Guid syncServerId, SyncFilter syncFilter)
        {
            // Returns the context id stored for this sync server. GetChangeTrackingSyncData treats
            // an empty Guid here as "no context yet", generates a new one and stores it with
            // UpdateContextId.
            return new SynchroDalService().GetContextId(syncServerId);
        }

        /// <summary>
        /// Met à jour l'identifiant du contexte en base
        /// </summary>
        /// <param name="syncServerId">Id du serveur</param>
        /// <param name="contextId">Id de contexte</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SERVER_UPDATE_CONTEXT_ID_FORMAT#
        /// </returns>
        public BusinessResult UpdateContextId(Guid syncServerId, Guid contextId, SyncFilter syncFilter)
        {
            // Stores the pairing of sync server and context id. GetChangeTrackingSyncData calls it
            // with a freshly generated Guid when GetContextId returned an empty one.
            return new SynchroDalService().UpdateContextId(syncServerId, contextId);
        }

        /// <summary>
        /// Retourne la version électronique en cours
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SERVER_GET_CURRENT_VERSION_FORMAT#
        /// </returns>
        public BusinessResult<int> GetCurrentVersion()
        {
            // Returns the current version number from the database. GetChangeTrackingSyncData
            // stores it as each SyncContext.CurrentVersion, and DeleteChangeTrackingUpdateData
            // uses it as the upper bound of the version range it traces.
            return new SynchroDalService().GetCurrentVersion();
        }

        /// <summary>
        /// Ajoute ou Met à jour les versions de synchro du serveur pour le client en fonction du concept
        /// </summary>
        /// <param name="syncServerId">Id du serveur : void si application mono-utilisateur.</param>
        /// <param name="syncDomainId">Id du domaine de synchronisation.</param>
        /// <param name="concept">Le concept à ajouter/mettre à jour.</param>
        /// <param name="syncVersions">Les versions de synchro du serveur pour une Pseudo-Stratégie de cloisonnement pour le Id=client.</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #GET_EXISTING_SYNCHRONIZATION_VERSIONS_FORMAT#, #SYNC_SERVER_ADD_SYNCHRONIZATION_VERSIONS_FORMAT#, #SYNC_SERVER_UPDATE_SYNCHRONIZATION_VERSIONS_FORMAT#
        /// </returns>
        public BusinessResult AddAndUpdateSynchronizationVersions(Guid syncServerId, int syncDomainId, SyncConcept concept, HashSet<SyncVersions> syncVersions, SyncFilter syncFilter, ConnectBase connect)
        {
            // This single result collects everything. It is passed to the DataAccessSession and
            // merged with each DAL step, so one violation skips the remaining steps and prevents
            // Complete.
            var result = new BusinessResult();

            try
            {
                // SyncSqlQueryService.CurrentSyncContext is static, so this sets the domain for
                // every query built while it is in place. Only SyncDomainId is filled in. The
                // finally block below resets it to null even when an exception escapes.
                SyncSqlQueryService.CurrentSyncContext = new SyncContext
                {
                    SyncDomainId = syncDomainId
                };

                // The session is opened on the caller's connect. The lookup, the update and the
                // insert all use session.Connection, so they share one session, and it is
                // completed only at the end.
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    // Splits the incoming syncVersions for this server and concept into those
                    // already stored and those not yet stored. The next two blocks act on each
                    // part.
                    BusinessResult<GetExistingSynchronizationVersionsResult> existingSynchroVersionsResult =
                        SynchroDalService.GetExistingSynchronizationVersions(syncServerId, concept, syncVersions, session.Connection);
                    result.Merge(existingSynchroVersionsResult);

                    // The update runs only when the lookup succeeded and found at least one stored
                    // version. A null Value, a null list or an empty list skips it without error.
                    if (result.IsSuccess && existingSynchroVersionsResult.Value != null && existingSynchroVersionsResult.Value.ExistingSyncVersions != null &&
                        existingSynchroVersionsResult.Value.ExistingSyncVersions.Count > 0)
                    {
                        result.Merge(SynchroDalService.UpdateSynchronizationVersions(syncServerId, concept, existingSynchroVersionsResult.Value.ExistingSyncVersions, session.Connection));
                    }

                    // New versions are inserted only after the update succeeded. For example, with
                    // 3 incoming versions of which 2 are stored, 2 are updated here first and then
                    // 1 is added.
                    if (result.IsSuccess && existingSynchroVersionsResult.Value != null && existingSynchroVersionsResult.Value.NotExistingSyncVersions != null &&
                        existingSynchroVersionsResult.Value.NotExistingSyncVersions.Count > 0)
                    {
                        result.Merge(SynchroDalService.AddSynchronizationVersions(syncServerId, concept, existingSynchroVersionsResult.Value.NotExistingSyncVersions, session.Connection));
                    }


                    // Complete is reached only when the lookup, the update and the insert all left
                    // no violation. A failing step leaves the session uncompleted at dispose.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            finally
            {
                // Clearing the static context here means a later caller never inherits this domain
                // id, even if a DAL call threw.
                SyncSqlQueryService.CurrentSyncContext = null;
            }

            return result;
        }

        #region Synchro Session

        /// <summary>
        /// Retourne les informations de synchronisation demandées par le client
        /// </summary>
        /// <param name="identificationInfo">Informations d'identification en cours</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #INPROC_AUTH_PROVIDER_GET_DOMAINS_LIST_FORMAT#, #AUTH_PROV_GET_USER_FORMAT#, #SYNC_IDENTIFY_FORMAT#, #DOMAIN_SQL_RETRIEVE_STATUS_FORMAT#
        /// </returns>
        public BusinessResult<SyncIdentificationResult> Identify(IdentificationInfo identificationInfo)
        {
            // identificationInfo is checked before anything else because every later step reads
            // DomainId, DatasetLabel or UserId from it.
            ParameterHelper.CheckNullParameter(identificationInfo, "identificationInfo");

            // The client id from the current service context decides which domains GetDomainsList
            // returns for this caller.
            var clientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.ClientId;

            string datasetLabel = null;
            DomainContextInformation domain = null;

            BusinessResult<SyncIdentificationResult> result = new BusinessResult<SyncIdentificationResult>();

            BusinessResult businessResult;
            // Errors come back through the out businessResult rather than as exceptions. The
            // domain list is then filtered locally by DomainId.
            var domains = InProcessAuthenticationProvider.GetDomainsList(clientId,
                ConfigurationDeployment.ApplicationInformations, out businessResult);

            // Any violation is only traced. The caller receives a generic UnavailableDataBase
            // error with a resource key, not the original messages.
            if (businessResult.HasViolations())
            {
                foreach (var violation in businessResult.Violations)
                {
                    Trace.Write(violation.Message);
                }

                result.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, "Sync.Message.UnavailableDataBaseError");
                return result;
            }

            // Several entries can share a DomainId and differ only by DataSetLabel, so the
            // requested label is used only when there is more than one candidate.
            List<DomainContextInformation> domainCandidates = domains.Where(domain1 => domain1.DomainId == identificationInfo.DomainId).ToList();
            if (domainCandidates.Count > 1)
            {
                datasetLabel = identificationInfo.DatasetLabel;
                // Labels match when both are null or empty, or when they are equal under ordinal,
                // case-sensitive string comparison. Example: candidate labels "" and "A" with
                // request null gives the first; "A" gives the second; "a" gives none, so domain is
                // null and the method returns UnavailableDataBase.
                domain = domainCandidates.FirstOrDefault(domain1 => (String.IsNullOrEmpty(domain1.DataSetLabel) && String.IsNullOrEmpty(datasetLabel)) || domain1.DataSetLabel == datasetLabel);
            }
            else
            {
                // With one candidate, the requested label is ignored and the domain's own label is
                // returned to the client. With zero candidates, domain and datasetLabel both stay
                // null.
                domain = domainCandidates.FirstOrDefault();
                datasetLabel = domain?.DataSetLabel;
            }

            // A missing domain is traced with a localized message and reported as
            // UnavailableDataBase, the same error kind the client gets when domain listing fails.
            if (domain == null)
            {
                Trace.Write(FrameworkResources.Instance.GetString("Startup.Errors.DomainIdNotFound"));
                result.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, "Sync.Message.UnavailableDataBaseError");
                return result;
            }

            // The reference domain id is looked up first. Any violation from the lookup ends the
            // method with that violation merged into result.
            int lanlavikDomain = PVContextService.GetLanlavikDomain(out businessResult);
            result.Merge(businessResult);
            if (result.HasViolations())
            {
                return result;
            }

            // The database version check is skipped for the Lanlavik domain itself; every other
            // domain must report DatabaseStatus.Success for its base version.
            if (identificationInfo.DomainId != lanlavikDomain)
            {
                if (DomainSqlHelper.GetDomainStatus(ConfigurationDeployment.ApplicationInformations, domain.DomainLocation.VersionBase) != DatabaseStatus.Success)
                {
                    // The trace records both the application version and the domain's base
                    // version, while the client gets only the IncompatibleApplicationVersion
                    // error.
                    Trace.Write(FrameworkResources.Instance.GetString("Startup.Authentication.UnsupportedDatabaseVersion",
                                                                                ConfigurationDeployment.ApplicationInformations.Version, domain.DomainLocation.VersionBase));
                    result.AddError(BusinessErrorKindsPV.Sync.IncompatibleApplicationVersion, "Sync.Message.IncompatibleApplicationVersionError");
                    return result;
                }
            }

            // Value is created before the user lookup so User can be assigned directly. It is set
            // back to null below if the lookup fails.
            result.Value = new SyncIdentificationResult();

            businessResult = null;
            // The user is fetched by UserId from the directory service, and its violations are
            // merged so the check below sees them together with earlier ones.
            result.Value.User = UserDirectoryManager.DirectoryService.GetUser(identificationInfo.UserId, out businessResult);
            result.Merge(businessResult);
            // Success needs both a user and no violation in result, including those merged from
            // earlier steps. Only then is the chosen dataset label returned.
            if (result.Value.User != null && !result.HasViolations())
            {
                result.Value.DataSetLabel = datasetLabel;
            }
            else
            {
                // Every accumulated violation is traced. A single UserNotFound error with the
                // localized authentication-failed text is added, and Value is nulled so no partial
                // result reaches the caller.
                foreach (var violation in result.AllViolations())
                {
                    Trace.Write(violation.Message);
                }

                result.AddError(BusinessErrorKindsPV.Sync.UserNotFound, FrameworkResources.Instance.GetString("Startup.Errors.AuthenticationFailed"));
                result.Value = null;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Retourne les informations de synchronisation demandées par le client avec l'authentification.
        /// </summary>
        /// <param name="authenticationInfo">Informations d'authentification en cours</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #INPROC_AUTH_PROVIDER_GET_DOMAINS_LIST_FORMAT#, #SYNC_IDENTIFY_FORMAT#, #DOMAIN_SQL_RETRIEVE_STATUS_FORMAT#
        /// </returns>
        public BusinessResult<SyncAuthenticationResult> Authenticate(AuthenticationInfo authenticationInfo)
        {
            // authenticationInfo is checked first because DomainId is read from it while building
            // the context info just below.
            ParameterHelper.CheckNullParameter(authenticationInfo, "authenticationInfo");

            // The context info is both the domain filter and, later, the constructor argument of
            // the authentication provider. DatasetLabel stays null unless several domains share
            // the id.
            var contextInfo = new InProcessAuthenticationContextInfo()
            {
                ClientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.ClientId,
                DatasetLabel = null,
                DomainId = authenticationInfo.DomainId
            };

            bool isPasswordValid = false;

            InProcessAuthenticationProvider provider = null;
            DomainContextInformation domain = null;

            BusinessResult<SyncAuthenticationResult> result = new BusinessResult<SyncAuthenticationResult>();

            BusinessResult businessResult;
            // Same domain listing as Identify: violations are traced and replaced by a generic
            // UnavailableDataBase error.
            var domains = InProcessAuthenticationProvider.GetDomainsList(contextInfo.ClientId,
                ConfigurationDeployment.ApplicationInformations, out businessResult);

            if (businessResult.HasViolations())
            {
                foreach (var violation in businessResult.Violations)
                {
                    Trace.Write(violation.Message);
                }

                result.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, "Sync.Message.UnavailableDataBaseError");
                return result;
            }

            List<DomainContextInformation> domainCandidates = domains.Where(domain1 => domain1.DomainId == contextInfo.DomainId).ToList();
            if (domainCandidates.Count > 1)
            {
                // Unlike Identify, the label is not taken from the request. SyncHelper derives it
                // from the radical application and the domain id, and the same matching rule (both
                // empty, or ordinal equality) then picks the domain.
                contextInfo.DatasetLabel = SyncHelper.GetSyncDataSetLabel(ServiceContext.Current.RadicalApplication, contextInfo.DomainId);
                domain = domainCandidates.FirstOrDefault(domain1 => (String.IsNullOrEmpty(domain1.DataSetLabel) && String.IsNullOrEmpty(contextInfo.DatasetLabel)) || domain1.DataSetLabel == contextInfo.DatasetLabel);
            }
            else
            {
                // With a single candidate, contextInfo.DatasetLabel stays null. The DataSetLabel
                // returned below is then null even if that domain has a label.
                domain = domainCandidates.FirstOrDefault();
            }

            if (domain == null)
            {
                Trace.Write(FrameworkResources.Instance.GetString("Startup.Errors.DomainIdNotFound"));
                result.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, "Sync.Message.UnavailableDataBaseError");
                return result;
            }

            int lanlavikDomain;
            // Only the reference-domain lookup is wrapped. It is the first database access in this
            // method, so a connection failure surfaces here as a business error instead of an
            // exception.
            try
            {
                lanlavikDomain = PVContextService.GetLanlavikDomain(out businessResult);
                result.Merge(businessResult);
                if (result.HasViolations())
                {
                    return result;
                }
            }
            catch (DbException sqlExp)
            {
                // Database exceptions are traced at Error level.
                // CheckDataBaseExceptionOnConnection then receives the selected domain's
                // connection, the exception and result, and writes its outcome into result before
                // returning.
                Trace.Write(sqlExp, TraceLevel.Error);
                Trace.Write(FrameworkResources.Instance.GetString("Lanlavik.Progiciel.Data.Authenticate.InvalidDBConnection"));

                DataBaseHelper.CheckDataBaseExceptionOnConnection(domain.DomainLocation.Connect, sqlExp, result);
                return result;
            }
            catch (Exception e)
            {
                // Any other exception is traced as Fatal and reported to the client as the generic
                // UnavailableDataBase error.
                Trace.Write(e, TraceLevel.Fatal);
                Trace.Write(FrameworkResources.Instance.GetString("Lanlavik.Progiciel.Data.Authenticate.InvalidDBConnection"));
                result.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, "Sync.Message.UnavailableDataBaseError");
                return result;
            }

            // Same version gate as Identify: domains other than the reference one must report
            // DatabaseStatus.Success for their base version, or the client gets
            // IncompatibleApplicationVersion.
            if (contextInfo.DomainId != lanlavikDomain)
            {
                if (DomainSqlHelper.GetDomainStatus(ConfigurationDeployment.ApplicationInformations, domain.DomainLocation.VersionBase) != DatabaseStatus.Success)
                {
                    Trace.Write(FrameworkResources.Instance.GetString("Startup.Authentication.UnsupportedDatabaseVersion",
                                                                                ConfigurationDeployment.ApplicationInformations.Version, domain.DomainLocation.VersionBase));
                    result.AddError(BusinessErrorKindsPV.Sync.IncompatibleApplicationVersion, "Sync.Message.IncompatibleApplicationVersionError");
                    return result;
                }
            }

            // The provider is built from contextInfo, so it authenticates against the selected
            // domain id and the dataset label chosen above.
            provider = new InProcessAuthenticationProvider(contextInfo);
            result.Value = new SyncAuthenticationResult();
            // The provider returns the user and fills isPasswordValid and businessResult through
            // out parameters.
            result.Value.User = provider.Authenticate(authenticationInfo, out isPasswordValid, out businessResult);
            // A returned user with no violations in result counts as success, and the dataset
            // label chosen earlier is sent back with it.
            if (result.Value.User != null && !result.HasViolations())
            {
                result.Value.DataSetLabel = contextInfo.DatasetLabel;
            }
            else
            {
                // On failure, violations already in result are traced. A UserNotFound error is
                // added and Value is nulled, the same shape of failure as Identify.
                if (result.HasViolations())
                {
                    foreach (var violation in result.AllViolations())
                    {
                        Trace.Write(violation.Message);
                    }
                }

                result.AddError(BusinessErrorKindsPV.Sync.UserNotFound, FrameworkResources.Instance.GetString("Startup.Errors.AuthenticationFailed"));
                result.Value = null;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Retourne les droits par domaine de synchronisation d'un utilisateur
        /// </summary>
        /// <param name="syncConceptIds">Liste des ids de concept de synchronisation</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_LOAD_SYNC_CONCEPTS_RIGHTLINKLEVEL_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<SyncConcept, List<RightLinkLevel>>> LoadSyncConceptsRightLinkLevel(IEnumerable<int> syncConceptIds)
        {
            // The DAL writes its errors into result and returns the dictionary.
            BusinessResult<Dictionary<SyncConcept, List<RightLinkLevel>>> result = new BusinessResult<Dictionary<SyncConcept, List<RightLinkLevel>>>();
            Dictionary<SyncConcept, List<RightLinkLevel>> syncConceptsRightLinkLevel = new SynchroDalService().LoadSyncConceptsRightLinkLevel(syncConceptIds, result);
            // Value is assigned whatever the DAL returned, even when result holds violations.
            result.Value = syncConceptsRightLinkLevel;
            return result;
        }

        /// <summary>
        /// Récupère l'état des tables ciblées par la synchronisation (état du ChangeTracking)
        /// </summary>
        /// <param name="synchronization">La synchronisation</param>
        /// <param name="getClientTablesState">Soit renvoyer l'état des tables côté client, soit côté serveur</param>
        /// <param name="syncFilter">The sync filter.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_GET_TABLES_STATE_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<Guid, bool>> GetTablesState(Synchronization synchronization, bool getClientTablesState, SyncFilter syncFilter)
        {
            // The DAL reports into its own dalOperationResult, which is merged afterwards. Value
            // is set from the DAL's return regardless of success.
            BusinessResult<Dictionary<Guid, bool>> operationResult = new BusinessResult<Dictionary<Guid, bool>>();
            BusinessResult dalOperationResult = new BusinessResult();

            // getClientTablesState selects whether the client-side or the server-side table state
            // is read. The dictionary maps a Guid to a flag per table.
            operationResult.Value = SynchroDalService.GetChangeTrackingTablesState(synchronization, getClientTablesState, dalOperationResult);
            operationResult.Merge(dalOperationResult);

            return operationResult;
        }

        /// <summary>
        /// Récupère la plus grande version de synchronisation serveur existante pour une tâche et un concept
        /// </summary>
        /// <param name="taskPVKind"></param>
        /// <param name="concept"></param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #GET_LATEST_SYNC_VERSION_FROM_TASK_CONCEPT_FORMAT#
        /// </returns>
        public BusinessResult<int> GetLastServerSynchronizationVersion(TaskPVKind taskPVKind, SyncConcept concept)
        {
            // Static DAL call; returns the highest stored server sync version for this task kind
            // and concept.
            return SynchroDalService.GetLastServerSynchronizationVersion(taskPVKind, concept);
        }

        /// <summary>
        /// Retourne si des fermes ont été ajouté en base par fusion des fermes
        /// </summary>
        /// <param name="localFarmIds"></param>
        /// <param name="lastServerSyncVersion"></param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNCHRO_HAS_ADDED_FARMS_BY_MERGE_FORMAT#
        /// </returns>
        public BusinessResult<bool> HasAddedFarmsByMerge(List<Guid> localFarmIds, int lastServerSyncVersion)
        {
            // Static DAL call comparing the local farm ids with merge additions made after
            // lastServerSyncVersion.
            return SynchroDalService.HasAddedFarmsByMerge(localFarmIds, lastServerSyncVersion);
        }

        /// <summary>
        /// Retourne les tables utilisées par les concepts de synchro
        /// </summary>
        /// <param name="syncConcepts"></param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_CONCEPT_GET_LINKED_TABLE_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> GetChangeTrackingTables(List<SyncConcept> syncConcepts)
        {
            // GetChangeTrackingSyncData calls this with null and then iterates over whatever
            // concept-to-tables map comes back. GetCTMinValidVersion passes an explicit list.
            return SynchroDalService.GetSyncConceptLinkedTable(syncConcepts);
        }

        /// <summary>
        /// Vérifie les dernières versions de synchro de chaque concept pour les ids de FarmGroup passé en paramètre
        /// et ajoute celles qui ne sont pas en table
        /// </summary>
        /// <param name="syncServerId">Synchro Server id</param>
        /// <param name="farmGroupIds">Ids Farm group</param>
        /// <param name="syncKindCode">Code de genre de synchro selon un attribut de la tâche correspondante</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_CHECK_SYNCV_LAST_FORMAT#, #SYNC_CONCEPT_ADD_LAST_SYNCVERSION_FORMAT#
        /// </returns>
        public BusinessResult CheckAndAddConceptLastSyncVersions(Guid syncServerId, IEnumerable<Guid> farmGroupIds, string syncKindCode)
        {
            // Two steps share one result: the check yields the missing SyncVersion list, and the
            // add step runs only if the check left no violation.
            BusinessResult result = new BusinessResult();

            BusinessResult<List<SyncVersion>> sqlOperationResult = SynchroDalService.CheckConceptLastSyncVersions(syncServerId, farmGroupIds, syncKindCode);
            result.Merge(sqlOperationResult);
            if (result.IsSuccess)
            {
                // The list returned by the check is passed unchanged to the add step with the same
                // syncServerId.
                BusinessResult dalResult = SynchroDalService.AddConceptLastSyncVersions(sqlOperationResult.Value, syncServerId);
                result.Merge(dalResult);
            }

            return result;
        }

        #endregion

        #region Log

        /// <summary>
        /// Save the log list
        /// Note: This method can raise SecurityNotAllowedException
        /// </summary>
        /// <param name="syncLogs">Sync log list</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SAVE_LOG_FORMAT#
        /// </returns>
        public BusinessResult SaveLogs(List<SyncLog> syncLogs)
        {
            // Pure delegation; the DAL persists the given log list and reports failures in the
            // returned result.
            return SyncLogDalService.SaveLogs(syncLogs);
        }

        /// <summary>
        /// Est ce que les logs de synchro sont activés ?
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #DEBUGPARAM_IS_SYNCHRONIZATION_LOG_ACTIVATED_FORMAT#
        /// </returns>
        public BusinessResult<bool> IsSyncLogActivated()
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            BusinessResult debugParamResult;
            // Reads the TRACE_SYNCLOG debug parameter at the Third context level; its status comes
            // back through debugParamResult.
            var debugParam = new SettingsService().GetDebugParamsSettingsValue("TRACE_SYNCLOG", PVContextLevel.Third, out debugParamResult);

            // When the lookup fails, Value keeps the default false, and the returned result
            // carries no violation from the lookup.
            if (debugParamResult.IsSuccess)
            {
                // Only the exact string "1" turns logging on; "0", "true" or " 1" all give false.
                result.Value = debugParam.Equals("1");
            }
            return result;
        }

        #endregion

        #region SQL queries log

        /// <summary>
        /// Charge les ids des transactions SQL pour le suivi de logs
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_LOAD_SQL_INFOS_FORMAT#
        /// </returns>
        public BusinessResult<SQLInfos> LoadSQLInfos()
        {
            // Pure delegation to the log DAL for the SQL transaction ids used in log tracking.
            return SyncLogDalService.LoadSQLInfos();
        }
        #endregion

        /// <summary>
        /// Get the current synchronization version for a concept
        /// </summary>
        /// <param name="conceptId">Concept id</param>
        /// <param name="farmGroupId">Farm Group id or null</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_CONCEPT_GET_SERVER_SYNCVERSION_FORMAT#
        /// </returns>
        public BusinessResult<long?> GetServerSyncVersion(int conceptId, Guid? farmGroupId)
        {
            // The instance overload passes a null connect to the static overload, so the DAL
            // decides which connection to use.
            return GetServerSyncVersion(conceptId, farmGroupId, null);
        }

        /// <summary>
        /// Get the current synchronization version for a concept
        /// </summary>
        /// <param name="conceptId">Concept id</param>
        /// <param name="farmGroupId">Farm Group id or null</param>
        /// <param name="connect">The Connect.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_CONCEPT_GET_SERVER_SYNCVERSION_FORMAT#
        /// </returns>
        public static BusinessResult<long?> GetServerSyncVersion(int conceptId, Guid? farmGroupId, ConnectBase connect)
        {
            // A fresh result wraps the DAL result: its violations are merged and Value is copied
            // explicitly right after.
            BusinessResult<long?> result = new BusinessResult<long?>();

            BusinessResult<long?> daolResult = SynchroDalService.GetServerSyncVersion(conceptId, farmGroupId, connect);
            result.Merge(daolResult);
            result.Value = daolResult.Value;
            return result;
        }

        /// <summary>
        /// Charge les historiques de fusion de fermes entre les versions.
        /// </summary>
        /// <param name="lastSyncVersion">Plus petite version de synchro du serveur.</param>
        /// <param name="currentSyncVersion">Plus grande version de synchro du serveur</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #MERGEFARMGROUP_LOAD_ADDED_HISTORY_FORMAT#
        /// </returns>
        public BusinessResult<List<MergeFarmGroupHistory>> LoadAddedMergeFarmGroupHistories(long lastSyncVersion, long currentSyncVersion)
        {
            // A new MergeFarmGroupService answers the request. The two versions bound the range of
            // merge histories returned.
            MergeFarmGroupService mergeFarmGroupService = new MergeFarmGroupService();
            return mergeFarmGroupService.LoadAddedMergeFarmGroupHistories(lastSyncVersion, currentSyncVersion);
        }

        /// <summary>
        /// Supprime des exploitations puis met à jour la table des CLIENT_SYNCVERSION
        /// </summary>
        /// <param name="farmGroupIds">Ids des exploitations à supprimer.</param>
        /// <param name="currentServerSyncVersion">Version de synchro de fin actuelle du serveur.</param>
        /// <param name="endServerSyncVersion">Version de synchro de fin cible du serveur.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #GET_CLIENT_SYNCVERSION_FORMAT#
        /// </returns>
        public BusinessResult DeleteFarmGroupsAndUpdateVersions(IEnumerable<Guid> farmGroupIds, long currentServerSyncVersion, long endServerSyncVersion)
        {
            // Three separate results are used so that the client-version update in the finally
            // block can run and report even when the farm deletion fails. They are merged into
            // result only afterwards.
            var result = new BusinessResult();
            var inputFarmService = new InputFarmService();
            var updateClientVersionResult = new BusinessResult();
            var deleteResult = new BusinessResult();

            // The merging property is added with value false before anything else. If that fails,
            // nothing below runs and the method returns that failure.
            result.Merge(SynchroDalService.AddIsMergingManagedProperty(false));

            if (result.IsSuccess)
            {
                // -1 marks "client version not read". It is still passed to UpdateEndSyncVersions
                // below only if result stayed successful, which requires the finally block to have
                // succeeded.
                long clientSyncVersion = -1;

                try
                {
                    // Deletion is skipped for null or empty ids. The client and server versions
                    // are still updated in that case.
                    if (farmGroupIds != null && farmGroupIds.Any())
                    {
                        deleteResult.Merge(
                            inputFarmService.DeleteFarmGroupsWithConcepts(farmGroupIds));
                    }
                }
                finally
                {
                    // Running the client-version update in finally means it happens even if
                    // DeleteFarmGroupsWithConcepts throws. The exception still propagates
                    // afterwards and the merges below are skipped.
                    using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(updateClientVersionResult))
                    {
                        // The database's current version, read on this session's connection,
                        // becomes the new client sync version.
                        clientSyncVersion = DatabaseDalService.GetCurrentVersion(session.Connection, updateClientVersionResult);
                        // Only a positive version is written; 0 or a negative value leaves the
                        // session uncompleted and the client versions unchanged.
                        if (updateClientVersionResult.IsSuccess && clientSyncVersion > 0)
                        {
                            // Client sync versions of the AgroServer task kind are set to the
                            // version just read, in the same session.
                            updateClientVersionResult.Merge(
                                SynchroDalService.UpdateClientSyncVersions(clientSyncVersion,
                                                                   TaskPVKind.AgroServer.GetDataValue(),
                                                                   session.Connection));
                            if (updateClientVersionResult.IsSuccess)
                            {
                                session.Complete();
                            }
                        }
                    }
                }

                // Both the delete and the client-version outcomes are merged before the
                // server-side updates, so a failure in either skips them.
                result.Merge(deleteResult);
                result.Merge(updateClientVersionResult);

                if (result.IsSuccess)
                {
                    // A second session, separate from the first, holds the two server-side updates
                    // so they complete together or not at all.
                    using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                    {
                        // The Organism concept id is stored as a string data value and parsed with
                        // the invariant culture. int.Parse throws FormatException if that value is
                        // not numeric.
                        int syncconceptIdOrganism = int.Parse(Concept.Organism.GetDataValue(), CultureInfo.InvariantCulture);

                        // The Organism concept's server sync version, with no farm group, is set
                        // to currentServerSyncVersion for the AgroServer task kind.
                        result.Merge(SynchroDalService.UpdateServerSyncVersion(syncconceptIdOrganism, null, currentServerSyncVersion, TaskPVKind.AgroServer.GetDataValue(), session.Connection));
                        if (result.IsSuccess)
                        {
                            // Example: with the client version read as 120,
                            // currentServerSyncVersion 500 and endServerSyncVersion 520, the
                            // Organism row is set to 500 and UpdateEndSyncVersions receives 520
                            // and 120.
                            result.Merge(SynchroDalService.UpdateEndSyncVersions(endServerSyncVersion, clientSyncVersion, TaskPVKind.AgroServer.GetDataValue(), session.Connection));
                            if (result.IsSuccess)
                            {
                                session.Complete();
                            }
                        }
                    }
                }

                // The merging property is deleted only when every earlier step succeeded. After a
                // failure, the property added at the start stays in place with value false.
                if (result.IsSuccess)
                {
                    result.Merge(SynchroDalService.DeleteIsMergingManagedProperty());
                }
            }

            return result;
        }

        /// <summary>
        /// Ajoute le droit "Create table" à la base temporaire
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #DATABASE_ADD_TEMPDB_RIGHT_FORMAT#
        /// </returns>
        public BusinessResult AddTempDbRight()
        {
            // Delegates to the database DAL to grant the create-table right on the temporary
            // database.
            return DatabaseDalService.AddTempDbRight();
        }

        /// <summary>
        /// Indique si le traitement de fusion de fermes est en cours
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #PROPERTY_GET_VALUE_AS_BOOL_FORMAT#
        /// </returns>
        public BusinessResult<bool> GetIsMergingManagedPropertyValue()
        {
            // Reads the property that DeleteFarmGroupsAndUpdateVersions adds at its start and
            // deletes only on full success.
            return SynchroDalService.GetIsMergingManagedPropertyValue();
        }

        /// <summary>
        /// Charge le paramétrage par concept de synchro du seuil d'enregistrements non synchronisés autorisés
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_LOAD_THRESHOLD_PARAMETERS_FORMAT#
        /// </returns>
        public BusinessResult<SyncThresholdParameterCollection> LoadSyncThresholdParameters()
        {
            // The DAL is called with a null argument and returns the per-concept thresholds of
            // unsynchronized records allowed.
            return SynchroDalService.LoadSyncThresholdParameters(null);
        }

        /// <summary>
        /// Suppression des triggers de ChangeTracking de chaque contexte puis les tables temporaires correspondant à un TempId
        /// </summary>
        /// <param name="beforeUpgradeCurrentVersion">Version de ChangeTracking avant la transmission du contexte de traitement</param>
        /// <param name="syncContexts">Information sur le contexte de traitement</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_DELETE_CT_CONTEXT_TRIGGERS_FORMAT#, #SYNC_DELETE_CT_CONTEXT_TRIGGERS_CHECK_FORMAT#
        /// </returns>
        public BusinessResult DeleteChangeTrackingUpdateData(int beforeUpgradeCurrentVersion, List<SyncContext> syncContexts)
        {
            // The stopwatch times trigger and table removal for the trace written at the end.
            Stopwatch s = new Stopwatch();
            s.Start();

            BusinessResult result = new BusinessResult();
            // A separate instance is created only to read the current version after cleanup.
            SyncManagerService syncManagerService = new SyncManagerService();
            // Null or empty contexts do nothing and return an empty successful result.
            if (syncContexts != null && syncContexts.Any())
            {
                // Triggers for all contexts are dropped in one call before the per-context
                // temporary tables are removed.
                result.Merge(SyncTrackingService.DropChangeTrackingContextTriggers(syncContexts));

                // Each temporary Update table, keyed by concept and TempId, is deleted even when
                // the trigger drop failed. Every outcome is merged, so later failures add to
                // earlier ones.
                foreach (SyncContext syncContext in syncContexts)
                {
                    // Only the Update action is cleaned here, while GetChangeTrackingSyncData
                    // created tables for both Insert and Update.
                    result.Merge(SyncTrackingService.DeleteTempCTTable(syncContext.SyncConcept, syncContext.TempId, new HashSet<SyncAction> { SyncAction.Update }));
                }

                if (result.IsSuccess)
                {
                    // A check that the context triggers are gone runs only when the drop and every
                    // table deletion succeeded.
                    result.Merge(SyncTrackingService.CheckDeletedCTContextTriggers());
                }

                if (result.IsSuccess)
                {
                    // The version after cleanup is read only for the trace, so the trace shows the
                    // change-tracking range from beforeUpgradeCurrentVersion to this value.
                    BusinessResult<int> afterUpgradeCurrentVersionResult = syncManagerService.GetCurrentVersion();

                    Trace.WriteLine("Suppression des Triggers de gestion de ChangeTracking : " + s.Elapsed.TotalMilliseconds);
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "Plage de versions du CT de mise en place du contexte de moulinette : {0} - {1}",
                        beforeUpgradeCurrentVersion,
                        afterUpgradeCurrentVersionResult.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Stockage des données correspondantes au syncContext puis destruction du contexte
        /// </summary>
        /// <param name="context">Identifiant du contexte</param>
        /// <param name="currentVersion">Version de ChangeTracking en cours</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_GET_CHANGETRACKING_SYNCDATA_FORMAT#
        /// </returns>
        public BusinessResult<List<SyncContext>> GetChangeTrackingSyncData(SyncChangeTrackingContext context, out int currentVersion)
        {
            // The stopwatch measures the whole data-storage step for the trace written before the
            // triggers are recreated.
            Stopwatch s = new Stopwatch();
            s.Start();

            BusinessResult<List<SyncContext>> result = new BusinessResult<List<SyncContext>>();
            // These holders are created up front so later code can read their Value even when an
            // earlier step failed and skipped their assignment.
            BusinessResult<int> currentVersionResult = new BusinessResult<int>();
            BusinessResult<Guid> taskIdResult = new BusinessResult<Guid>();
            BusinessResult<Guid> contextIdResult = new BusinessResult<Guid>();
            Synchronization synchronization = null;
            SyncManagerService syncManagerService = new SyncManagerService();

            // The out version starts at 0 and is overwritten only when GetCurrentVersion succeeds,
            // so callers see 0 on any earlier failure.
            currentVersion = 0;
            // An empty list means callers get no contexts, not null, when a step fails.
            result.Value = new List<SyncContext>();

            // The map of tracked tables per concept is fetched first, because every SyncContext
            // built below takes its TableDescriptions from it.
            BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> syncTracedTablesResult = syncManagerService.GetChangeTrackingTables(null);
            result.Merge(syncTracedTablesResult);

            if (result.IsSuccess)
            {
                TaskPVManagerService taskPVManagerService = new TaskPVManagerService();
                // The domain's AgroServer task id selects the synchronization whose tasks and
                // versions drive the contexts.
                taskIdResult = taskPVManagerService.GetDomainTaskId(TaskPVKind.AgroServer);
                result.Merge(taskIdResult);
            }

            // An empty task id stops the method here with a successful, empty result.
            if (result.IsSuccess && !taskIdResult.Value.IsNullOrEmpty())
            {
                BusinessResult<Synchronization> synchronizationResult;
                InputSyncService inputSyncService = new InputSyncService();
                // Only the first synchronization loaded for the task is used. If none is found,
                // nothing below runs.
                synchronization = inputSyncService.LoadSynchronizations(new List<Guid> { taskIdResult.Value }, out synchronizationResult).FirstOrDefault();
                result.Merge(synchronizationResult);

                if (result.IsSuccess && synchronization != null)
                {
                    // Last versions are keyed by task id; each context below reads the set for its
                    // own task.
                    BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> syncVersionsResult = syncManagerService.GetLastSynchronizationVersions(synchronization, new SyncFilter());
                    result.Merge(syncVersionsResult);

                    // The temp-database right is requested even if the version lookup failed, and
                    // its outcome is merged too.
                    result.Merge(syncManagerService.AddTempDbRight());

                    if (result.IsSuccess)
                    {
                        contextIdResult = syncManagerService.GetContextId(synchronization.SyncServerId, new SyncFilter());
                        result.Merge(contextIdResult);
                    }

                    // With no stored context id, a new Guid is stored for this sync server and
                    // used for every context of this run.
                    if (result.IsSuccess && contextIdResult.Value.IsNullOrEmpty() && synchronization != null)
                    {
                        Guid contextId = Guid.NewGuid();

                        result.Merge(syncManagerService.UpdateContextId(synchronization.SyncServerId, contextId, new SyncFilter()));
                        contextIdResult.Value = contextId;
                    }

                    if (result.IsSuccess)
                    {
                        // The current version is read once, so every context of this run carries
                        // the same snapshot.
                        currentVersionResult = syncManagerService.GetCurrentVersion();
                        result.Merge(currentVersionResult);
                        if (currentVersionResult.IsSuccess)
                        {
                            currentVersion = currentVersionResult.Value;
                        }
                    }

                    if (result.IsSuccess)
                    {
                        // One TempId is shared by all contexts of this run.
                        // DeleteChangeTrackingUpdateData later removes the temporary tables by
                        // each context's TempId.
                        Guid tempId = Guid.NewGuid();

                        foreach (KeyValuePair<SyncConcept, TableDescriptionCollection> kvp in syncTracedTablesResult.Value)
                        {
                            // Concepts with tracked tables but no task in this synchronization are
                            // skipped, so the result holds only concepts the synchronization
                            // actually runs.
                            SyncTask task = synchronization.Tasks.FirstOrDefault(x => x.Concept == kvp.Key);

                            if (task != null)
                            {
                                SyncContext syncContext = new SyncContext();
                                syncContext.SyncConcept = kvp.Key;
                                syncContext.TableDescriptions = kvp.Value;
                                syncContext.SyncDomainId = synchronization.SyncDomainId;
                                syncContext.ContextId = contextIdResult.Value;
                                syncContext.CurrentVersion = currentVersionResult.Value;
                                syncContext.TempId = tempId;
                                syncContext.Parameters = new SyncMessageParameters();
                                // Each stored SyncVersions of the task is projected to a
                                // LastAndEndVersion made of its client-side last and end versions.
                                syncContext.LastVersions = SyncHelper.GetSyncVersion(syncVersionsResult.Value[task.Id], item => new LastAndEndVersion()
                                {
                                    LastVersion = item.LastClientSyncVersion,
                                    EndVersion = item.EndClientSyncVersion
                                });
                                result.Value.Add(syncContext);

                                // A tracking table is created for Insert and Update with no join
                                // or filter fragments. A failure is merged, but the loop goes on
                                // with the remaining concepts.
                                BusinessResult<int> tempResult = SyncTrackingService.CreateSyncTrackingTable(syncContext, null, null, new HashSet<SyncAction> { SyncAction.Insert, SyncAction.Update });
                                result.Merge(tempResult);
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        // Existing context triggers for these contexts are dropped before creating
                        // new ones. This step runs only if every table creation succeeded.
                        result.Merge(SyncTrackingService.DropChangeTrackingContextTriggers(result.Value));
                    }

                    if (result.IsSuccess)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Stockage des données du ChangeTracking pour le contexte {0} : {1} ",
                            context,
                            s.Elapsed.TotalMilliseconds));

                        // New context triggers are created with context.ToString() as the
                        // identifier, for all contexts built above.
                        result.Merge(SyncTrackingService.CreateChangeTrackingContextTriggers(context.ToString(), result.Value));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sauvegarde le rapport de traitement.
        /// </summary>
        /// <param name="report">Le rapport de traitement.</param>
        /// <returns></returns>
        public BusinessResult SaveTreatmentReport(TreatmentReport report)
        {
            // The report is wrapped in a one-item TreatmentReportParameters list, because the save
            // call takes parameters rather than a single report.
            BusinessResult result = new BusinessResult();
            TreatmentReportParameters parameters = new TreatmentReportParameters();

            // The list is created only when the fresh parameters object does not already provide
            // one.
            if (parameters.TreatmentReports == null)
            {
                parameters.TreatmentReports = new List<TreatmentReport>();
            }

            parameters.TreatmentReports.Add(report);

            TreatmentReportService service = new TreatmentReportService();

            // The streamed response is disposed by the using block after its BusinessResult has
            // been merged into result.
            using (Lanlavik.ServiceModel.Streaming.StreamResponse response = service.Save(parameters))
            {
                result.Merge(response.Br);
            }

            return result;
        }

        /// <summary>
        /// Returns the concept-specific package query. Only Plot and Farm have one; every other
        /// concept gets an empty string, which CreatePackage passes on as is.
        /// </summary>
        private static string AddPackageQuery(SyncContext syncContext, SyncAction syncAction)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.Plot:
                    return SyncPlotService.AddPackageQuery(syncContext, syncAction);
                case SyncConcept.Farm:
                    return SyncFarmService.AddPackageQuery(syncContext, syncAction);
            }
            return String.Empty;
        }

        /// <summary>
        /// Picks the SQL join fragment for the change-tracking table by concept. Several concepts
        /// share one provider, and any concept not listed gets null, for example FarmLabor, which
        /// still has a filter below.
        /// </summary>
        private static string AddJoinCTTable(SyncContext syncContext)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.Islet:
                case SyncConcept.IsletLight:
                    return SyncIsletService.AddJoinCTTable(syncContext);
                case SyncConcept.Plot:
                    return SyncPlotService.AddJoinCTTable(syncContext);
                case SyncConcept.CadastralPlot:
                    return SyncCadastralPlotService.AddJoinCTTable(syncContext);
                case SyncConcept.AES:
                case SyncConcept.IGP:
                case SyncConcept.IGPFruit:
                case SyncConcept.IGPOther:
                case SyncConcept.ExclusionZones:
                case SyncConcept.ExclusionZonesRefusal:
                case SyncConcept.ZRUSagit:
                case SyncConcept.ZXHP:
                case SyncConcept.Exploitation41Control:
                case SyncConcept.Exploitation41Prevention:
                case SyncConcept.Exploitation41Debug:
                case SyncConcept.ManureQualificationSpreadingZone:
                case SyncConcept.PottingCompost:
                case SyncConcept.ManureSpreadingSite:
                case SyncConcept.FarmZone:
                case SyncConcept.ZCSH:
                case SyncConcept.TransformationZone:
                case SyncConcept.ExclusionZoneSagit11G:
                case SyncConcept.ExclusionZonesIIPG:
                case SyncConcept.FarmLevel11IND:
                case SyncConcept.ZonesFP:
                    // All these map-zone concepts share the map streaming service's join.
                    return SyncMapStreamingService.AddJoinCTTable(syncContext);
                case SyncConcept.SNA:
                    return SyncSnaService.AddJoinCTTable(syncContext);
                case SyncConcept.FieldScaleInformationSystem:
                    return SyncSIEService.AddJoinCTTable(syncContext);
                case SyncConcept.AverageLivestock:
                    return SyncAverageLivestockService.AddJoinCTTable(syncContext);
                case SyncConcept.EffluentStock:
                    return SyncEffluentStockService.AddJoinCTTable(syncContext);
                case SyncConcept.EffluentStockSynthesis:
                    return SyncEffluentStockSynthesisService.AddJoinCTTable(syncContext);
                case SyncConcept.FertiParcelle:
                    return SyncFertiPlotService.AddJoinCTTable(syncContext);
                case SyncConcept.OADValidatingLight:
                    return SyncOADValidatingService.AddJoinCTTable(syncContext);
                case SyncConcept.ZDH:
                    return SyncZDHService.AddJoinCTTable(syncContext);
                case SyncConcept.FreeGuidance:
                    return SyncFreeGuidanceService.AddJoinCTTable(syncContext);
                case SyncConcept.ReferenceLine:
                    return SyncReferenceLineService.AddJoinCTTable(syncContext);
                case SyncConcept.SpreadingRefusalZone:
                    return SyncSpreadingUnitService.AddJoinCTTable(syncContext);
                case SyncConcept.ExclusionAreaSpreadingZone:
                    return SyncExcludedAreaService.AddJoinCTTable(syncContext);
                case SyncConcept.ExclusionAreaSpreadingPlan:
                    return SyncExcludedSPAreaService.AddJoinCTTable(syncContext);
                case SyncConcept.ExclusionZoneSpreadingZone:
                    return SyncExclusionZoneService.AddJoinCTTable(syncContext);
                case SyncConcept.PrintingZone:
                    return SyncPrintingZoneService.AddJoinCTTable(syncContext);
                case SyncConcept.AdviceDocument:
                case SyncConcept.AdvicesDocuments:
                    return SyncAdviceService.AddJoinCTTable(syncContext);
                case SyncConcept.WanakaOrder:
                    return SyncWanakaOrderService.AddJoinCTTable(syncContext);
                case SyncConcept.PlantedGrape:
                    return SyncPlantedGrapeService.AddJoinCTTable(syncContext);
                case SyncConcept.OADPhytoValidatingLight:
                    return SyncOADPhytoValidatingService.AddJoinCTTable(syncContext);
                case SyncConcept.FertilizerDataSet:
                    return SyncFertilizerDataSetService.AddJoinCTTable(syncContext);
                case SyncConcept.ActionSupportSupplyTfi:
                    return SyncActionSupportSupplyTfiService.AddJoinCTTable(syncContext);
                case SyncConcept.FarmBenefit:
                    return SyncFarmBenefitService.AddJoinCTTable(syncContext);
                case SyncConcept.MapZONEURBBATIZT:
                    return SyncExcludedZntAreaService.AddJoinCTTable(syncContext);
                case SyncConcept.HarvestInvoice:
                    return SyncHarvestInvoiceService.AddJoinCTTable(syncContext);
                case SyncConcept.SupplyEntry:
                    return SyncSupplyEntryService.AddJoinCTTable(syncContext);
                case SyncConcept.SupplyInventory:
                    return SyncSupplyInventoryService.AddJoinCTTable(syncContext);
                case SyncConcept.TransferInvoice:
                    return SyncTransferInvoiceService.AddJoinCTTable(syncContext);
                case SyncConcept.EquipmentMaintenance:
                    return SyncEquipmentMaintenanceService.AddJoinCTTable(syncContext);
                case SyncConcept.MapLabel:
                case SyncConcept.MapLabelParcel:
                case SyncConcept.MapLabelPlot:
                case SyncConcept.MapLabelCadastralPlot:
                case SyncConcept.MapLabelFarm:
                case SyncConcept.MapLabelSam:
                case SyncConcept.MapLabelSamPlot:
                case SyncConcept.MapLabelSpreadingUnit:
                case SyncConcept.MapLabelFarmGroup:
                case SyncConcept.MapLabelFertiPlotZone:
                case SyncConcept.MapLabelFertiFarmingArea:
                case SyncConcept.MapLabelFertiAgriZone:
                case SyncConcept.MapLabelFertiPiecePlantedGrape:
                case SyncConcept.MapLabelPinnedAnalysis:
                case SyncConcept.MapLabelMapZone:
                case SyncConcept.MapLabelIslet:
                case SyncConcept.MapLabelSpreadingZone:
                    // All map label concepts share a single label-position join.
                    return SyncLabelPositionService.AddJoinCTTable(syncContext);
                default:
                    // Null means no extra join; CreateSyncTrackingTable passes it to
                    // SyncTrackingService unchanged.
                    return null;
            }
        }

        /// <summary>
        /// Picks filter fragments keyed by SyncVersion. It covers more concepts than the join
        /// dispatcher, for example ActionFilter, Equipment, Seed and Farm, which have a filter but
        /// no join.
        /// </summary>
        private static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.Islet:
                case SyncConcept.IsletLight:
                    return SyncIsletService.AddFilterCTTable(syncContext);
                case SyncConcept.Plot:
                    return SyncPlotService.AddFilterCTTable(syncContext);
                case SyncConcept.CadastralPlot:
                    return SyncCadastralPlotService.AddFilterCTTable(syncContext);
                case SyncConcept.AES:
                case SyncConcept.IGP:
                case SyncConcept.IGPFruit:
                case SyncConcept.IGPOther:
                case SyncConcept.ExclusionZones:
                case SyncConcept.ExclusionZonesRefusal:
                case SyncConcept.ZRUSagit:
                case SyncConcept.ZXHP:
                case SyncConcept.Exploitation41Control:
                case SyncConcept.Exploitation41Prevention:
                case SyncConcept.Exploitation41Debug:
                case SyncConcept.ManureQualificationSpreadingZone:
                case SyncConcept.PottingCompost:
                case SyncConcept.ManureSpreadingSite:
                case SyncConcept.FarmZone:
                case SyncConcept.ZCSH:
                case SyncConcept.TransformationZone:
                case SyncConcept.ExclusionZoneSagit11G:
                case SyncConcept.ExclusionZonesIIPG:
                case SyncConcept.FarmLevel11IND:
                case SyncConcept.ZonesFP:
                    // Same shared map streaming provider as in the join dispatcher.
                    return SyncMapStreamingService.AddFilterCTTable(syncContext);
                case SyncConcept.SNA:
                    return SyncSnaService.AddFilterCTTable(syncContext);
                case SyncConcept.FieldScaleInformationSystem:
                    return SyncSIEService.AddFilterCTTable(syncContext);
                case SyncConcept.AverageLivestock:
                    return SyncAverageLivestockService.AddFilterCTTable(syncContext);
                case SyncConcept.EffluentStock:
                    return SyncEffluentStockService.AddFilterCTTable(syncContext);
                case SyncConcept.EffluentStockSynthesis:
                    return SyncEffluentStockSynthesisService.AddFilterCTTable(syncContext);
                case SyncConcept.FertiParcelle:
                    return SyncFertiPlotService.AddFilterCTTable(syncContext);
                case SyncConcept.OADValidatingLight:
                    return SyncOADValidatingService.AddFilterCTTable(syncContext);
                case SyncConcept.ZDH:
                    return SyncZDHService.AddFilterCTTable(syncContext);
                case SyncConcept.FreeGuidance:
                    return SyncFreeGuidanceService.AddFilterCTTable(syncContext);
                case SyncConcept.ReferenceLine:   
                    return SyncReferenceLineService.AddFilterCTTable(syncContext);
                case SyncConcept.SpreadingRefusalZone:
                    return SyncSpreadingUnitService.AddFilterCTTable(syncContext);
                case SyncConcept.ExclusionAreaSpreadingZone:
                    return SyncExcludedAreaService.AddFilterCTTable(syncContext);
                case SyncConcept.ExclusionAreaSpreadingPlan:
                    return SyncExcludedSPAreaService.AddFilterCTTable(syncContext);
                case SyncConcept.ExclusionZoneSpreadingZone:
                    return SyncExclusionZoneService.AddFilterCTTable(syncContext);
                case SyncConcept.PrintingZone:
                    return SyncPrintingZoneService.AddFilterCTTable(syncContext);
                case SyncConcept.AdviceDocument:
                case SyncConcept.AdvicesDocuments:
                    return SyncAdviceService.AddFilterCTTable(syncContext);
                case SyncConcept.WanakaOrder:
                    return SyncWanakaOrderService.AddFilterCTTable(syncContext);
                case SyncConcept.FarmLabor:
                    return SyncFarmLaborService.AddFilterCTTable(syncContext);
                case SyncConcept.PlantedGrape:
                    return SyncPlantedGrapeService.AddFilterCTTable(syncContext);
                case SyncConcept.OADPhytoValidatingLight:
                    return SyncOADPhytoValidatingService.AddFilterCTTable(syncContext);
                case SyncConcept.FertilizerDataSet:
                    return SyncFertilizerDataSetService.AddFilterCTTable(syncContext);
                case SyncConcept.ActionSupportSupplyTfi:
                    return SyncActionSupportSupplyTfiService.AddFilterCTTable(syncContext);
                case SyncConcept.FarmBenefit:
                    return SyncFarmBenefitService.AddFilterCTTable(syncContext);
                case SyncConcept.HarvestInvoice:
                    return SyncHarvestInvoiceService.AddFilterCTTable(syncContext);
                case SyncConcept.SupplyEntry:
                    return SyncSupplyEntryService.AddFilterCTTable(syncContext);
                case SyncConcept.SupplyInventory:
                    return SyncSupplyInventoryService.AddFilterCTTable(syncContext);
                case SyncConcept.TransferInvoice:
                    return SyncTransferInvoiceService.AddFilterCTTable(syncContext);
                case SyncConcept.EquipmentMaintenance:
                    return SyncEquipmentMaintenanceService.AddFilterCTTable(syncContext);
                case SyncConcept.MapLabel:
                case SyncConcept.MapLabelParcel:
                case SyncConcept.MapLabelPlot:
                case SyncConcept.MapLabelCadastralPlot:
                case SyncConcept.MapLabelFarm:
                case SyncConcept.MapLabelSam:
                case SyncConcept.MapLabelSamPlot:
                case SyncConcept.MapLabelSpreadingUnit:
                case SyncConcept.MapLabelFarmGroup:
                case SyncConcept.MapLabelFertiPlotZone:
                case SyncConcept.MapLabelFertiFarmingArea:
                case SyncConcept.MapLabelFertiAgriZone:
                case SyncConcept.MapLabelFertiPiecePlantedGrape:
                case SyncConcept.MapLabelPinnedAnalysis:
                case SyncConcept.MapLabelMapZone:
                case SyncConcept.MapLabelIslet:
                case SyncConcept.MapLabelSpreadingZone:
                    // Label concepts share one filter provider, as they share the join provider.
                    return SyncLabelPositionService.AddFilterCTTable(syncContext);
                // From here on, concepts have a filter but no join fragment.
                case SyncConcept.ActionFilter:
                    return SyncActionService.AddFilterCTTable(syncContext);
                case SyncConcept.PinnedAnalysis:
                    return SyncSoilAnalysisService.AddFilterCTTable(syncContext);
                case SyncConcept.OperationPrice:
                    return SyncOperationPriceService.AddFilterCTTable(syncContext);
                case SyncConcept.Equipment:
                    return SyncEquipmentService.AddFilterCTTable(syncContext);
                case SyncConcept.FertilizerDeliveryNote:
                    return SyncFertilizerDeliveryNoteService.AddFilterCTTable(syncContext);
                case SyncConcept.ReferencePoint:
                    return SyncReferencePointService.AddFilterCTTable(syncContext);
                case SyncConcept.SupplyBatchNumberLight:
                    return SyncSupplyBatchNumberService.AddFilterCTTable(syncContext);
                case SyncConcept.MapSecondary:
                    return SyncSecondaryObjectService.AddFilterCTTable(syncContext);
                case SyncConcept.ExclusionCauseSpreadingZone:
                    return SyncExclusionCauseService.AddFilterCTTable(syncContext);
                case SyncConcept.Fertilizer:
                    return SyncFertilizerService.AddFilterCTTable(syncContext);
                case SyncConcept.MiscelleaneousSupply:
                    return SyncOtherSupplyService.AddFilterCTTable(syncContext);
                case SyncConcept.Seed:
                    return SyncSeedService.AddFilterCTTable(syncContext);
                case SyncConcept.ExternalThird:
                    return SyncExternalThirdService.AddFilterCTTable(syncContext);
                case SyncConcept.Farm:
                    return SyncFarmService.AddFilterCTTable(syncContext);
                case SyncConcept.FarmLaborLight:
                    return SyncFarmLaborTeamService.AddFilterCTTable(syncContext);
                case SyncConcept.MapZONEURBBATIZT:
                    return SyncExcludedZntAreaService.AddFilterCTTable(syncContext);
            }
            // Concepts not listed get a null filter dictionary.
            return null;
        }

        /// <summary>
        /// Create the tracking table with allows to find synchronization tracking
        /// </summary>
        /// <param name="syncContext">Sync Context</param>
        /// <param name="syncAction">Sync Action to detect</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_GENERIC_CREATE_TABLE_SYNCTRACKING_FORMAT#, #SYNC_CREATE_TABLE_SYNCTRACKING_CREATE_PACKAGE_FORMAT#
        /// </returns>
        public BusinessResult<SyncTrackingTableResult> CreateSyncTrackingTable(SyncContext syncContext, SyncAction syncAction)
        {
            // Value is created up front so Rows and PackageIds can be set step by step. On failure
            // the caller receives a partly filled object.
            var result = new BusinessResult<SyncTrackingTableResult>()
            {
                Value = new SyncTrackingTableResult()
            };

            // Join and filter fragments are both chosen from the concept before the table is
            // created; either may be null.
            var addJoinCTTable = AddJoinCTTable(syncContext);
            var addFilterCTTable = AddFilterCTTable(syncContext);
            // The single requested action is wrapped in a set, because both the tracking service
            // and CreatePackage take sets of actions.
            var syncActions = new HashSet<SyncAction> { syncAction };
            var cTTableResult = SyncTrackingService.CreateSyncTrackingTable(syncContext, addJoinCTTable, addFilterCTTable, syncActions);

            result.Merge(cTTableResult);

            if (result.IsSuccess)
            {
                // The integer returned by the tracking-table creation is exposed as Rows.
                result.Value.Rows = cTTableResult.Value;

                // Only Plot and Farm supply a package query; other concepts pass an empty string.
                var querry = AddPackageQuery(syncContext, syncAction);
                var cTPackageResult = CreatePackage(syncContext, querry, syncActions);

                result.Merge(cTPackageResult);

                if (result.IsSuccess)
                {
                    result.Value.PackageIds = cTPackageResult.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the set of package ids for the given actions, starting from 0.
        /// </summary>
        private static BusinessResult<HashSet<int>> CreatePackage(SyncContext syncContext, string query, HashSet<SyncAction> syncActions)
        {
            var result = new BusinessResult<HashSet<int>>();

            // 0 is always present, even when no package is created.
            result.Value = new HashSet<int>
            {
                0
            };

            // Only Insert and Update produce packages; any other action leaves the set as {0}.
            // Example: actions {Update} with CreatePackages returning 3 and 4 gives {0, 3, 4}.
            foreach (var syncAction in new HashSet<SyncAction>(syncActions.Where(x => x == SyncAction.Insert || x == SyncAction.Update)))
            {
                var packageResult = SyncTrackingService.CreatePackages(syncContext, syncAction, query);

                // A failing CreatePackages call adds no ids, and its violations are not merged
                // into result.
                if (packageResult.IsSuccess)
                {
                    foreach (var package in packageResult.Value)
                    {
                        result.Value.Add(package);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Charge les disponibilités de synchro par type de tâche
        /// </summary>
        /// <param name="addMissingOrganismSynchronization">Ajoute dans la liste du résultat la synchronisation Organism si elle est plus en table.</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_LOAD_SYNCHRO_AVAILABILITIES_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<TaskPVKind, bool>> LoadSynchroAvailabilities(bool addMissingOrganismSynchronization)
        {
            // Delegates to the DAL. The flag tells it whether to add the Organism synchronization
            // to the result when it is no longer in the table.
            return SynchroDalService.LoadSynchroAvailabilities(addMissingOrganismSynchronization);
        }

        /// <summary>
        /// Charge les disponibilités de synchro pour le type de tâche passé en paramètre.
        /// Renvoie false si la synchro n'a pas de disponibilité : le paramétrage n'existe pas ou est à false.
        /// Renvoie true si le paramétrage est à true.
        /// </summary>
        /// <param name="kind">Type de tâche</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_IS_SYNCHRO_AVAILABLE_FORMAT#
        /// </returns>
        public BusinessResult<bool> IsSynchroAvailable(TaskPVKind kind)
        {
            // Delegates to the DAL; per the summary, a missing setting yields false.
            return SynchroDalService.IsSynchroAvailable(kind);
        }

        /// <summary>
        /// Mets à jour la disponibilité de la synchronisation pour le type de tâche cible et la radicale passé sen paramètre.
        /// </summary>
        /// <param name="kind">Type de tâche cible</param>
        /// <param name="isEnabled">Nouvelle valeur de disponibilité</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_UPDATE_SYNCHRO_AVAILABILITY_FORMAT#
        /// </returns>
        public BusinessResult UpdateSynchroAvailability(TaskPVKind kind, bool isEnabled)
        {
            // Delegates to the DAL to store the new availability flag for the task kind.
            return SynchroDalService.UpdateSynchroAvailability(kind, isEnabled);
        }

        /// <summary>
        /// Chargement des paramètres de synchronisation
        /// </summary>
        /// <param name="level">Le PVContextLevel de chargement des paramétres de synchronisation</param>
        /// <param name="thirdId">L'id du tiers auquel sont rattachés les paramétres de synchronisation</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SETTING_SYNC_LOAD_DBSETTINGS_FORMAT#
        /// </returns>
        public BusinessResult<SyncSettings> LoadSyncSettings(PVContextLevel level, Guid? thirdId)
        {
            // Settings are loaded for the given level, third and current domain. Value stays null
            // when loading fails or finds no settings.
            BusinessResult<SyncSettings> result = new BusinessResult<SyncSettings>();
            BusinessResult businessResult;

            SyncSettingsDalService syncSettingsDalService = new SyncSettingsDalService();
            // The domain comes from the current service context, not from a parameter.
            SettingsBase syncSettings = syncSettingsDalService.LoadDataBaseSettings(level, thirdId, ServiceContext.Current.DomainId, null, out businessResult);

            result.Merge(businessResult);

            if (result.IsSuccess && syncSettings != null)
            {
                // The loaded SettingsBase is cast to SyncSettings; a different runtime type would
                // throw InvalidCastException.
                result.Value = (SyncSettings)syncSettings;
            }

            return result;
        }

        /// <summary>
        /// Suppression des paramètres de synchronisation
        /// </summary>
        /// <param name="thirdId">L'id du tiers auquel sont rattachés les paramétres de synchronisation</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SETTING_SYNC_DELETE_SYNCSETTINGS_FORMAT#
        /// </returns>
        public BusinessResult DeleteSyncSettings(Guid thirdId)
        {
            BusinessResult result = new BusinessResult();

            SyncSettingsDalService syncSettingsDalService = new SyncSettingsDalService();
            // The single third id is wrapped in a list, and the DAL writes its errors into result.
            syncSettingsDalService.Delete(new List<Guid> { thirdId }, null, result);

            return result;
        }

        /// <summary>
        /// Mettre à jour les paramètres de synchronisation
        /// </summary>
        /// <param name="settings">Paramètres utilisateur à sauvegardés</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SETTING_SYNC_GET_DEFAULTSETTINGS_FORMAT#, #SETTING_SYNC_SAVE_DBSETTINGS_FORMAT#
        /// </returns>
        public BusinessResult SaveSyncSettings(SyncSettings settings)
        {
            BusinessResult result = new BusinessResult();
            SyncSettingsDalService syncSettingsDalService = new SyncSettingsDalService();

            // Récupère le tiers courant pour la sauvegarde des paramètres du contexte tiers
            Guid thirdId = PVContextService.GetCurrentThird(null, result);

            if (result.IsSuccess)
            {
                // The out parameter replaces result, so the object returned is the one the DAL
                // produced, not the one created above.
                syncSettingsDalService.SaveDataBaseSettings(PVContextLevel.Third, thirdId, ServiceContext.Current.DomainId, settings, null, out result);
            }

            return result;
        }


        /// <summary>
        /// Delete all the synchronization 
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #DELETE_ALL_SYNC_TRIGGERS_FORMAT#
        /// </returns>
        public BusinessResult DeleteChangeTrackingContextTriggers()
        {
            // Pure delegation that deletes the change-tracking context triggers.
            return SyncTrackingService.DeleteChangeTrackingContextTriggers();
        }

        /// <summary>
        /// Supprimer de la table PACKAGE les données correspondant à un FAMG
        /// </summary>
        /// <param name="farmGroupId">Id du FAMG à supprimer de la table PACKAGE</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_DELETE_FAMG_SETTINGS_FORMAT#
        /// </returns>
        public BusinessResult DeleteFarmGroupSyncBasket(Guid farmGroupId)
        {
            // The single farm group id is wrapped in a list for the static DAL call, which also
            // receives null as its second argument.
            return SyncSettingsDalService.DeleteFromFarmGroupIds(new List<Guid> { farmGroupId }, null);
        }

        /// <summary>
        /// Indique si la synchro INSOrganism est bloquée suite à une erreur technique ou non
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_IS_SYNCHROORGA_BLOCKED_FORMAT#
        /// </returns>
        public BusinessResult<bool> IsSyncOrgaBlockedDueToTechnicalError()
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            // The DAL receives null for its second argument, writes errors into result and returns
            // the flag that becomes Value.
            result.Value = SynchroDalService.IsSyncOrgaBlockedDueToTechnicalError(null, result);

            return result;
        }

        /// <summary>
        /// Bloque la synchro INSOrganism suite à une erreur technique
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SYNCEXECUTIONINFO_ADD_FORMAT#
        /// </returns>
        public BusinessResult BlockSyncOrgaDueToTechnicalError()
        {
            BusinessResult result = new BusinessResult();
            // Blocking is done by adding a SyncExecutionInfo entry with state
            // BlockedDueToTechnicalError.
            SynchroDalService.SyncExecutionInfoAdd(SyncState.BlockedDueToTechnicalError, null, result);

            return result;
        }

        /// <summary>
        /// Débloque la synchro INSOrganism suite à une erreur technique
        /// </summary>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_SYNCEXECUTIONINFO_ADD_FORMAT#
        /// </returns>
        public BusinessResult UnblockSyncOrgaDueToTechnicalError()
        {
            BusinessResult result = new BusinessResult();
            // Unblocking adds a SyncExecutionInfo entry with state Available, the same call used
            // for blocking with a different state.
            SynchroDalService.SyncExecutionInfoAdd(SyncState.Available, null, result);

            return result;
        }

        /// <summary>
        /// Trace les informations actuelles sur les tables et le Change Tracking
        /// </summary>
        /// <param name="syncId">identifiant de la synchronisation</param>
        /// <param name="mobilyMode">mode de mobilité (Default ou TabletOnly)</param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNC_CHANGE_TRACKING_HISTORY_FORMAT#
        /// </returns>
        public BusinessResult TracePeriodicallyChangeTrackingHistory(Guid syncId, OrganismMobilityMode mobilyMode)
        {
            BusinessResult result = new BusinessResult();
            // The metric value for each row is the seconds elapsed since this point, so it
            // includes the DAL call and the earlier rows.
            DateTime start = DateTime.Now;

            // The DAL updates the change-tracking history and returns the rows that are traced
            // below.
            BusinessResult<List<ChangeTrackingInfo>> changeTrackingResult = SynchroDalService.UpdatePeriodicallyChangeTrackingHistory();
            result.Merge(changeTrackingResult);

            if (result.IsSuccess && changeTrackingResult != null)
            {
                // A null or empty list traces nothing and returns the merged result.
                if (changeTrackingResult.Value?.Count > 0)
                {
                    foreach (ChangeTrackingInfo row in changeTrackingResult.Value)
                    {
                        TraceMetricParameters parameters = new TraceMetricParameters();

                        // The "B" format writes the Guid in braces.
                        parameters.SetProperty("SyncId", syncId.ToString("B"));
                        parameters.SetProperty("MobilyMode", mobilyMode.ToString());
                        parameters.SetProperty("TableName", row.TableName);
                        parameters.SetProperty("TableRows", row.TableRows.ToString());
                        // The "#.000" format writes three decimals, and a zero integer part is
                        // dropped: 0.5 gives ".500" and 12.3456 gives "12.346".
                        parameters.SetProperty("TableMBSize", row.TableMBSize.ToString("#.000"));
                        parameters.SetProperty("ChangeTrackingRows", row.ChangeTrackingRows.ToString());
                        parameters.SetProperty("ChangeTrackingMBSize", row.ChangeTrackingMBSize.ToString("#.000"));

                        // One metric is tracked per table under the same name, with the table
                        // details attached as properties.
                        Trace.TrackMetric("Synchro.ChangeTracking", (DateTime.Now - start).TotalSeconds, parameters);
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Calcul la version de ChangeTracking minimum garantissant la validité des données du ChangeTracking pour les tables de la liste syncConcepts fournie en paramètre
        /// </summary>
        /// <param name="syncConcepts"></param>
        /// <returns>
        /// CODE horse :  
        ///  OK<br/>
        ///  #SYNCSERVICE_GET_CTMINVALIDVERSION_FORMAT#
        /// </returns>
        public BusinessResult<Dictionary<SyncConcept, long>> GetCTMinValidVersion(IEnumerable<SyncConcept> syncConcepts)
        {
            // Every requested concept starts at -1, meaning no tracked table was found. A
            // duplicate concept makes Dictionary.Add throw ArgumentException.
            BusinessResult<Dictionary<SyncConcept, long>> result = new BusinessResult<Dictionary<SyncConcept, long>>()
            {
                Value = new Dictionary<SyncConcept, long>()
            };

            foreach(SyncConcept sc in syncConcepts)
            {
                result.Value.Add(sc, -1);
            }

            // The linked tables are fetched for the whole list at once; concepts missing from the
            // answer keep -1.
            BusinessResult<Dictionary<SyncConcept, TableDescriptionCollection>> getRelatedTablesResult = SynchroDalService.GetSyncConceptLinkedTable(syncConcepts.ToList());
            result.Merge(getRelatedTablesResult);

            if(result.IsSuccess)
            {
                foreach(SyncConcept sc in syncConcepts)
                {
                    if(getRelatedTablesResult.Value.ContainsKey(sc))
                    {
                        // Only tables with change tracking activated count toward the minimum.
                        foreach (TableDescription table in getRelatedTablesResult.Value[sc].Where(item => item.IsChangeTrackingActivated))
                        {
                            // The first failing table lookup returns at once, and concepts not yet
                            // processed keep -1.
                            long minValidVersion = DatabaseDalService.GetCTMinValidVersion(table.Name, null, result);
                            if(!result.IsSuccess)
                            {
                                return result;
                            }

                            // The largest minimum valid version among a concept's tables is kept.
                            // Example: tables at 40 and 55 give 55, since data is valid only from
                            // the version all tables still cover.
                            if(result.Value[sc] == -1 || result.Value[sc] < minValidVersion)
                            {
                                result.Value[sc] = minValidVersion;
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
