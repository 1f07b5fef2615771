using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>
    /// Service exposant les méthodes permettant l'échange de données avec Karnott
    /// </summary>
    public class KarnottDataExchangeService : ServiceBase, IKarnottDataExchangeService
    {
        #region IKarnottDataExchangeService
        /// <summary>
        /// Permet de créer des actions dans l'application à partir d'actions venant de Karnott
        /// </summary>
        /// <param name="actions">Les actions</param>
        /// <returns>Le résultat des mises à jour en base de données</returns>
        public BusinessResult AddActions(ActionCollection actions)
        {
            // Rule checks run before anything is written, so actions with violations never reach
            // the database.
            BusinessResult businessResult;
            new ActionRuleService().CheckActions(actions, null, out businessResult);

            if (!businessResult.HasViolations())
            {
                int actionCount;
                // The filter asks for all external action content, with quantities converted at
                // the client's maximum precision.
                new ActionDalService().AddActions(actions, new ActionFilter()
                                                                {
                                                                    FilterInfoLevels = FilterInfoLevels.AllActionExternalContent,
                                                                    UnitConversionMode = UnitConversionMode.ClientMaxPrecision
                                                                },
                                                          null, businessResult, out actionCount);

                // The fertilizer-content check needs the actions already stored, so it runs after
                // the insert, and only on the ids just added.
                businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(actions.Select(action => action.Id))));
            }

            return businessResult;
        }

        /// <summary>
        /// Permet de charger les matériels
        /// </summary>
        /// <param name="farmGroupId">Apporteur de travail à filtrer</param>
        /// <returns>Le matériel</returns>
        public BusinessResult<List<KarnottEquipment>> LoadEquipments(Guid farmGroupId)
        {
            var result = new BusinessResult<List<KarnottEquipment>>();

            // Only the requested farm group is loaded, at full level, so its company id is
            // available.
            var lookupFarmGroupFilter = new LookupFarmGroupFilter()
                                            {
                                                LoadingLevel = LoadingLevel.Full,
                                                IdsToLoad = new HashSet<Guid> {farmGroupId}
                                            };
            BusinessResult loadFarmGroupBr;
            var lookupFarmGroupCollection = (LookupFarmGroupCollection)new LoadThirdService().LoadFarmGroups(lookupFarmGroupFilter, out loadFarmGroupBr);

            result.Merge(loadFarmGroupBr);
            // A missing, failed or mismatched farm group gives an empty list rather than null,
            // with any load errors still merged in.
            if (!loadFarmGroupBr.IsSuccess || lookupFarmGroupCollection == null || !lookupFarmGroupCollection.Any() || lookupFarmGroupCollection[0].Id != farmGroupId)
            {
                result.Value = new List<KarnottEquipment>();
                return result;
            }

            Guid? companyThirdId = null;
            // An empty company id is passed as null so the equipment query doesn't filter on an
            // all-empty id.
            if (!GuidHelper.IsNullOrEmpty(lookupFarmGroupCollection[0].CompanyId))
            {
                companyThirdId = lookupFarmGroupCollection[0].CompanyId;
            }

            var equipmentsBr = KarnottDataExchangeDalService.LoadEquipments(farmGroupId, companyThirdId);
            // When the equipment load fails or returns nothing, its errors are still merged and
            // Value is an empty list.
            result.Merge(equipmentsBr);
            if (equipmentsBr.IsSuccess && equipmentsBr.Value.Any())
            {
                result.Value = equipmentsBr.Value.Select(item => KarnottEquipmentRule.Convert(item)).ToList();
            }
            else
            {
                result.Value = new List<KarnottEquipment>();
            }

            return result;
        }

        /// <summary>
        /// Permet de charger les plots
        /// </summary>
        /// <param name="harvestYearIds">Identifiants des campagnes des plots à charger</param>
        /// <param name="farmGroupIds">Identifiants des apporteurs de travail des plots à charger</param>
        /// <returns>Les plots sous format Karnott</returns>
        public BusinessResult<List<KarnottPlot>> LoadPlots(List<Guid> harvestYearIds, List<Guid> farmGroupIds)
        {
            return KarnottDataExchangeDalService.LoadPlots(harvestYearIds, farmGroupIds);
        }

        /// <summary>
        /// Permet de vérifier les données d'une action Karnott
        /// </summary>
        /// <param name="action">Action Karnott</param>
        /// <returns>Résultat de la validation</returns>
        public bool CheckAction(KarnottAction action)
        {
            BusinessResult br = null;
            var commonRuleService = new CommonRuleService();
            List<Guid> notFoundIds = null;

            br = new BusinessResult();
            // Every support id in the action must exist in PV.Support; one unknown id or a failed
            // lookup rejects the action.
            notFoundIds = commonRuleService.GetUnexistingIds(action.ActionPlots.Select(item => item.SupportId).ToList(), "PV.Support", "Id", null, br);
            if (!br.IsSuccess || notFoundIds.Any())
            {
                return false;
            }

            br = new BusinessResult();
            // The same existence rule applies to equipment ids in PV.Equipment.
            notFoundIds = commonRuleService.GetUnexistingIds(action.ActionEquipments.Select(item => item.EquipmentId).ToList(), "PV.Equipment", "Id", null, br);
            if (!br.IsSuccess || notFoundIds.Any())
            {
                return false;
            }

            var loadPlotsBr = KarnottDataExchangeDalService.LoadPlots(action.ActionPlots.Select(item => item.PlotId).ToList());
            // A count mismatch means some plot id was not found or was listed twice, so the action
            // is rejected.
            if (!loadPlotsBr.IsSuccess || loadPlotsBr.Value.Count != action.ActionPlots.Count)
            {
                return false;
            }

            // All plots must belong to exactly one farm group.
            if (loadPlotsBr.Value.Select(item => item.FarmGroupId).Distinct().Count() != 1)
            {
                return false;
            }

            // Plots may have at most one distinct botanical species and one harvest year; a null
            // counts as its own value.
            if (loadPlotsBr.Value.Select(item => item.BotanicalSpeciesId).Distinct().Count() > 1)
            {
                return false;
            }

            if (loadPlotsBr.Value.Select(item => item.HarvestYearId).Distinct().Count() > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Permet de récupérer l'opération Karnott
        /// </summary>
        /// <returns>Sélecteur d'opération</returns>
        public BusinessResult<LookupOperation> GetKarnottOperation()
        {
            // The connection is opened here and closed when the block ends, after the result is
            // returned.
            using (var connect = new Connect())
            {
                connect.Open();
                return KarnottDataExchangeDalService.GetKarnottOperation(connect);
            }
        }

        /// <summary>
        /// Permet de récupérer les paramètres Karnott
        /// </summary>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <returns>Le paramétrage du tiers</returns>
        public BusinessResult<KarnottSettings> GetSettings(Guid thirdId)
        {
            return KarnottDataExchangeDalService.GetSettings(thirdId);
        }

        /// <summary>
        /// Permet de récupérer si l'utilisateur a les droits à l'intégration Karnott
        /// </summary>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <returns>Résultat</returns>
        public BusinessResult<bool> HasRights(Guid thirdId)
        {
            return KarnottDataExchangeDalService.HasRights(thirdId);
        }

        /// <summary>
        /// Permet de récupérer le système de référence spatial à utiliser
        /// </summary>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <returns>Système de référence spatial</returns>
        public BusinessResult<string> GetSpacialReferenceSystemSrsId(Guid thirdId)
        {
            return KarnottDataExchangeDalService.GetSpacialReferenceSystemSrsId(thirdId);
        }
        #endregion
    }
}
