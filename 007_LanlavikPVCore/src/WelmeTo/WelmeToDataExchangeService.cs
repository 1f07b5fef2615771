using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.WelmeTo;
using Lanlavik.PV.Core.Action;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccessSession = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>;

namespace Lanlavik.PV.Core.WelmeTo
{
    /// <summary>
    /// Classe de service métier lié a l'echange de données WelmeTo
    /// </summary>
    public class WelmeToDataExchangeService : ServiceBase, IWelmeToDataExchangeService
    {
        /// <summary>
        /// Imports a batch of actions from the companion app: fills harvest units, runs the action
        /// rules, and only writes when no rule is violated. The returned result carries both rule
        /// violations and write errors.
        /// </summary>
        public BusinessResult AddActions(ActionCollection actions)
        {
            BusinessResult br = new BusinessResult();
            // Units must be filled before CheckActions runs so the rules see the harvest unit
            // rather than the one sent by the app.
            HarvestUnit(actions, br);
            // The out parameter replaces br, so anything HarvestUnit added to the first instance
            // is dropped from the returned result.
            new ActionRuleService().CheckActions(actions, null, out br, false);
            if (!br.HasViolations())
            {
                int resultCounter;
                // resultCounter is not used after the write.
                new ActionDalService().AddActions(actions, new ActionFilter { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.UnitPackaging, UnitConversionMode = UnitConversionMode.Default}, null, br, out resultCounter);
                var result = br;
                // The set holds action ids, so the follow-up fertilizer check runs once per
                // imported action even if the collection repeats an id.
                var supportSupplyIds = new HashSet<Guid>();
                foreach (var actionSupportSupplyId in actions.Select(action => action.Id))
                {
                    supportSupplyIds.Add(actionSupportSupplyId);
                }
                // Runs after the write so the check sees the rows just saved; its findings are
                // merged into the same result returned to the caller.
                result.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(supportSupplyIds));
            }

            return br;
        }

