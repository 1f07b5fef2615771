using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using System;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Service entry point for farms and farm groups; most methods create their own BusinessResult
    /// and report failures through it rather than by throwing.
    /// </summary>
    public class InputFarmService : ServiceBase, IInputFarmService
    {
        #region Implémentation de l'interface IInputFarmService

        /// <summary>
        /// Ajouter une <see cref="Lanlavik.PV.Common.Third.Farm.Farm"/>.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farm">Ferme à ajouter.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        public void AddFarm(Lanlavik.PV.Common.Third.Farm.Farm farm, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farm, "farm");

            businessResult = new BusinessResult();

            // Ajout de la ferme
            FarmCollection farms = new FarmCollection();
            farms.Add(farm);

            // Chargement de toutes les fonctions de l'utilisateur non restreinte
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);

            // Rule checks use the user's unrestricted functions, so the farm is stored only when
            // they leave no violation.
            FarmRuleService ruleService = new FarmRuleService();
            ruleService.CheckFarms(farms, FarmInfoLevels.All, functionManager, businessResult);

            if (!businessResult.HasViolations())
            {
                FarmDalService farmDalService = new FarmDalService();
                farmDalService.AddFarms(new FarmFilter(), farms, businessResult);
            }

            // Stops before touching equipment repartitions when the add reported any failure.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Mise à jour des liaisons équipements/exploitations avec nouvelle exploitation.
            using (DataAccessSession<SqlDataExceptionHandlerEquipment> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerEquipment>(null, businessResult))
            {
                EquipmentRepartitionDAL equipmentRepartitionDAL = new EquipmentRepartitionDAL() { BR = businessResult, Connect = dataAccessSession.Connection };

                // Runs only after the farm was added successfully; the repartition rows need the
                // new farm's Id.
                List<EquipmentRepartition> repartitions = equipmentRepartitionDAL.LoadFromFarmGroupId(farm.Description.FarmGroupId);
                if (!businessResult.IsSuccess)
                {
                    return;
                }

                List<EquipmentRepartition> allRepartitions = new List<EquipmentRepartition>();
                // One zero-percent row is built for every pair of harvest year and equipment
                // already in the group, so 2 years and 3 equipments give 6 rows; a group with no
                // repartitions gives none.
                IEnumerable<Guid> harvestYearsIds = repartitions.Select(i => i.HarvestYearId).Distinct();
                IEnumerable<Guid> equipmentsIds = repartitions.Select(i => i.EquipmentId).Distinct();
                foreach (Guid harvestYearId in harvestYearsIds)
                {
                    foreach (Guid equipmentId in equipmentsIds)
                    {
                        allRepartitions.Add(new EquipmentRepartition() { EquipmentId = equipmentId, FarmId = farm.Id, HarvestYearId = harvestYearId, Percentage = 0 });
                    }
                }

                // The merge uses the session connection, so the zero rows are kept only if the
                // session is completed.
                businessResult.Merge(EquipmentRepartitionService.Merge(allRepartitions, dataAccessSession.Connection));

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // Consent handling runs only when function "294" grants Modify and no violation was
            // recorded, and it runs outside the equipment session.
            if (!businessResult.HasViolations() && functionManager.GetFunction("294").RightType == RightType.Modify)
            {
                InputSpecificationService service = new InputSpecificationService();
                service.ManageConsentOnFarm(farm.Description.FarmGroupId, farm.ThirdDescription.NationalIdentification, farm.ThirdDescription.Name, true, businessResult, null);
            }
        }

        /// <summary>
        /// Charger une <see cref="Lanlavik.PV.Common.Third.Farm.Farm"/>.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmId">Identifiant unique de la ferme à charger.</param>
        /// <param name="farmInfoLevel">Indique les informations à charger sur la ferme.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        /// <returns>Ferme correspondant à l'identifiant.</returns>
        public Lanlavik.PV.Common.Third.Farm.Farm LoadFarm(Guid farmId, FarmInfoLevels farmInfoLevel, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(farmInfoLevel, "farmInfoLevel");

            businessResult = new BusinessResult();

            FarmFilter farmFilter = new FarmFilter();
            farmFilter.FarmId = farmId;
            farmFilter.LoadingLevel = LoadingLevel.SeekOriented;
            farmFilter.FarmInfoLevels = farmInfoLevel;

            FarmCollection farms = FarmDalService.LoadFarms(farmFilter, businessResult);
            if (farms != null && farms.Count > 0)
            {
                // More than one match for a single Id yields an empty Farm rather than one of
                // them; no match yields null.
                if (farms.Count == 1)
                {
                    return farms[0];
                }
                else
                {
                    return new Lanlavik.PV.Common.Third.Farm.Farm();
                }
            }

            return null;
        }

        /// <summary>
        /// Charger une collection de <see cref="Lanlavik.PV.Common.Third.Farm.Farm"/>.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmFilter">Filtre pour charger une collection de fermes.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        /// <returns>Fermes correspondant au filtre.</returns>
        public Lanlavik.PV.Common.Third.Farm.FarmCollection LoadFarms(Lanlavik.PV.Common.Third.Farm.FarmFilter farmFilter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmFilter.DefaultFilterSettings, "DefaultFilterSettings");

            businessResult = new BusinessResult();

            return FarmDalService.LoadFarms(farmFilter, businessResult);
        }

        /// <summary>
        /// Charge les Ids des exploitations d'un groupe d'exploitation.
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations.</param>
        /// <returns>Liste des identifiants d'exploitations.</returns>
        public BusinessResult<List<Guid>> LoadAllFarmIds(List<Guid> farmGroupIds)
        {
            // A null or empty list falls back to loading the farm ids of every group.
            if (farmGroupIds != null && farmGroupIds.Any())
            {
                return FarmDalService.LoadAllFarmIds(null, farmGroupIds);
            }

            return FarmDalService.LoadAllFarmIds(null);
        }

        /// <summary>
        /// Charge les informations permettant de faire une synchronisations des exploitations.
        /// </summary>
        /// <param name="farmGroupId">Identifiants du groupe d'exploitation.</param>
        /// <returns>Liste des exploitations avec leurs numéros de version.</returns>
        public BusinessResult<List<SyncBasketDetail>> LoadSyncBasketDetails(Guid farmGroupId)
        {
            return FarmDalService.LoadSyncBasketDetails(farmGroupId);
        }

        /// <summary>
        /// Mettre à jour une ferme.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farm">Ferme à mettre à jour.</param>
        /// <param name="farmInfoLevel">Indique les informations à mettre à jour sur la ferme.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        public void UpdateFarm(Common.Third.Farm.Farm farm, Common.Third.Farm.FarmInfoLevels farmInfoLevel, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            FarmCollection farms = new FarmCollection();
            farms.Add(farm);

            // Chargement de toutes les fonctions de l'utilisateur non restreinte
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);

            // Appel de la règle versatile pour vérifier si l'on ne fait pas d'action innaproprié.
            FarmRuleService farmService = new FarmRuleService();
            farmService.CheckFarms(farms, farmInfoLevel, functionManager, businessResult);

            FarmDalService farmDalService = new FarmDalService();

            // Si pas d'erreur, appel de la DalService pour mettre à jour la ferme.
            if (!businessResult.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerFarm> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerFarm>(null, businessResult))
                {
                    // The company-ID check is skipped for Coop customers, so their specifications
                    // are never dropped here.
                    if (FunctionManagerServerHelper.GetSolutionCustomerKind() != Common.CustomerKind.Coop)
                    {
                        // On regarde si l'identifiant de l'entreprise a changé pour cette ferme.
                        BusinessResult<bool> companyIdResult = FarmRuleService.IsCompanyIdChanged(farm.Id, farm.Description.CompanyId, dataAccessSession.Connection);
                        businessResult.Merge(companyIdResult);

                        // A changed company ID deletes the farm's company specifications in the
                        // same session, before the farm itself is updated.
                        if (businessResult.IsSuccess && companyIdResult.Value == true)
                        {
                            // On supprime les spécifications pour cette ferme.
                            businessResult.Merge(PlotDalService.DeleteCompanySpecifications(new List<Guid>() { farm.Id }, dataAccessSession.Connection));
                        }
                    }

                    // The national-ID check runs only with Modify on function "294" and needs the
                    // stored value read before the update overwrites it.
                    if (functionManager.GetFunction("294").RightType == RightType.Modify)
                    {
                        // On regarde si le SIRET a changé pour cette ferme.
                        BusinessResult<bool> siretResult = FarmRuleService.IsNationalIdentificationChanged(farm.Id, farm.ThirdDescription.NationalIdentification, dataAccessSession.Connection);
                        businessResult.Merge(siretResult);

                        if (businessResult.IsSuccess && siretResult.Value == true)
                        {
                            BusinessResult<Dictionary<Guid, string>> currentSiretResult = new FarmDalService().GetFarmSirets(new List<Guid>() { farm.Id }, dataAccessSession.Connection);
                            businessResult.Merge(currentSiretResult);

                            // Specifications are updated only when a previous national ID exists;
                            // a farm that had none is left unchanged here.
                            if (businessResult.IsSuccess && currentSiretResult.Value[farm.Id] != null)
                            {
                                businessResult.Merge(new InputSpecificationService().UpdateNationalIdentification(farm.Description.FarmGroupId, farm.ThirdDescription.Name, currentSiretResult.Value[farm.Id], farm.ThirdDescription.NationalIdentification, dataAccessSession.Connection));
                            }
                        }
                    }

                    // Every step shares one session, so any failure leaves the earlier deletions
                    // and updates uncompleted.
                    if (businessResult.IsSuccess)
                    {
                        businessResult.Merge(farmDalService.UpdateFarms(farms, new FarmFilter() { FarmInfoLevels = farmInfoLevel }, dataAccessSession.Connection));
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Supprimer une ou plusieurs exploitations (uniquement celles qui ne sont pas utilisées).
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmIds">filtre pour supprimer les exploitations.</param>
        /// <param name="farmDeleteKind">Indique le genre de suppression à effectuer.</param>
        /// <returns>Résultat de l'opération.</returns>
        public BusinessResult DeleteFarms(List<Guid> farmIds, FarmDeleteKind farmDeleteKind)
        {
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            BusinessResult businessResult = new BusinessResult();

            // Chargement de toutes les fonctions de l'utilisateur non restreinte
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);

            ConnectBase connectPVG = new Lanlavik.Progiciel.Data.Connect();

            // Deleting with concepts skips both the last-farm check and the usage check.
            if (farmDeleteKind != FarmDeleteKind.WithConcepts)
            {
                // Vérification si la dernière exploitation du groupe d'exploitation n'est pas supprimée.
                FarmRuleService farmRuleService = new FarmRuleService();
                farmRuleService.CheckLastFarm(farmIds, businessResult);

                // Vérification si les exploitations sélectionnées pour la suppression sont utilisées dans l'applicatif.
                businessResult.Merge(farmRuleService.CheckFarmsUsed(farmIds, connectPVG));
            }

            // S'il n'y a pas d'erreurs, appel de la DalService pour supprimer les fermes.
            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
            {
                // Vérification des exploitations à supprimer pour lesquelles il serait indiqué de ne pas être supprimées (lorsqu'une exploitation est utilisée par exemple).
                if (businessResult.EntitiesRef.Count != 0)
                {
                    foreach (BusinessViolation item in businessResult.EntitiesRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        // Farms reported as used are taken out of the caller's list, which is
                        // modified in place.
                        farmIds.Remove((Guid)item.EntityRefKey["Id"]);
                    }
                }

                 // Nothing is deleted when every requested farm was filtered out as used.
                 if (farmIds.Count > 0 && businessResult.IsSuccess)
                 {
                    if (functionManager.GetFunction("294").RightType == RightType.Modify)
                    {
                        // Specification links go first, and farms are deleted only if that
                        // succeeded.
                        businessResult.Merge(new InputSpecificationService().DeleteFarms(farmIds));
                    }

                    if (businessResult.IsSuccess)
                    {
                        FarmDalService farmDalService = new FarmDalService();
                        businessResult.Merge(farmDalService.DeleteFarms(new FarmFilter(), farmIds, farmDeleteKind));
                    }
                 }
             }

            return businessResult;
        }

        /// <summary>
        /// Supprimer un ou plusieurs groupes d'exploitations (uniquement ceux qui ne sont pas utilisés).
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations à supprimer.</param>
        /// <param name="farmFilter">Filtre pour supprimer les groupes d'exploitations.</param>
        /// <returns>Résultat de l'opération.</returns>
        public BusinessResult DeleteFarmGroups(HashSet<Guid> farmGroupIds, FarmFilter farmFilter)
        {
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");
            ParameterHelper.CheckNullParameter(farmFilter, "farmFilter");

            return FarmDalService.DeleteFarmGroups(farmGroupIds, farmFilter, null);
        }

        /// <summary>
        /// Permet de charger ou de créer un groupe d'exploitations (un seul groupe d'exploitations possible si le paramètre SelectionnerGroupe est égal à FAUX [Solution Individuel, Progica ou Coop]).
        /// </summary>       
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="proposedFarmGroup">Identifiants des groupes d'exploitations.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        /// <returns>Groupe d'exploitations.</returns>
        public Lanlavik.PV.Common.Third.Farm.FarmGroup GetIndividualFarmGroup(Lanlavik.PV.Common.Third.Farm.FarmGroup proposedFarmGroup, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // A null proposal is replaced by a group with empty ids and names before the lookup or
            // creation.
            if (proposedFarmGroup == null)
            {
                proposedFarmGroup = new Lanlavik.PV.Common.Third.Farm.FarmGroup();
                proposedFarmGroup.Id = Guid.Empty;
                proposedFarmGroup.Name = string.Empty;
                proposedFarmGroup.CompanyId = Guid.Empty;
                proposedFarmGroup.CustomerId = string.Empty;
            }

            FarmDalService farmService = new FarmDalService();
            return farmService.GetFarmGroup(proposedFarmGroup, null, businessResult);
        }

        /// <summary>
        /// Permet de supprimer les concepts s'il existe un concept rattaché à l'exploitation d'un groupe d'exploitations.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations.</param>
        /// <returns>Résultat indiquant les suppressions échouées</returns>
        public BusinessResult DeleteFarmGroupsWithConcepts(IEnumerable<Guid> farmGroupIds)
        {
            BusinessResult businessResult = new BusinessResult();

            FarmDalService farmDalService = new FarmDalService();
            BusinessResult<List<Guid>> farmIdsResult = FarmDalService.LoadFarmIdsFromFarmGroupIds(farmGroupIds, null);
            businessResult.Merge(farmIdsResult);

            // An empty group set or a failed load leaves nothing to delete and returns the load
            // result.
            if (businessResult.IsSuccess && farmIdsResult.Value != null && farmIdsResult.Value.Count > 0)
            {
                // On vérifie avant la suppression des fermes si la ferme est utilisée ou non par les opérations, on ne supprime pas si c'est le cas.
                businessResult.Merge(farmDalService.DeleteFarms(new FarmFilter(), farmIdsResult.Value, FarmDeleteKind.Standard));
            }

            return businessResult;
        }

        /// <summary>
        /// permet de supprimer les dernieres Version de syncronisation pour les groupe d'exploitations.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations.</param>
        /// <param name="connect">Connection à la base de donnnées</param>
        /// <returns>Résultat indiquant les suppressions échouées</returns>
        public static BusinessResult DeleteFarmGroupLastSyncVersions(IEnumerable<Guid> farmGroupIds, ConnectBase connect)
        {
            return FarmDalService.DeleteFarmGroupLastSyncVersions(farmGroupIds, connect);
        }

        /// <summary>
        /// permet de supprimer les dernieres Version de syncronisation pour les groupe d'exploitations.
        /// </summary>
        /// <exception cref="Lanlavik.ServiceModel.Exceptions.RightsExceptionError">Droits insuffisants pour utiliser la méthode.</exception>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations.</param>
        /// <returns>Résultat indiquant les suppressions échouées</returns>
        public static BusinessResult DeleteFarmGroupLastSyncVersions(IEnumerable<Guid> farmGroupIds)
        {
            return DeleteFarmGroupLastSyncVersions(farmGroupIds, null);
        }
    
        #endregion     



        #region Membres de ILoader<Farm,FarmFilter>

        public BusinessResult<List<Common.Third.Farm.Farm>> LoadData(Lanlavik.PV.Common.Third.Farm.FarmFilter filter)
        {
            BusinessResult innerBR;
            BusinessResult<List<Lanlavik.PV.Common.Third.Farm.Farm>> returnValue =
                new BusinessResult<List<Lanlavik.PV.Common.Third.Farm.Farm>>()
                {
                    Value = LoadFarms(filter, out innerBR)
                };
            returnValue.Merge(innerBR);
            return returnValue;

        }

        #endregion

        #region Membres de IMerger<Farm,FarmFilter>

        public BusinessResult MergeData(List<Common.Third.Farm.Farm> entities, Common.Third.Farm.FarmFilter filter)
        {
            // Null or empty input returns null, not an empty result.
            BusinessResult result = null;
            FarmRuleService ruleService = new FarmRuleService();
            if (!EnumerableHelper.IsNullOrEmpty(entities))
            {
                result = new BusinessResult();

                BusinessResult unicityResult = ruleService.CheckUnicity(new FarmCollection(entities));

                var unicityViolations = unicityResult.AllViolations(BusinessErrorKindsPV.FieldRef.Unicity);
                var otherViolations = unicityResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity);
                // Pure unicity conflicts are resolved by SetUnicity on the conflicting farms; any
                // other violation is returned and stops the merge.
                if (!EnumerableHelper.IsNullOrEmpty(unicityViolations) && EnumerableHelper.IsNullOrEmpty(otherViolations))
                {
                    HashSet<Guid> farmIds = new HashSet<Guid>(from item in unicityResult.EntitiesRef
                                                              select (Guid)item.IdEntity["Id"]);
                    var farmsToAdd = new FarmCollection(from farm in entities
                                                        where farmIds.Contains(farm.Id)
                                                        select farm);
                    result.Merge(ruleService.SetUnicity(farmsToAdd, new FarmCollection(entities)));
                }
                else if (!EnumerableHelper.IsNullOrEmpty(otherViolations))
                {
                    result.Merge(unicityResult);
                }
                if (result.IsSuccess)
                {
                    // Éclatement de la collection de fermes en plusieurs groupes avec pour chaque groupe l'identifiant du groupe de ferme auquel elles appartiennent.
                    foreach (Guid farmGroupId in new HashSet<Guid>(from item in entities select item.Description.FarmGroupId))
                    {
                        FarmCollection farmCollection = new FarmCollection();
                        // Remise à jour de l'identifiant du groupe de ferme auquel les fermes appartiennent à partir du filtre
                        foreach (Lanlavik.PV.Common.Third.Farm.Farm farm in from fb in entities where fb.Description.FarmGroupId == farmGroupId select fb)
                        {
                            // When the filter has a group id, every farm is moved into that group
                            // before merging.
                            if(filter.FarmGroupId.HasValue)
                            {
                                farm.Description.FarmGroupId = filter.FarmGroupId.Value;
                            }
                            farmCollection.Add(farm);
                        }
                        // Merge des fermes identifier par le numéro de groupe dans la colletion donnée.
                        result.Merge(new FarmDalService().MergeFarmGroups(farmCollection, new HashSet<Guid>() { farmGroupId }, filter, null));
                    }
                }
            }
            return result;
        }
        #endregion


        /// <summary>
        /// Permet de recuperer les identifiants des fermes ayant un siret donne
        /// </summary>
        /// <param name="siretsToCheck">La liste des sirets a controler</param>
        /// <returns>Une table dont la cle est un siret et la valeur est un identifiant de ferme</returns>
        public BusinessResult<Dictionary<string, Guid>> GetFarmIdsFromIdentificationCodes(List<string> siretsToCheck)
        {
            return FarmDalService.GetFarmIds(siretsToCheck,null);
        }

        /// <summary>
        /// Permet de charger un dictionnaire des identifiant d'un groupe d'exploitations
        /// par rapport au identifiant d'une exploitation.
        /// </summary>
        /// <param name="farmIds">collection d'identifiants d'exploitations </param>
        /// <returns>Un dictionnaire des groupes d'exploitations</returns>
        public Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> LoadFarmGroupIdsFromFarmIds(IEnumerable<Guid> farmIds)
        {
            return FarmDalService.LoadFarmGroupIdsFromFarmIds(farmIds, null);
        }

        public BusinessResult<List<FarmChange>> AssociateSpecifications(FarmFilter filter, HashSet<Guid> toAssociateIds, HashSet<Guid> toUnassociateIds)
        {
            BusinessResult<List<FarmChange>> result = new BusinessResult<List<FarmChange>>();

            // pour ne pas afficher les alertes en cas de soucis de sirets
            filter = (FarmFilter)filter.Clone();
            filter.RespectThreshold = false;
            filter.FarmInfoLevels = FarmInfoLevels.Specifications;

            FarmCollection farms = FarmDalService.LoadFarms(filter, result);

            HashSet<Lanlavik.PV.Common.Third.Farm.Farm> newInputs = new HashSet<Lanlavik.PV.Common.Third.Farm.Farm>();

            FarmChanges farmChanges = new FarmChanges();
            foreach (Lanlavik.PV.Common.Third.Farm.Farm farm in farms)
            {
                FarmChange farmChange = farmChanges.Get(farm.Id);

                if (toUnassociateIds != null)
                {
                    // Removals are applied before additions, so an id in both sets ends up
                    // associated.
                    int count = farm.Specifications.RemoveAll(item => toUnassociateIds.Contains(item.SpecificationId));

                    if (count > 0)
                    {
                        newInputs.Add(farm);
                        farmChange.SpecificationsChanged = true;
                    }
                }

                if (toAssociateIds != null)
                {
                    HashSet<Guid> ids = new HashSet<Guid>(from item in farm.Specifications
                                                          select item.SpecificationId);

                    // Ids already present are skipped, so associating twice adds no duplicate.
                    foreach (Guid toAssociateId in from id in toAssociateIds
                                                   where !ids.Contains(id)
                                                   select id)
                    {
                        FarmSpecification fs = new FarmSpecification();
                        FarmRule.InitializeDefaultValues(fs);

                        fs.SpecificationId = toAssociateId;

                        farm.Specifications.Add(fs);
                        newInputs.Add(farm);
                        farmChange.SpecificationsChanged = true;
                    }

                }
            }

            // Only farms whose specifications actually changed are saved.
            FarmDalService.SaveSpecifications(newInputs.ToList(), null, result);

            result.Value = farmChanges.ToList();

            return result;
        }
    }
}
