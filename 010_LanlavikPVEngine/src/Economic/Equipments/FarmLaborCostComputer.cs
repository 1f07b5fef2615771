using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Economic.Margin.Loader;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    public static class FarmLaborCostComputer
    {
        /// <summary>
        /// Calcul les couts de main d'oeuvres
        /// </summary>
        /// <param name="maintenance">Objet d'équipement</param>
        /// <param name="repartitions">Repartitions</param>
        /// <param name="thirdPrices">Prix des couts de main d'oeuvres</param>
        public static FarmLaborCost Compute(EquipmentMaintenance maintenance, EquipmentRepartitions repartitions, ThirdPrices thirdPrices)
        {
            // All dictionaries start empty so callers never meet a null collection.
            FarmLaborCost cost = new()
            {
                EquipmentMaintenanceId = maintenance.Id,
                TotalCost = 0,
                CostByFarmLabor = [],     // Coût en main d'oeuvre d'un actionovel
                CostByFarm = [],          // Coûts en main d'oeuvre d'un équipement pour une ferme
                DurationByFarm = [],      // Durée d'une l'intervention d'un équipement par ferme 
                FarmFarmLaborDurations = [],
                FarmFarmLaborCosts = []
            };

            var farmIds = repartitions.GetFarmIds(maintenance.FarmGroupId);
            // With no farms for the group, each labour still gets a 0 entry and TotalCost stays 0.
            if (farmIds != null)
            {
                foreach (var farmId in farmIds)
                {
                    // Every farm is seeded with 0 so the += below finds its key. A duplicate farm
                    // id would throw here.
                    cost.CostByFarm.Add(farmId, 0);
                    cost.DurationByFarm.Add(farmId, 0);
                }
            }

            foreach (var fl in maintenance.FarmLabors)
            {
                // Dictionary.Add throws if FarmLabors holds the same FarmLaborId twice.
                cost.CostByFarmLabor.Add(fl.FarmLaborId, 0);

                if (farmIds != null)
                {
                    foreach (var farmId in farmIds)
                    {
                        decimal itemFarmLaborCost = 0;

                        decimal itemFarmLaborDuration;

                        // A farm with no split for this equipment and crop year gets 0 from
                        // GetValueOrDefault, so its cost and duration are 0, but its keys are
                        // still added below.
                        var rp = repartitions.Get(farmId, maintenance.EquipmentId, maintenance.HarvestYearId); // Pourcentage

                        // Coût en main d'oeuvre d'un actionovel
                        var prices = thirdPrices.Get(fl.FarmLaborId);
                        if (prices != null)
                        {
                            // The price is picked by the maintenance starting date only. With no
                            // interval covering that date, the cost stays 0 while the duration is
                            // still counted.
                            var interval = prices.Get(maintenance.StartingDate);
                            if (interval != null)
                                itemFarmLaborCost = rp.GetValueOrDefault() * fl.Duration.GetValueOrDefault() * interval.Price;
                        }

                        cost.TotalCost += itemFarmLaborCost;
                        cost.CostByFarmLabor[fl.FarmLaborId] += itemFarmLaborCost;
                        cost.CostByFarm[farmId] += itemFarmLaborCost;

                        // Durée d'une l'intervention d'un équipement par main d'oeuvre
                        itemFarmLaborDuration = rp.GetValueOrDefault() * fl.Duration.GetValueOrDefault();
                        cost.DurationByFarm[farmId] += itemFarmLaborDuration;


                        // Coût en main d'oeuvre d'un équipement pour une main d'oeuvre / une ferme 
                        var key = new Tuple<Guid, Guid>(farmId, fl.FarmLaborId);

                        // The (farm, labour) key is unique only while farmIds and FarmLabors hold
                        // no duplicates. Otherwise Add throws.
                        cost.FarmFarmLaborCosts.Add(key, itemFarmLaborCost);
                        cost.FarmFarmLaborDurations.Add(key, itemFarmLaborDuration);
                    }
                }
            }

            return cost;
        }
    }

    // Coût engendré par un équipement par ferme et par main d'oeuvre
    // - Calculer le coût de la main d'oeuvre
    // --- Prix HT / heure, trouver le prix entre les dates de départ et de fin de l'intervention de l'équipement 
    // --- Prix HT * Durée cochée de l'intervention de l'équipement
    // On doit avoir un coût / équipement/ main d'oeuvre et par ferme. On fait la somme pour l'équipement.
    public class FarmLaborCost
    {
        public Guid EquipmentMaintenanceId { get; set; }
        public decimal TotalCost { get; set; }
        public Dictionary<Guid, decimal> CostByFarmLabor { get; set; }   // Coût en main d'oeuvre d'un actionovel
        public Dictionary<Guid, decimal> CostByFarm { get; set; }        // Coûts en main d'oeuvre d'un équipement pour une ferme
        public Dictionary<Guid, decimal> DurationByFarm { get; set; }    // Durée d'une l'intervention d'un équipement par ferme 

        public Dictionary<Tuple<Guid, Guid>, decimal> FarmFarmLaborCosts { get; set; }         // Coût en main d'oeuvre d'un équipement pour une main d'oeuvre / une ferme 
        public Dictionary<Tuple<Guid, Guid>, decimal> FarmFarmLaborDurations { get; set; }     // Durée sur une main d'oeuvre par ferme 
    }
}
