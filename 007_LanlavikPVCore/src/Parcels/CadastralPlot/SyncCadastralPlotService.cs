using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Sync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IWBase = Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class SyncCadastralPlotService : SyncServiceBase, ISyncCadastralPlotService
    {
        /// <inheritdoc />
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities,
                                             out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            CadastralPlotFilter filter = new CadastralPlotFilter();
            addedEntities = new CadastralPlotCollection();
            updatedEntities = new CadastralPlotCollection();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();

            filter.FilterInfoLevels = FilterInfoLevels.Leaf;
            filter.SyncFilter = syncContext.Parameters;

            // The query service holds the context statically, so this call and any concurrent sync
            // share it.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Chargement des objets ajoutés
            if (SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId != null)
            {
                // The DAL query reads SyncAction from the current context to pick which change set
                // to load, so it is set before each load.
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;

                BusinessResult infoBusinessResult = new BusinessResult();
                addedEntities = CadastralPlotDalService.LoadCadastralPlots(filter, null, infoBusinessResult);
                businessResult.Merge(infoBusinessResult);
            }

            // Chargement des objets modifiés
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;

                BusinessResult infoBusinessResult = new BusinessResult();
                updatedEntities = CadastralPlotDalService.LoadCadastralPlots(filter, null, infoBusinessResult);
                businessResult.Merge(infoBusinessResult);
            }

            // Chargement des objets supprimés
            if (businessResult.IsSuccess && SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId != null)
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;

                BusinessResult infoBusinessResult = new BusinessResult();
                CadastralPlotCollection loadedCadastralPlots = CadastralPlotDalService.LoadCadastralPlots(filter, null, infoBusinessResult);
                // Only the Ids of deleted plots are returned.
                deletedEntityIds = loadedCadastralPlots.Select(item => item.Id).ToList();
                businessResult.Merge(infoBusinessResult);
            }

            return syncContext;
        }

        /// <inheritdoc />
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, 
                                           IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();
            BusinessResult detailBusinessResult;

            CadastralPlotCollection cadastralPlotsToAdd = new CadastralPlotCollection(addedEntities.Cast<Common.Parcels.CadastralPlot.CadastralPlot>().ToList());
            CadastralPlotCollection cadastralPlotsToUpdate = new CadastralPlotCollection(updatedEntities.Cast<Common.Parcels.CadastralPlot.CadastralPlot>().ToList());
            CadastralPlotCollection cadastralPlotsToReturn = new CadastralPlotCollection();

            List<Guid> deletedCadastralPlotIds = deletedEntityIds.Cast<Guid>().ToList();
            List<Guid> cadastralPlotIdsToDelete = new List<Guid>();

            CadastralPlotFilter cadastralPlotFilter = new CadastralPlotFilter();
            CadastralPlotDalService cadastralPlotDalService = new CadastralPlotDalService();

            businessResult = new BusinessResult();

            cadastralPlotFilter.FilterInfoLevels = FilterInfoLevels.Leaf;
            cadastralPlotFilter.SyncFilter = new SyncFilter() { IdsToLoad = new List<Guid>() };

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The caller kind marks the DAL calls below as coming from synchronization.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchronization;

            // Les éléments qui ne doivent plus figurer dans le fichier de synchronisation en Mode partiel sont d'abord supprimés.
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(deletedCadastralPlotIds))
            {
                // Deletions run first, and only Ids that still exist on the server are passed on,
                // so an Id deleted earlier or never synced is silently skipped.
                detailBusinessResult = DeleteItems(deletedCadastralPlotIds, cadastralPlotFilter);
                businessResult.Merge(detailBusinessResult);
            }

            // Pour chaque objet à mettre à jour, vérification de son existence dans la BDD du serveur.
            businessResult.Merge(CheckExistingItems(cadastralPlotsToAdd, cadastralPlotsToUpdate));

            // Vérification des informations liées aux objets à mettre à jour (existence de données bien présentes dans la BDD du serveur, etc...).
            // Les objets incomplets sont supprimés.
            businessResult.Merge(CheckLinkedData(cadastralPlotsToAdd, cadastralPlotsToUpdate, cadastralPlotIdsToDelete, cadastralPlotFilter));

            businessResult.Merge(CheckCadastralPlots(cadastralPlotsToUpdate, cadastralPlotFilter));

            // IdsToLoad is filled only by CheckLinkedData and CheckCadastralPlots for updated
            // plots that raised warnings, so this reload runs only when at least one such plot
            // exists.
            if (cadastralPlotFilter.SyncFilter.IdsToLoad.Any())
            {
                // Mise à jour du DataContext pour charger des données d'autres domaines que celui en cours de synchronisation.
                businessResult.Merge(UpdateItems(cadastralPlotsToUpdate, cadastralPlotsToReturn, cadastralPlotFilter, syncContext));
            }

            // Modification (création) des objets dans la BDD du serveur.
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(cadastralPlotsToUpdate))
            {
                businessResult.Merge(cadastralPlotDalService.UpdateCadastralPlots(cadastralPlotFilter, cadastralPlotsToUpdate, new List<Common.Map.PVMapObject>(), Guid.Empty));
            }

            // Ajout d'objets dans la BDD du serveur.
            if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(cadastralPlotsToAdd))
            {
                businessResult.Merge(cadastralPlotDalService.AddCadastralPlots(cadastralPlotFilter, cadastralPlotsToAdd, new List<Common.Map.PVMapObject>(), Guid.Empty));
            }

            // The caller kind is reset only on the normal path; an exception above leaves it set
            // to Synchronization.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

            updateDataResult.EntitiesToUpdate = cadastralPlotsToReturn; // Liste des objets à mettre à jour dans le fichier de synchronisation "PARTIAL" pour les autres utilisateurs.
            updateDataResult.EntityIdsToDelete = cadastralPlotIdsToDelete; // Liste des identifiants des objets à supprimer dans le fichier de synchronisation "PARTIAL" pour les autres utilisateurs.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos(); // Nombres d'objets concernés par le service métier
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = cadastralPlotsToAdd.Count;
            // Counts are taken after the checks, so added and updated counts reflect plots moved
            // or dropped, while the deleted count is the raw incoming count.
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedCadastralPlotIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = cadastralPlotsToUpdate.Count;

            return updateDataResult;
        }

        /// <summary>
        /// Supprime les parcelles cadastrales spécifiées dans la DBB serveur
        /// </summary>
        private static BusinessResult DeleteItems(List<Guid> deletedCadastralPlotIds, CadastralPlotFilter cadastralPlotFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult infoBusinessResult = new BusinessResult();
            CommonRuleService commonRuleService = new CommonRuleService();

            // The parameter is reassigned to the filtered list; the caller's list is left
            // unchanged, so the deleted count reported later still uses every incoming Id.
            deletedCadastralPlotIds = commonRuleService.GetExistingIds(deletedCadastralPlotIds, "PV.CadastralPlot", "Id", null, infoBusinessResult);
            businessResult.Merge(infoBusinessResult);

            if (businessResult.IsSuccess)
            {
                CadastralPlotDalService thiscadastralPlotDalService = new CadastralPlotDalService();
                infoBusinessResult = thiscadastralPlotDalService.DeleteCadastralPlots(cadastralPlotFilter, deletedCadastralPlotIds, null);
                businessResult.Merge(infoBusinessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie l'existance des parcelles cadastrales passées en paramètres dans la DBB serveur.
        /// </summary>
        /// <param name="addedCadastralPlots">Parcelles cadastrales à vérifier</param>
        private static BusinessResult CheckExistingItems(CadastralPlotCollection addedCadastralPlots, CadastralPlotCollection updatedCadastralPlots)
        {
            BusinessResult businessResult = new BusinessResult();
            List<Guid> existingCadastralPlotIds = null;
            List<Guid> cadastralPlotIds = addedCadastralPlots.Select(item => item.Id).ToList();
            BusinessResult infoBusinessResult;

            // Récupération des identifiants qui existent dans la DBB Serveur
            if (cadastralPlotIds != null && cadastralPlotIds.Any())
            {
                infoBusinessResult = new BusinessResult();
                existingCadastralPlotIds = new CommonRuleService().GetExistingIds(cadastralPlotIds, "PV.CadastralPlot", "Id", null, infoBusinessResult);
                businessResult.Merge(infoBusinessResult);
            }

            // Les éléments qui sont déjà dans la DBB sont rajouté dans la liste à mettre à jour.
            if (businessResult.IsSuccess && existingCadastralPlotIds != null && existingCadastralPlotIds.Any())
            {
                // Matching plots are copied to the update list before being removed here;
                // reversing the two lines would lose them.
                updatedCadastralPlots.AddRange(addedCadastralPlots.Where(item => existingCadastralPlotIds.Contains(item.Id)));
                addedCadastralPlots.RemoveAll(item => existingCadastralPlotIds.Contains(item.Id));
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie que les parcelles cadastrales passées en paramètres sont bien reliées aux données présentes dans la DBB serveur.
        /// </summary>
        /// <param name="addedCadastralPlots">Parcelles cadastrales sur lesquelles sont vérifiés les liens avec les données de la DBB serveur.</param>
        /// <param name="cadastralPlotIdsToDelete">Liste des identifiants des entités qui n'ont pas passées la vérification (certaines données ne sont pas liées aux données de la DBB serveur)</param>
        private static BusinessResult CheckLinkedData(CadastralPlotCollection addedCadastralPlots, CadastralPlotCollection updatedCadastralPlots,
                                                      List<Guid> cadastralPlotIdsToDelete, CadastralPlotFilter cadastralPlotFilter)
        {
            BusinessResult businessResult = new BusinessResult();
            CadastralPlotRuleService cadastralPlotRuleService = new CadastralPlotRuleService();
            BusinessResult infoBusinessResult = cadastralPlotRuleService.CheckLinkedData(addedCadastralPlots);
            businessResult.Merge(infoBusinessResult);

            infoBusinessResult = cadastralPlotRuleService.CheckLinkedData(updatedCadastralPlots);
            businessResult.Merge(infoBusinessResult);

            // Every warning is assumed to carry a Guid under the "Id" key of EntityRefKey; any
            // other shape throws on the cast.
            if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
            {
                foreach (var item in businessResult.AllWarnings())
                {
                    Guid cadastralPlotId = (Guid)item.EntityRefKey["Id"];

                    // An added plot with missing linked data is dropped from the insert and
                    // reported for deletion so other users remove it too.
                    if (addedCadastralPlots != null && addedCadastralPlots.Any() && addedCadastralPlots.Select(item => item.Id).Contains(cadastralPlotId))
                    {
                        cadastralPlotIdsToDelete.Add(cadastralPlotId);
                        addedCadastralPlots.RemoveAll(item => item.Id == cadastralPlotId);
                    }

                    // An updated plot with a warning is not dropped but queued for reload, so the
                    // server copy is resent in place of the incomplete one.
                    if (updatedCadastralPlots != null && updatedCadastralPlots.Any() && updatedCadastralPlots.Select(item => item.Id).Contains(cadastralPlotId))
                    {
                        cadastralPlotFilter.SyncFilter.IdsToLoad.Add(cadastralPlotId);
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Met à jour le jeu d'entités à synchroniser.
        /// </summary>
        private static BusinessResult UpdateItems(CadastralPlotCollection updatedCadastralPlots, CadastralPlotCollection cadastralPlotsToUpdate,
                                                  CadastralPlotFilter cadastralPlotFilter, SyncContext syncContext)
        {
            BusinessResult businessResult = new BusinessResult();

            // La mise à jour est faite au niveau logique afin de relier aux parcellaires tous les exploitants et copropriétaires.
            SyncAction syncActionTmp = syncContext.SyncAction;
            // The DAL load keys off the shared sync context, so SyncAction is cleared and the
            // loading mode set to Logical just for this call, then both are put back; a failed
            // load still restores them because no exception path is taken here, but an exception
            // would leave the context changed.
            syncContext.SyncAction = SyncAction.Unknown;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Logical;

            CadastralPlotCollection loadedCadastralPlots = CadastralPlotDalService.LoadCadastralPlots(cadastralPlotFilter, null, businessResult);

            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Physical;
            syncContext.SyncAction = syncActionTmp;

            if (businessResult.IsSuccess && loadedCadastralPlots.Count > 0)
            {
                // Suppression des éléments provenant du flux de synchro.
                updatedCadastralPlots.RemoveAll(item => loadedCadastralPlots.Select(item1 => item1.Id).Contains(item.Id));

                // Mise à jour du jeu des éléments à mettre à jour.
                cadastralPlotsToUpdate.AddRange(loadedCadastralPlots);
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie les données des parcellaires à mettre à jour.
        /// </summary>
        private static BusinessResult CheckCadastralPlots(CadastralPlotCollection cadastralPlots, CadastralPlotFilter filter)
        {
                // The rule check reads related data through the shared context, so Logical mode
                // applies only for the duration of this call.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Logical;
            BusinessResult businessResult = new CadastralPlotRuleService().CheckCadastralPlots(cadastralPlots, false);
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Physical;

            BusinessViolationCollection businessViolationCollection = businessResult.AllWarnings();

            if (businessViolationCollection != null)
            {
                foreach (var item in businessViolationCollection)
                {
                    Guid cadastralPlotId = (Guid)item.EntityRefKey["Id"];

                    // Warnings whose Id is not in the update list are ignored; duplicates may be
                    // added to IdsToLoad when a plot has several warnings.
                    if (cadastralPlots != null && cadastralPlots.Any() && cadastralPlots.Select(item => item.Id).Contains(cadastralPlotId))
                    {
                        filter.SyncFilter.IdsToLoad.Add(cadastralPlotId);
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Joins the farm table on both FarmId and DomainId so change rows can be filtered by farm
        /// group.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return "   INNER JOIN PV.Farm ON (PV.CadastralPlot.FarmId = PV.Farm.FarmId AND PV.CadastralPlot.DomainId = PV.Farm.DomainId)";
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
    }
}
