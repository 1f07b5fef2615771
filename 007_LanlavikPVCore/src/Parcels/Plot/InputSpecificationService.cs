/*
 * Manages plot specifications: it adds and updates them after a uniqueness rule check, deletes
 * them inside one transaction (specifications still referenced elsewhere are hidden, the rest have
 * their subscribers removed and are deleted), and loads them with subscription details. It also
 * links and unlinks specifications to subscriptions and manages farm consent on those
 * subscriptions, for single farms, SIRET changes and farm group merges. The one piece of shared
 * state is the subscription API client, which is null in local deployment, and every remote step
 * checks it first. Each method collects violations in a BusinessResult through Merge, and later
 * steps are gated on IsSuccess.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Platform;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service permettant de gérer les spécifications
    /// </summary>
    public class InputSpecificationService : ServiceBase, IInputSpecificationService
    {
        #region  Fields

    	/// <summary>
    	/// Client for the subscription API. It stays null when the parameterless constructor runs
    	/// in local deployment mode, and each method that needs it tests for null first and then
    	/// skips its remote work.
    	/// </summary>
    	private readonly ISubscriptionApiService _subscriptionApiService;

        #endregion

        #region Constructors

        /// <summary>
        /// The concrete client is created only when remote calls are allowed. Otherwise the field
        /// stays null, which turns every subscription step in this class into a no-op.
        /// </summary>
        public InputSpecificationService()
        {
            if (IsSubscriptionApiServiceCallAllowed())
            {
                _subscriptionApiService = new SubscriptionApiService();
            }
        }

        /// <summary>
        /// Remote subscription calls are allowed only when DeploymentMode.isLocal is false.
        /// </summary>
        private static bool IsSubscriptionApiServiceCallAllowed()
        {
            return !DeploymentMode.isLocal;
        }

        /// <summary>
        /// The injected client is stored as given. Passing null therefore disables subscription
        /// work in the same way as local mode, whatever the deployment mode.
        /// </summary>
        public InputSpecificationService(ISubscriptionApiService iSubscriptionApiService)
        {
            _subscriptionApiService = iSubscriptionApiService;
        }

        #endregion

        #region IInputSpecificationService Implementation

        /// <summary>
        /// Ajouter des spécifications
        /// </summary>
        /// <param name="specifications">Specifications à ajouter</param>
        public BusinessResult AddSpecifications(SpecificationCollection specifications)
        {
            ParameterHelper.CheckNullParameter(specifications, "specifications");

            BusinessResult businessResult = new BusinessResult();

            // The uniqueness check writes its violations into businessResult instead of returning
            // them, so the IsSuccess test below decides whether the insert runs.
            SpecificationRuleService.CheckSpecificationUnicity(specifications, connect: null, businessResult: businessResult);


            //Insertion des spécifications
            if (businessResult.IsSuccess)
            {
                // Runs only when no uniqueness violation was recorded. The DAL result is merged,
                // so the caller sees rule and insert violations together.
                businessResult.Merge(SpecificationDalService.Add(specifications, true, null));
            }

            return businessResult;
        }

        /// <summary>
        /// Supprimer des spécifications.
        /// </summary>
        /// <param name="specificationIds">Identifiants des spécifications à supprimer</param>
        public BusinessResult DeleteSpecifications(HashSet<Guid> specificationIds)
        {
            ParameterHelper.CheckNullParameter(specificationIds, "specificationIds");

            // Collects ids of specifications that other data still references. These are hidden
            // rather than deleted.
            HashSet<Guid> specificationIdsUsed = new HashSet<Guid>();
            BusinessResult businessResult = new BusinessResult();

            // An empty id set opens no transaction and returns an empty result.
            if (specificationIds.Count > 0)
            {
                // One transaction scope covers the hiding, the subscriber removal and the
                // deletion. It is completed only at the end, so any failure rolls back every step.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(null)))
                {
                    // On vérifie toutes les violations de suppression des specifications avant de les supprimer, afin de remonter leurs liste
                    // à l'utilisateur
                    SpecificationRuleService.CheckSpecificationsUsed(specificationIds, connect: null, businessResult: businessResult);

                    // A null or empty EntitiesRef means nothing is referenced, so every requested
                    // id is treated as unused.
                    if (businessResult.EntitiesRef != null && businessResult.EntitiesRef.Count > 0)
                    {
                        // Each UsingError violation carries the referenced specification's id
                        // under the key "Id". The cast requires that entry to hold a Guid.
                        foreach (BusinessViolation violation in businessResult.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                        {
                            specificationIdsUsed.Add((Guid)violation.EntityRefKey["Id"]);
                        }
                    }

                    // Example: requested {A, B, C} with A reported as used gives unused {B, C}.
                    HashSet<Guid> specificationIdsUnused = new HashSet<Guid>(specificationIds.Except(specificationIdsUsed).ToList());

                    if (EnumerableHelper.IsNotNullOrEmpty(specificationIdsUsed))
                    {
                        // Referenced specifications are flagged not visible, so their rows stay in
                        // the database for the data pointing at them.
                        businessResult.Merge(SpecificationDalService.UpdateIsVisible(specificationIdsUsed, false, null));
                    }

                    if (EnumerableHelper.IsNotNullOrEmpty(specificationIdsUnused))
                    {
                        // The unused specifications are loaded before deletion so their
                        // SubscriptionId values can still be read for subscriber removal.
                        BusinessResult<SpecificationCollection> brSpecification = SpecificationDalService.Load(new SpecificationFilter { Ids = specificationIdsUnused }, SpecificationInfoLevel.None, null);
                        businessResult.Merge(brSpecification);

                        // On supprime les souscripteurs de GéoFolinK des spécifications qui vont être supprimées
                        DeleteGeofolinkSubscribers(businessResult, specificationIdsUnused, brSpecification);

                        // The delete runs even if the load or subscriber removal merged errors.
                        // Those errors then keep the transaction from completing.
                        businessResult.Merge(SpecificationDalService.Delete(specificationIdsUnused, null));

                    }

                    // UsingError violations are the expected outcome that caused the hiding, so
                    // they do not block the commit. Any other violation leaves the scope
                    // uncompleted, and disposing it rolls back. Example: A is used and removing
                    // B's subscribers fails, so hiding A is undone as well.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        ts.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Supprimer souscription(s) associée(s) au parcellaire
        /// </summary>
        /// <param name="businessResult">La variable du résultat</param>
        /// <param name="specificationIdsUnused">Listes id spécification non utilisée</param>
        /// <param name="brSpecification">La variable du chargement d'une spécification en base</param>
        private void DeleteGeofolinkSubscribers(BusinessResult businessResult, HashSet<Guid> specificationIdsUnused, BusinessResult<SpecificationCollection> brSpecification)
        {
            // Without an API client there are no remote subscribers to remove.
            if (_subscriptionApiService != null)
            {
                foreach (var id in specificationIdsUnused)
                {
                    // Looks the id up in the loaded collection. Ids with no loaded specification
                    // are skipped.
                    var specification = brSpecification.Value.Find(s => s.Id.Equals(id));
                    if (specification != null)
                    {
                        // Only specifications linked to a subscription have subscribers to remove.
                        if (specification.SubscriptionId != null)
                        {   
                            // .Result waits synchronously for each call, using the current
                            // context's domain id. Failures are merged and the loop continues with
                            // the remaining ids.
                            businessResult.Merge(_subscriptionApiService.DeleteSubscribers((Guid)specification.SubscriptionId, ServiceContext.Current.DomainId).Result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// load specifications
        /// </summary>
        /// <param name="specificationFilter">filtre des specifications</param>
        public BusinessResult<SpecificationCollection> LoadSpecifications(SpecificationFilter specificationFilter, SpecificationInfoLevel infoLevel)
        {
            ParameterHelper.CheckNullParameter(specificationFilter, "specificationFilter");

            // When the filter asks for matching ids, the id set itself must also be present.
            if (specificationFilter.LoadingLevel == LoadingLevel.WithMatchingIds)
            {
                ParameterHelper.CheckNullParameter(specificationFilter.Ids, "specificationFilter.Ids");
            }

            // If the database load fails, the result is returned at once, without any subscription
            // enrichment.
            BusinessResult<SpecificationCollection> businessResult = SpecificationDalService.Load(specificationFilter, infoLevel, null);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Enrichment changes the loaded specifications in place and merges its own violations
            // into the same result.
            GetGeofolinkSubscriptionInformations(specificationFilter, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Recupérer les informations côté geofolink des spécifications
        /// </summary>
        /// <param name="specificationFilter">le filtre</param>
        /// <param name="businessResult">le résultat de business</param>
        private void GetGeofolinkSubscriptionInformations(SpecificationFilter specificationFilter, BusinessResult<SpecificationCollection> businessResult)
        {
            // In local mode the specifications are returned exactly as loaded.
            if (_subscriptionApiService == null)
            {
                return;
            }

            foreach (Common.Parcels.Plot.Specification.Specification specification in businessResult.Value)
            {
                // Each specification first gets an empty CollabPlatform. Callers therefore get a
                // non-null object even when there is no link or the API call fails.
                specification.CollabPlatform = new CollabPlatform();

                if (!String.IsNullOrEmpty(specification.SubscriptionCode))
                {
                    // One blocking API call is made per specification that has a subscription
                    // code.
                    BusinessResult<CollabPlatform> apiResult = _subscriptionApiService.GetSubscriptionData(specification.SubscriptionCode).Result;
                    businessResult.Merge(apiResult);
                    CollabPlatform collabPlatform = apiResult.Value;

                    // IsSuccess covers the whole result. After a failure on one specification,
                    // later specifications are neither enriched nor unlinked.
                    if (businessResult.IsSuccess && collabPlatform != null)
                    {
                        // The API data replaces the placeholder. Code and id are refreshed on the
                        // in-memory specification only; this branch persists nothing on the
                        // specification.
                        specification.CollabPlatform = collabPlatform;
                        specification.CollabPlatform.SpecificationId = specification.Id;
                        specification.SubscriptionCode = collabPlatform.SubscriptionCode;
                        specification.SubscriptionId = collabPlatform.SubscriptionId;
                        // The DAL returns the subscriber string and reports the consent count
                        // through the out parameter. Both are applied only if the merged result is
                        // still successful.
                        BusinessResult<string> brAMPSubscribers = CollabPlatformDalService.GetAMPSubscribers(specification.Id, out int consentCount);
                        businessResult.Merge(brAMPSubscribers);
                        if (businessResult.IsSuccess)
                        {
                            specification.CollabPlatform.AMPSubscribed = brAMPSubscribers.Value;
                            specification.CollabPlatform.AMPConsentCount = consentCount;
                        }
                        // Consent is checked only against the first farm group id of the filter.
                        // Any() is called here, so DefaultFilterSettings and FarmGroupIds must not
                        // be null.
                        if (specificationFilter.DefaultFilterSettings.FarmGroupIds.Any())
                        {
                            businessResult.Merge(LoadConsent(specification, specificationFilter.DefaultFilterSettings.FarmGroupIds[0]));
                        }
                    }
                    else if (businessResult.IsSuccess)
                    {
                        // On ne détecte pas de souscription liée au parcellaire en base geofolink, on supprime donc le lien
                        businessResult.Merge(CollabPlatformDalService.DeleteFromSpecificationIds(new HashSet<Guid> { specification.Id }, null));
                        // The API succeeded but returned no data for this code, so the link rows
                        // have just been deleted. Only then are the specification's link fields
                        // cleared and saved with NoCache.
                        if (businessResult.IsSuccess)
                        {
                            specification.SubscriptionCode = null;
                            specification.SubscriptionId = null;
                            specification.PlatformLinkingUTCDate = null;
                            businessResult.Merge(SpecificationDalService.Update(new SpecificationCollection { specification }, SpecificationInfoLevel.NoCache, null));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Charger la collection CollabPlatform
        /// </summary>
        /// <param name="specification">la spécification</param>
        /// <param name="farmGroupId">l'id de l'exploitation</param>
        /// <returns>le résultat du business</returns>
        private static BusinessResult LoadConsent(Common.Parcels.Plot.Specification.Specification specification, Guid farmGroupId) {
            // A fresh FunctionManager is used to resolve the current user's kind, and any
            // violations go into the local result.
            FunctionManager functionManager = new FunctionManager();
            BusinessResult businessResult = new BusinessResult();
            UserKind userKind = FunctionManagerServerHelper.GetUserKind(functionManager, null, businessResult);
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // Si l'utilisateur est conseiller et l'exploitation est cabinet alors il a le droit de voir le consentement
            // Si l'exploitation est GE il a forcément le droit et on charge le consentement pour le présenter en lecture seule
            var userRoleCheck = userKind == UserKind.Farmer && customerKind == CustomerKind.Farmer || customerKind == CustomerKind.GrainExporter;
            if (userRoleCheck) {
                // The farm group is stored on the CollabPlatform before the check, and the check
                // reads it back from there.
                specification.CollabPlatform.FarmGroupId = farmGroupId;
                // Consent is checked for this specification and a single farm group. The boolean
                // becomes the Consent flag only on success.
                BusinessResult<bool> brConsent = CollabPlatformDalService.CheckConsentCollabPlatform(specification.Id, new List<Guid> { specification.CollabPlatform.FarmGroupId }, null);
                businessResult.Merge(brConsent);
                if (businessResult.IsSuccess) {
                    specification.CollabPlatform.Consent = brConsent.Value;
                }
            }
            // Returns its own result, which the caller merges.
            return businessResult;
        }

        /// <summary>
        /// Mettre à jour des spécifications
        /// </summary>
        /// <param name="specifications">specifications à mettre à jour</param>
        /// <param name="infoLevel">Niveau d'enregistrement des données</param>
        public BusinessResult UpdateSpecifications(SpecificationCollection specifications, SpecificationInfoLevel infoLevel)
        {
            ParameterHelper.CheckNullParameter(specifications, "specifications");

            BusinessResult businessResult = new BusinessResult();

            // Updates share the add path's uniqueness rule, and the write is skipped when it
            // records a violation.
            SpecificationRuleService.CheckSpecificationUnicity(specifications, connect: null, businessResult: businessResult);

            if (businessResult.IsSuccess)
            {
                // The info level is passed straight through to the DAL, which decides how much
                // data is saved.
                businessResult.Merge(SpecificationDalService.Update(specifications, infoLevel, null));
            }

            return businessResult;
        }

        /// <summary>
        /// Retirer le lien avec GéoFolinK
        /// </summary>
        /// <param name="specification">la spécification</param>
        /// <param name="subscriptionCode">le code de souscriptionCode</param>
        public BusinessResult RemoveCollabPlatformLink(Common.Parcels.Plot.Specification.Specification specification, string subscriptionCode)
        {
            // In local mode nothing changes and an empty result is returned.
            if (_subscriptionApiService == null)
            {
                return new BusinessResult();
            }

            // The cast to Guid throws InvalidOperationException if SubscriptionId is null, so the
            // specification must already be linked. The call blocks on .Result.
            BusinessResult businessResult = _subscriptionApiService.DeleteSubscribers((Guid)specification.SubscriptionId, ServiceContext.Current.DomainId).Result;
            // The local link is cleared only after remote subscriber removal succeeds. A failed
            // remote call leaves the stored link intact.
            if (businessResult.IsSuccess)
            {
                specification.SubscriptionId = null;
                specification.SubscriptionCode = null;
                specification.PlatformLinkingUTCDate = null;
                // The cleared link fields are saved with NoCache, and then the CollabPlatform rows
                // for the specification are deleted. Both results are merged.
                businessResult.Merge(SpecificationDalService.Update(new SpecificationCollection { specification }, SpecificationInfoLevel.NoCache, null));
                businessResult.Merge(CollabPlatformDalService.DeleteFromSpecificationIds(new HashSet<Guid> { specification.Id }, null));
            }

            return businessResult;
        }

        /// <summary>
        /// Lier le parcellaire à GéoFolinK
        /// </summary>
        /// <param name="specification">la spécification</param>
        /// <param name="subscriptionCode">le code de souscription</param>
        /// <returns>Les informations CollabPlatform</returns>
        public BusinessResult<CollabPlatform> LinkToCollabPlatform(Common.Parcels.Plot.Specification.Specification specification, string subscriptionCode)
        {
            BusinessResult<CollabPlatform> businessResult = new BusinessResult<CollabPlatform>();

            // In local mode the result has no value and no violations.
            if (_subscriptionApiService == null)
            {
                return businessResult;
            }

            // A null or empty code is rejected before any database or API access.
            if (String.IsNullOrEmpty(subscriptionCode))
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.PlatformAPI.SubscriptionCodeEmpty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputSpecification.Message.SubscriptionCodeEmpty");
                return businessResult;
            }

            // A code already linked within the domain is refused before the API is queried.
            BusinessResult<bool> brSubscriptionExists = SpecificationDalService.CheckSubscriptionLinkedDomain(subscriptionCode);
            businessResult.Merge(brSubscriptionExists);
            if (businessResult.IsSuccess && brSubscriptionExists.Value)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.PlatformAPI.SubscriptionAlreadyLinked, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputSpecification.Message.SubscriptionAlreadyLinked");
                return businessResult;
            }

            // Fetches the subscription data for the code synchronously.
            BusinessResult<CollabPlatform> collabPlatformResult = _subscriptionApiService.GetSubscriptionData(subscriptionCode).Result;
            businessResult.Merge(collabPlatformResult);

            // On success with data, the API's code and id are copied onto the specification and
            // saved with NoCache. The returned CollabPlatform is tagged with the specification id.
            if (businessResult.IsSuccess && collabPlatformResult.Value != null)
            {
                CollabPlatform collabPlatform = collabPlatformResult.Value;
                specification.SubscriptionCode = collabPlatform.SubscriptionCode;
                specification.SubscriptionId = collabPlatform.SubscriptionId;
                businessResult.Merge(SpecificationDalService.Update(new SpecificationCollection { specification }, SpecificationInfoLevel.NoCache, null));

                collabPlatform.SpecificationId = specification.Id;

                businessResult.Value = collabPlatform;
            }
            else if (businessResult.IsSuccess)
            {
                // A successful call that returns no data means the code matched nothing. The code
                // is passed as the message argument.
                businessResult.Violations.Add(BusinessErrorKindsPV.PlatformAPI.SubscriptionIncorrectCode, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputSpecification.Message.SubscriptionNotFoundError", subscriptionCode);
            }

            return businessResult;
        }
        #endregion

        /// <summary>
        /// Lier la souscription à GéoFolinK avec un consentement et retourne les noms d'exploitations pour lesquel le consentement n'a pas pu être attribué
        /// </summary>
        /// <param name="collabPlatform">Objet CollabPlatform</param>
        /// <param name="farmGroupId">L'identifiant de l'exploitation</param>
        /// <returns>Résultat d'opération avec la liste des noms d'exploitations pour lesquels la souscription API a échoué</returns>
        public BusinessResult<List<string>> ManageConsentCollabPlatform(CollabPlatform collabPlatform, Guid farmGroupId)
        {
            BusinessResult<List<string>> businessResult = new BusinessResult<List<string>>();

            if (_subscriptionApiService == null)
            {
                return businessResult;
            }
            // One connection is opened and shared by every DAL call in this method, then disposed
            // when the using block ends.
            using (Connect connect = new Connect())
            {
                connect.Open();
                BusinessResult<List<Guid>> brFarmIdsFromGroup = FarmDalService.LoadFarmIdsFromFarmGroupIds(new List<Guid> { farmGroupId }, connect);
                businessResult.Merge(brFarmIdsFromGroup);
                // Maps SIRET to farm name. Dictionary.Add throws on a duplicate key, so each SIRET
                // may appear only once among the group's farms.
                Dictionary<string, string> farmNamesAndSirets = new Dictionary<string, string>();
                if (businessResult.IsSuccess)
                {
                    // Maps farm id to SIRET for every farm in the group.
                    BusinessResult<Dictionary<Guid, string>> brFarmsSirets = new FarmDalService().GetFarmSirets(brFarmIdsFromGroup.Value, connect);
                    businessResult.Merge(brFarmsSirets);

                    if (businessResult.IsSuccess)
                    {
                        foreach (Guid id in brFarmIdsFromGroup.Value)
                        {
                            BusinessResult brFarmName = new BusinessResult();
                            // The farm name is read per farm. Its violations are merged, but the
                            // loop continues.
                            string farmName = FarmDalService.GetName(id, connect, brFarmName);
                            businessResult.Merge(brFarmName);
                            // The indexer throws KeyNotFoundException if a farm id has no SIRET
                            // entry. Farms with an empty SIRET are left out of what is sent to the
                            // API.
                            if (!String.IsNullOrEmpty(brFarmsSirets.Value[id]))
                            {
                              farmNamesAndSirets.Add(brFarmsSirets.Value.FirstOrDefault(item => item.Key == id).Value, farmName);
                            }
                         
                        }

                        // Sends every SIRET and name pair with the subscription's Consent flag.
                        // The keys of the returned dictionary are compared with the SIRET keys
                        // below.
                        BusinessResult<Dictionary<string, string>> brManageConsentCollabPlatformNames = _subscriptionApiService.ManageSubscribersConsent(collabPlatform, farmNamesAndSirets).Result;
                        businessResult.Merge(brManageConsentCollabPlatformNames);

                        // Three outcomes follow. Granted consent with returned entries stores a
                        // row at the current UTC time and returns the names whose SIRET the API
                        // returned. Example: {S1:"A", S2:"B"} and API keys {S2} give ["B"].
                        // Withdrawn consent deletes the stored rows. Granted consent with no
                        // entries is an error.
                        if (businessResult.IsSuccess && brManageConsentCollabPlatformNames.Value.Count > 0 && collabPlatform.Consent)
                        {
                            // The farm group is set before storing, so the consent row belongs to
                            // this group.
                            collabPlatform.FarmGroupId = farmGroupId;
                            businessResult.Merge(CollabPlatformDalService.Add(collabPlatform, DateTime.UtcNow, connect));
                            Dictionary<string, string> intersectResult = farmNamesAndSirets.Keys.Intersect(brManageConsentCollabPlatformNames.Value.Keys).ToDictionary(item => item, item => farmNamesAndSirets[item]);
                            businessResult.Value = intersectResult.Values.ToList();
                        }
                        else if (businessResult.IsSuccess && !collabPlatform.Consent)
                        {
                            collabPlatform.FarmGroupId = farmGroupId;
                            businessResult.Merge(CollabPlatformDalService.DeleteFromUnconsent(collabPlatform, connect));
                        }
                        else if (businessResult.IsSuccess && collabPlatform.Consent)
                        {
                            businessResult.AddError(BusinessErrorKindsPV.PlatformAPI.SubscriptionErrorConsent, "Core.Parcels.Plot.InputSpecification.Message.ManageConsentPlatformError");
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Gérer le consentement Geofolink des agriculteurs
        /// </summary>
        /// <param name="farmGroupId">l'id du groupe de la ferme</param>
        /// <param name="siret">Le numero de SIRET de l'agriculteur</param>
        /// <param name="farmName">Le nom de l'agriculteur</param>
        /// <param name="consent">Boolean pour la gestion de consentement</param>
        /// <param name="businessResult">Le bilan</param>
        /// <param name="connect">La connexion à la BDD</param>
        public void ManageConsentOnFarm(Guid farmGroupId, string siret, string farmName, bool consent, BusinessResult businessResult, ConnectBase connect)
        {
            if (_subscriptionApiService == null)
            {
                return;
            }

            // Reads the group's consented subscriptions on the caller's connection.
            BusinessResult<CollabPlatformCollection> brConsentedCollabPlatform = CollabPlatformDalService.GetConsentedSubscriptionsFromFarmGroup(farmGroupId, connect);
            businessResult.Merge(brConsentedCollabPlatform);
            // Nothing is sent when there are no consented subscriptions or when the SIRET or name
            // is null.
            if (businessResult.IsSuccess && brConsentedCollabPlatform.Value.Count > 0 && siret != null && farmName != null)
            {
                foreach (CollabPlatform collabPlatform in brConsentedCollabPlatform.Value)
                {
                    // Each loaded subscription's Consent flag is overwritten with the requested
                    // value before one single-pair call per subscription.
                    collabPlatform.Consent = consent;
                    BusinessResult brConsentCollabPlatformFarm = _subscriptionApiService.ManageSubscribersConsent(collabPlatform, new Dictionary<string, string> { { siret, farmName } }).Result;
                    businessResult.Merge(brConsentCollabPlatformFarm);
                }
            }

            // S'il y a une erreur de connexion avec geofolink lors de la gestion de consentement, on ne la renvoie pas au frontal
            if (!businessResult.IsSuccess)
            {
                // Only that violation kind is passed to Clear, and other violations stay on the
                // caller's result. Because the result belongs to the caller, this applies to
                // everything merged into it so far.
                businessResult.Clear(BusinessErrorKindsPV.PlatformAPI.PlatformUnreachable);
            }
        }

        /// <summary>
        /// Supprimer les fermes du consentement Geofolink
        /// </summary>
        /// <param name="farmIds">les ids des fermes</param>
        /// <returns>businessResult</returns>
        public BusinessResult DeleteFarms(List<Guid> farmIds)
        {
            BusinessResult businessResult = new BusinessResult();

            foreach (Guid farmId in farmIds)
            {
                Farm loadedFarm;
                BusinessResult businessResultLoadFarm;
                // A new InputFarmService loads the farm with the third-party and description
                // levels. These supply the farm group id, the SIRET (NationalIdentification) and
                // the name.
                loadedFarm = new InputFarmService().LoadFarm(farmId, FarmInfoLevels.ThirdCommon | FarmInfoLevels.Description, out businessResultLoadFarm);
                businessResult.Merge(businessResultLoadFarm);
                // IsSuccess is cumulative. After a load failure, later farms are still loaded but
                // their consent is not withdrawn.
                if (businessResult.IsSuccess && loadedFarm != null
                    && loadedFarm.Description != null
                    && loadedFarm.ThirdDescription != null
                    && loadedFarm.ThirdDescription.Name != null
                    && loadedFarm.ThirdDescription.NationalIdentification != null)
                {
                    // Withdraws consent for this farm's SIRET across its group's consented
                    // subscriptions, without a shared connection.
                    this.ManageConsentOnFarm(loadedFarm.Description.FarmGroupId, loadedFarm.ThirdDescription.NationalIdentification, loadedFarm.ThirdDescription.Name, consent: false, businessResult, connect: null);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Mettre à jour le siret de l'exploitation
        /// </summary>
        /// <param name="farmGroupId">l'id du groupe de la ferme</param>
        /// <param name="farmName">le non de la ferme</param>
        /// <param name="oldSiret">l'ancien numero de siret</param>
        /// <param name="newSiret">le nouveau numero de siret</param>
        /// <param name="connect">la connexion bd</param>
        /// <returns>businessResult</returns>
        public BusinessResult UpdateNationalIdentification(Guid farmGroupId, string farmName, string oldSiret, string newSiret, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // Consent is first withdrawn under the old SIRET. The new SIRET is granted only if
            // that step left no violation and the new value is not empty. Example: old S1 and new
            // S2 withdraw S1, then grant S2.
            this.ManageConsentOnFarm(farmGroupId, oldSiret, farmName, consent: false, businessResult, connect);
            if (businessResult.IsSuccess && !String.IsNullOrEmpty(newSiret))
            {
                this.ManageConsentOnFarm(farmGroupId, newSiret, farmName, consent: true, businessResult, connect);
            }

            return businessResult;
        }

        /// <summary>
        /// Gérer le consentement lors du regroupement des exploitations
        /// </summary>
        /// <param name="farmGroupsIdsSource">Les ids des groupes des exploitations source</param>
        /// <param name="farmGroupIdDest">l'id du groupe de l'exploitation destinataire</param>
        /// <returns>le bilan</returns>
        public BusinessResult ManageConsentOnMerging(HashSet<Guid> farmGroupsIdsSource, Guid farmGroupIdDest)
        {
            BusinessResult businessResult = new BusinessResult();
            foreach (Guid farmGroupId in farmGroupsIdsSource)
            {
                // Each source group's consented subscriptions are reloaded without a shared
                // connection.
                BusinessResult<CollabPlatformCollection> brConsentedCollabPlatform = CollabPlatformDalService.GetConsentedSubscriptionsFromFarmGroup(farmGroupId, null);
                businessResult.Merge(brConsentedCollabPlatform);
                if (businessResult.IsSuccess && brConsentedCollabPlatform.Value.Count > 0)
                {
                    // Consent is set to false on every loaded subscription.
                    // ManageConsentCollabPlatform then sends the withdrawal and deletes the stored
                    // consent rows for that group.
                    brConsentedCollabPlatform.Value.ForEach(item => item.Consent = false);
                    brConsentedCollabPlatform.Value.ForEach(item => ManageConsentCollabPlatform(item, farmGroupId));
                }
            }

            // The destination group goes through the same withdrawal after all source groups.
            BusinessResult<CollabPlatformCollection> brConsentedCollabPlatformDest = CollabPlatformDalService.GetConsentedSubscriptionsFromFarmGroup(farmGroupIdDest, null);
            businessResult.Merge(brConsentedCollabPlatformDest);
            if (businessResult.IsSuccess && brConsentedCollabPlatformDest.Value.Count > 0)
            {
                brConsentedCollabPlatformDest.Value.ForEach(item => item.Consent = false);
                brConsentedCollabPlatformDest.Value.ForEach(item => ManageConsentCollabPlatform(item, farmGroupIdDest));
            }

            return businessResult;
        }
        
        /// <summary>
        ///  Retourne la liste des numéros SIREN consentis pour un parcellaire donné, ainsi que le nombre total d'éléments.
        /// </summary>
        /// <param name="specificationId">Identifiant du parcellaire</param>
        /// <param name="ampSubscribersCount">Paramètre output contenant le nombre total d'éléments</param>
        /// <returns>Liste de noms SIREN pour un parcellaire donné</returns>
        public BusinessResult<string> GetAMPSubscribers(Guid specificationId, out int ampSubscribersCount)
        {
            // Delegates directly to the DAL, which also supplies the total count through the out
            // parameter.
            return CollabPlatformDalService.GetAMPSubscribers(specificationId, out ampSubscribersCount);
        }
    }
}