        /// <summary>
        /// Sets each support harvest's UnitId to the unit stored on the referenced harvest in the
        /// current domain. Ids not found in that domain keep the unit the app sent.
        /// </summary>
        private static void HarvestUnit(ActionCollection actions, BusinessResult businessResult)
        {
            var harvestIds = new HashSet<Guid>(actions.SelectMany(item => item.ActionHarvests)
                .SelectMany(item => item.ActionSupportProdFacts).Select(item => item.ProdFactId));
            var harvests = new Dictionary<Guid, Harvest>();
            // With no harvest references there is nothing to fill, and the database is not opened.
            if (!harvestIds.Any())
            {
                return;
            }
            using (DataAccessSession session = new DataAccessSession(businessResult))
            {
                string sqlCommand =
                    "SELECT PV.Harvest.Id, PV.Harvest.UnitId\r\n" +
                    "FROM PV.Harvest\r\n" +
                    "WHERE PV.Harvest.DomainId = @DomainId\r\n" +
                    "AND PV.Harvest.Id IN (SELECT Id FROM @HarvestIds)";
                using (var cmd = session.CreateSqlCommand(sqlCommand))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // A table parameter keeps the query at one round trip whatever the number of
                    // ids, instead of one IN entry per id.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var harvest = new Harvest();
                            harvest.Id = reader.GetGuidValue("Id");
                            harvest.UnitId = reader.GetGuidValue("UnitId");
                            // Indexed by id for the lookup in the loop below; the indexer, unlike
                            // Add, tolerates a repeated row.
                            harvests[harvest.Id] = harvest;
                        }
                    }
                }
                // On a failed read the session is left uncompleted; the dictionary may then be
                // partial and only the harvests read are filled.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            foreach (var action in actions)
            {
                foreach (var actionHarvest in action.ActionHarvests)
                {
                    foreach (var supportHarvest in actionHarvest.ActionSupportProdFacts)
                    {
                        // TryGetValue leaves harvest null on a miss, which the null check below
                        // relies on.
                        harvests.TryGetValue(supportHarvest.ProdFactId, out var harvest);
                        if (harvest != null)
                        {
                            supportHarvest.UnitId = harvest.UnitId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Méthode permettant de charger le matériel pour l'utilisateur
        /// </summary>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <param name="companyId">L'identifiant de l'entreprise</param>
        /// <returns>Retourne la liste des matériels</returns>
        public BusinessResult<List<WelmeToEquipment>> LoadEquipments(Guid farmGroupId, Guid? companyId)
        {
            return WelmeToDataExchangeDalService.LoadEquipments(farmGroupId, companyId);
        }

        /// <summary>
        /// Méthode permettant de charger les types de matériels
        /// </summary>
        /// <returns>Retourne la liste des types de matériels</returns>
        public BusinessResult<List<WelmeToEquipmentKind>> LoadEquipmentKinds()
        {
            return WelmeToDataExchangeDalService.LoadEquipmentKinds();
        }

        /// <summary>
        /// Méthode permettant de charger le groupe ferme
        /// </summary>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <returns>Retourne le groupe ferme</returns>
        public BusinessResult<WelmeToFarmGroup> LoadFarmGroup(Guid farmGroupId)
        {
            return WelmeToDataExchangeDalService.LoadFarmGroup(farmGroupId);
        }

        /// <summary>
        /// Méthode permettant de charger les exploitations
        /// </summary>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <returns>Retourne la liste des exploitations</returns>
        public BusinessResult<List<WelmeToFarm>> LoadFarms(Guid farmGroupId)
        {
            return WelmeToDataExchangeDalService.LoadFarms(farmGroupId);
        }

        /// <summary>
        /// Méthode permettant de charger les cultures
        /// </summary>
        /// <param name="cropIds">Liste des identifiants de culture</param>
        /// <returns>Retourne la liste des cultures</returns>
        public BusinessResult<List<WelmeToCrop>> LoadCrops(List<Guid> cropIds)
        {
            return WelmeToDataExchangeDalService.LoadCrops(cropIds);
        }

        /// <summary>
        /// Méthode permettant de charger les unités
        /// </summary>
        /// <returns>Retourne la liste des unités</returns>
        public BusinessResult<List<WelmeToUnit>> LoadUnits()
        {
            return WelmeToDataExchangeDalService.LoadUnits();
        }

        /// <summary>
        /// Méthode permettant de charger les entreprises
        /// </summary>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <returns>Retourne la liste des entreprises</returns>
        public BusinessResult<List<WelmeToThird>> LoadThirds(Guid farmGroupId)
        {
            return WelmeToDataExchangeDalService.LoadThirds(farmGroupId);
        }

        /// <summary>
        /// Méthode permettant de charger les opérations
        /// </summary>
        /// <returns>Retourne la liste des opérations</returns>
        public BusinessResult<List<WelmeToOperation>> LoadOperations()
        {
            return WelmeToDataExchangeDalService.LoadOperations();
        }

        /// <summary>
        /// Méthode permettant de charger les familles de produits
        /// </summary>
        /// <returns>Retourne la liste des familles de produits</returns>
        public BusinessResult<List<WelmeToSupplyKind>> LoadSupplyKinds()
        {
            return WelmeToDataExchangeDalService.LoadSupplyKinds();
        }

        /// <summary>
        /// Méthode permettant de charger les produits
        /// </summary>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <returns>Retourne la liste des produits</returns>
        public BusinessResult<List<WelmeToSupply>> LoadSupplies(Guid farmGroupId)
        {
            return WelmeToDataExchangeDalService.LoadSupplies(farmGroupId);
        }

        /// <summary>
        /// Méthode permettant de charger les parcelles
        /// </summary>
        /// <param name="harvestYearIds">Liste des identifiants d'anné de récoltes</param>
        /// <param name="farmGroupId">L'identifiant du groupe ferme</param>
        /// <returns>Retourne la liste des parcelles</returns>
        public BusinessResult<List<WelmeToPlot>> LoadPlots(List<Guid> harvestYearIds, Guid farmGroupId)
        {
            return WelmeToDataExchangeDalService.LoadPlots(harvestYearIds, farmGroupId);
        }

        /// <summary>
        /// Méthode permettant de chargement l'identifiant de l'année de récolte en fonction de l'identifiant de la parcelle
        /// </summary>
        /// <param name="plotId">L'identifiant de la parcelle</param>
        /// <returns>Retourne l'identifiant de l'année de récolte</returns>
        public BusinessResult<Guid> GetHarvestYearId(Guid plotId)
        {
            return WelmeToDataExchangeDalService.GetHarvestYearId(plotId);
        }

        /// <summary>
        /// Méthode permettant de vérifier une action crée dans WelmeTo avant la sauvegarde dans la base.
        /// La méthode retourne true si les tests sont validés.
        /// La méthode retourne false et aucun enregistrement dans la base si les tests sont invalidés.
        /// </summary>
        /// <param name="action">L'action à vérifier</param>
        /// <returns>Retourne un booléen après vérifications de règles sur l'action</returns>
        public bool CheckAction(WelmeToAction action)
        {
            // br is only used to carry database errors from the checks below; the caller sees a
            // plain true or false.
            BusinessResult br = new BusinessResult();

            // An action with no plot is rejected at once; the later checks all assume at least one
            // plot.
            if (action.ActionPlots == null || !action.ActionPlots.Any())
            {
                return false;
            }

            // Checks run in this order and stop at the first failure, so later lookups are skipped
            // once an earlier reference is unknown.
            if (!CheckSupport(action, br))
            {
                return false;
            }

            if (!CheckEquipment(action, br))
            {
                return false;
            }

            if (!CheckHarvest(action, br))
            {
                return false;
            }

            if (!CheckThird(action, br))
            {
                return false;
            }

            if (!CheckSupply(action, br))
            {
                return false;
            }

            var plotsResult = WelmeToDataExchangeDalService.LoadPlots(action.ActionPlots.Select(item => item.PlotId).ToList());
            // A count mismatch means at least one plot id was not found or was sent twice, since a
            // repeated id yields one row.
            if (!plotsResult.IsSuccess || plotsResult.Value.Count != action.ActionPlots.Count)
            {
                return false;
            }
            // All plots must belong to one farm group and, below, to one year; for example two
            // plots from farm groups A and B give a count of 2 and reject the action.
            if (plotsResult.Value.Select(item => item.FarmGroupId).Distinct().Count() != 1)
            {
                return false;
            }
            else if (plotsResult.Value.Select(item => item.Year).Distinct().Count() > 1)
            {
                return false;
            }

            return true;
        }

        private static bool CheckSupply(WelmeToAction action, BusinessResult br)
        {
            // Each referenced supply id must exist in PV.Supply; duplicates are removed first so
            // each id is looked up once.
            var unexistingIds = new CommonRuleService().GetUnexistingIds(action.ActionPlotSupplies.Select(item => item.SupplyId).Distinct().ToList(), "PV.Supply", "Id", null, br);
            if (!br.IsSuccess || unexistingIds.Any())
            {
                return false;
            }

            return true;
        }

        private static bool CheckThird(WelmeToAction action, BusinessResult br)
        {
            var unexistingIds = new CommonRuleService().GetUnexistingIds(action.ActionPlotThirds.Select(item => item.ThirdId).Distinct().ToList(), "PV.Third", "Id", null, br);
            if (!br.IsSuccess || unexistingIds.Any())
            {
                return false;
            }

            return true;
        }

        private static bool CheckHarvest(WelmeToAction action, BusinessResult br)
        {
            var unexistingIds = new CommonRuleService().GetUnexistingIds(action.ActionPlotHarvest.Select(item => item.HarvestId).Distinct().ToList(), "PV.Harvest", "Id", null, br);
            if (!br.IsSuccess || unexistingIds.Any())
            {
                return false;
            }

            return true;
        }

        private static bool CheckSupport(WelmeToAction action, BusinessResult br)
        {
            // Unlike the other checks this list is not de-duplicated, which does not change the
            // outcome since only missing ids count.
            var unexistingIds = new CommonRuleService().GetUnexistingIds(action.ActionPlots.Select(item => item.SupportId).ToList(), "PV.Support", "Id", null, br);
            if (!br.IsSuccess || unexistingIds.Any())
            {
                return false;
            }

            return true;
        }

        private static bool CheckEquipment(WelmeToAction action, BusinessResult br)
        {
            var unexistingIds = new CommonRuleService().GetUnexistingIds(action.ActionPlotEquipments.Select(item => item.EquipmentId).Distinct().ToList(), "PV.Equipment", "Id", null, br);
            if (!br.IsSuccess || unexistingIds.Any())
            {
                return false;
            }
            return true;
        }

        public BusinessResult<WelmeToSettings> GetSettings()
        {
            // Wraps the settings in a result with no violations; errors from the settings load are
            // not reported here.
            return new BusinessResult<WelmeToSettings>()
            {
                Value = WelmeToDataExchangeDalService.GetSettings()
            };
        }

        private class Harvest
        {
            public Guid Id { get; set; }
            public Guid UnitId { get; set; }
        }
    }
}
