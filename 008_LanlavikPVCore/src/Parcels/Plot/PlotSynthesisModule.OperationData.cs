using System;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotSynthesisModule : UIItemModule<Cockpit, CockpitView>, Lanlavik.PV.Core.UIEntityForm.IPVModule, Lanlavik.PV.Core.Map.UIMapForm.IMapModule
    {
        #region LoadOperationData

        /// <summary>
        /// Complète les années N-1 et N-2 avec les cultures et variétés de l'année N, puis les affecte à l'opération courante.
        /// </summary>
        private void CompleteAndSetOperationItemHarvestYears(OperationItemHarvestYear operationItemHarvestYearN, OperationItemHarvestYear operationItemHarvestYearNMinusOne, OperationItemHarvestYear operationItemHarvestYearNMinusTwo)
        {
            // Without year N there is nothing to copy into the earlier years, so those years are
            // neither completed nor assigned to the current operation.
            if (operationItemHarvestYearN is null)
            {
                return;
            }
            // The crop/surface list is rebuilt only when it is empty or when year N differs from
            // the harvest year of the previous load. Otherwise the entries from the earlier load
            // are kept as they are.
            if (CropsIdsAndSurface.Count == 0)
            {
                foreach (OperationItemCrop oic in operationItemHarvestYearN.OperationItemCrops)
                {
                    // The surface of a crop is the sum of its variety surfaces. For example,
                    // varieties of 2.5 and 1.5 give 4.
                    CropsIdsAndSurface.Add(oic.CropId, oic.OperationItemVarieties.Sum(item => item.Surface));
                }
            }
            else if(_plotFilterForLoading.OldHarvestYearId != operationItemHarvestYearN.HarvestYearId)
            {
                // Clearing first lets each crop of the new year N be added again.
                CropsIdsAndSurface.Clear();
                foreach (OperationItemCrop oic in operationItemHarvestYearN.OperationItemCrops)
                {
                    CropsIdsAndSurface.Add(oic.CropId, oic.OperationItemVarieties.Sum(item => item.Surface));
                }
            }

            // A missing earlier year becomes an empty year, so the completion below still has a
            // list to add crops to.
            if (operationItemHarvestYearNMinusOne is null)
            {
                operationItemHarvestYearNMinusOne = new OperationItemHarvestYear()
                {
                    OperationItemCrops = new System.Collections.Generic.List<OperationItemCrop>()
                };
            }
            if (operationItemHarvestYearNMinusTwo is null)
            {
                operationItemHarvestYearNMinusTwo = new OperationItemHarvestYear()
                {
                    OperationItemCrops = new System.Collections.Generic.List<OperationItemCrop>()
                };
            }
            OperationItemCrop oicNMinusOne = null;
            OperationItemCrop oicNMinusTwo = null;
            // After this loop, every crop and variety of N also exists in N-1 and N-2, possibly
            // with an empty kind list. The N versus N-1/N-2 comparisons rely on that.
            foreach (OperationItemCrop oic in operationItemHarvestYearN.OperationItemCrops)
            {
                // Crops are matched only by CropId, and the first match wins.
                oicNMinusOne = operationItemHarvestYearNMinusOne.OperationItemCrops.FirstOrDefault((OperationItemCrop crop) => crop.CropId == oic.CropId);
                // This lookup is independent of the N-1 one, so a crop can be missing in one
                // earlier year and present in the other.
                oicNMinusTwo = operationItemHarvestYearNMinusTwo.OperationItemCrops.FirstOrDefault((OperationItemCrop crop) => crop.CropId == oic.CropId);
                // Si la culture n'existe pas dans l'année N-1 on la crée et on l'ajoute à l'opération 
                if (oicNMinusOne is null)
                {
                    oicNMinusOne = new OperationItemCrop()
                    {
                        CropId = oic.CropId,
                        CropName = oic.CropName,
                        OperationItemVarieties = new System.Collections.Generic.List<OperationItemVariety>()
                    };
                    // The new crop is added to the earlier year's list, so the IndexOf lookups
                    // below always find it.
                    operationItemHarvestYearNMinusOne.OperationItemCrops.Add(oicNMinusOne);
                }
                // Si la culture n'existe pas dans l'année N-2 on la crée et on l'ajoute à l'opération 
                if (oicNMinusTwo is null)
                {
                    oicNMinusTwo = new OperationItemCrop()
                    {
                        CropId = oic.CropId,
                        CropName = oic.CropName,
                        OperationItemVarieties = new System.Collections.Generic.List<OperationItemVariety>()
                    };
                    // Same as for N-1: after this line oicNMinusTwo is always an element of the
                    // N-2 list.
                    operationItemHarvestYearNMinusTwo.OperationItemCrops.Add(oicNMinusTwo);
                }
                //On récupère chaque variété de la culture de N
                foreach (OperationItemVariety oiv in oic.OperationItemVarieties)
                {
                    //On vérifie si la variété n°oiv.VarietyId existe dans la culture équivalente pour N-1  
                    if (!operationItemHarvestYearNMinusOne.OperationItemCrops[operationItemHarvestYearNMinusOne.OperationItemCrops.IndexOf(oicNMinusOne)].OperationItemVarieties.Any((OperationItemVariety variety) => variety.VarietyId == oiv.VarietyId))
                    {
                        // Si elle n'existe pas on va l'ajouter à l'opération courante pour N-1 pour que les comparaisons
                        //de N et N-1 puissent être faites par la suite.
                        operationItemHarvestYearNMinusOne.OperationItemCrops[operationItemHarvestYearNMinusOne.OperationItemCrops.IndexOf(oicNMinusOne)].OperationItemVarieties.Add(new OperationItemVariety()
                        {
                            VarietyId = oiv.VarietyId,
                            VarietyName = oiv.VarietyName,
                            OperationItemKinds = new System.Collections.Generic.List<OperationItemKind>()
                        });
                    }
                    //Idem pour l'année N-2
                    if (!operationItemHarvestYearNMinusTwo.OperationItemCrops[operationItemHarvestYearNMinusTwo.OperationItemCrops.IndexOf(oicNMinusTwo)].OperationItemVarieties.Any((OperationItemVariety variety) => variety.VarietyId == oiv.VarietyId))
                    {
                        // The added variety copies only the id and the name from N. Its empty kind
                        // list means it carries no cost for that year.
                        operationItemHarvestYearNMinusTwo.OperationItemCrops[operationItemHarvestYearNMinusTwo.OperationItemCrops.IndexOf(oicNMinusTwo)].OperationItemVarieties.Add(new OperationItemVariety()
                        {
                            VarietyId = oiv.VarietyId,
                            VarietyName = oiv.VarietyName,
                            OperationItemKinds = new System.Collections.Generic.List<OperationItemKind>()
                        });
                    }
                }
            }

            // The three years are stored on the operation through SetValueWithoutEdit, including
            // the completed earlier years.
            CurrentItem.OperationItem.SetValueWithoutEdit(OperationItemView.OperationItemHarvestYearNProperty, operationItemHarvestYearN);
            CurrentItem.OperationItem.SetValueWithoutEdit(OperationItemView.OperationItemHarvestYearNMinusOneProperty, operationItemHarvestYearNMinusOne);
            CurrentItem.OperationItem.SetValueWithoutEdit(OperationItemView.OperationItemHarvestYearNMinusTwoProperty, operationItemHarvestYearNMinusTwo);
        }
        /// <remarks>
        /// Cette méthode est appelée lors du changement de la propriété OperationGroupingKind. Permet d'actualiser uniquement les données de l'opération, car le changement du groupage ne nécessite pas de recharger le graphique à entonnoir.
        /// </remarks>
        private void UpdateOperationItemData()
        {
            // Only the figures are recomputed from the data already held, for the current display,
            // amount and grouping settings. Nothing is reloaded from the server.
            CurrentItem?.OperationItem?.UpdateData(this.OperationDisplayedDataKind, this.AmountKind, this.OperationGroupingKind);
        }

        private void OperationGroupingKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemOfEntity<Cockpit>, PlotSynthesisModule, OperationGroupingKind> e)
        {
            // The detail is reset with nulls before the data is recomputed, so no detail built for
            // the old grouping stays shown.
            UpdateCurrentOperationItemDetail(null, null);
            UpdateOperationItemData();
        }

        /// <summary>
        /// Cette méthode permet de recalculer mais pas de charger les données de l'onglet opération à partir des données présentent dans le client (OperationItem.xoml) et en fonction des valeurs du bloc affichage, 
        /// ainsi mettre à jour les composants visuelles de l'onglet (Graphiques, tendances, icones, ...)
        /// </summary>
        /// <remarks>
        /// Cette méthode est appelée lorsque l'on actualise les valeurs de l'opération dans le bloc affichage.
        /// </remarks>
        private void ComputeOperationData()
        {
            this.UpdateOperationItemData();
            this.UpdateOperationChartsVisibility();
        }

        /// <summary>
        /// Méthode qui permet de charger la structure de l'opération à partir du serveur si les données n'ont jamais été chargées,
        /// ensuite met à jour les données de l'opération selon le bloc affichage.
        /// </summary>
        private void LoadOperationData()
        {
            // Once the flag is set, later calls skip the whole load, including the recompute and
            // the detail refresh.
            if (_isOperationDataLoaded)
            {
                return;
            }

            // The harvest years are loaded before the legend, because the legend trends read the
            // year N, N-1 and N-2 data.
            LoadOperationItemHarvestYear();
            LoadOperationItemLegend();
            ComputeOperationData();
            if (_needToRefreshDetailAfterReload)
            {
                // The detail is refreshed only when a refresh was requested for after the reload.
                CurrentItem?.OperationItem?.RefreshCurrentOperationItemDetail();
            }
        }

        /// <summary>
        /// Charge la légende de l'opération depuis le serveur, puis on calcule les trends (Légende que l'on affiche en haut de l'onglet opération)
        /// </summary>
        private void LoadOperationItemLegend()
        {
            BusinessResult businessResult = new BusinessResult();

            BusinessResult<System.Collections.Generic.List<OperationItemLegend>> operationItemLegend = ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadOperationItemLegend();
            businessResult.Merge(operationItemLegend);
            // On a failed result the legend is not replaced and its trends are not computed.
            if (!CheckBusinessResult(businessResult))
            {
                return;
            }
            System.Collections.Generic.List<OperationItemLegend> oilsResult = operationItemLegend.Value;
            CurrentItem.OperationItem.SetValueWithoutEdit(OperationItemView.OperationItemLegendsProperty, oilsResult);

            // A null selection gives the overall trends, computed across all crops and varieties.
            ComputeOperationItemLegendTrends(null);
        }

        /// <summary>
        /// Méthode qui est appelée à la fin de chaque recalcul de l'opération (ComputeOperationData) pour mettre à jour les tendances de la légende de l'opération
        /// </summary>
        private void ComputeOperationItemLegendTrends(System.Collections.Generic.Dictionary<object, Guid> operationKindViewAndIds)
        {
            // Trends are computed only when a legend is present. Otherwise the call does nothing.
            if (CurrentItem?.OperationItem?.OperationItemLegends == null)
            {
                return;
            }

            // Each legend entry is matched on OperationKindId. Each call recomputes both the cost
            // and the duration trends.
            foreach (OperationItemLegendView oilv in CurrentItem.OperationItem.OperationItemLegends)
            {
                //Coût:
                oilv.CostTrends = GetOperationCostTrends((int)oilv.OperationKindId, operationKindViewAndIds); // la valeur du coût réel (HT ou TTC) du type de matériel courant.
                oilv.DurationTrends = GetOperationDurationTrends((int)oilv.OperationKindId, operationKindViewAndIds); // la durée de l'opération du type de matériel courant.

                //S'il y a eu au moins un recalcul on remet cette valeur à faux.
                if (oilv.IsUpdateTrends)
                {
                    oilv.IsUpdateTrends = false;
                }
                else
                {
                    oilv.IsUpdateTrends = true;
                }
            }
        }

        /// <summary>
        /// Méthode qui permet de récupérer un dictionnaire avec les variations par rapport à l'année N-1 et N-2 pour la légende du bloc opération de l'année N.
        /// Avec comme clé une enum et en valeur le pourcentage de variation TTC/HT/Total
        /// </summary>
        /// <param name="operationKindId"></param>
        /// <returns></returns>
        private System.Collections.Generic.Dictionary<AmountKind, int?> GetOperationCostTrends(int operationKindId, System.Collections.Generic.Dictionary<object, Guid> operationKindViewAndIds)
        {
            // The type of the first key decides the level of the trend. A variety selection is
            // checked before a crop selection. A null or empty selection falls through to the
            // overall computation.
            if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(operationKindViewAndIds) && operationKindViewAndIds.Keys.FirstOrDefault() is OperationItemVarietyView)
            {
                return ComputeCostTrendsFromVariety(operationKindId, operationKindViewAndIds);
            }
            else if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(operationKindViewAndIds) && operationKindViewAndIds.Keys.FirstOrDefault() is OperationItemCropView)
            {
                return ComputeCostTrendsFromCrop(operationKindId, operationKindViewAndIds);
            }

            // This is also the path for keys that are neither variety nor crop views.
            return ComputeCostTrends(operationKindId);
        }

        /// <summary>
        /// Calcul de l'évolution [coût] par rapport au N-1 et N-2 pour le Total global (Aucun alternatif, variété ou culture de sélectionné)
        /// </summary>
        /// <param name="operationKindId"></param>
        private System.Collections.Generic.Dictionary<AmountKind, int?> ComputeCostTrends(int operationKindId)
        {
            System.Collections.Generic.Dictionary<AmountKind, int?> result = new System.Collections.Generic.Dictionary<AmountKind, int?>();
            GetCostsFromHarvestYearN(operationKindId, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN);
            GetCostsFromHarvestYearNMinusOne(operationKindId, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne);
            GetCostsFromHarvestYearMinusTwo(operationKindId, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo);
            // There is one entry per AmountKind value, so the dictionary covers every enum member.
            // Adding a member adds a trend for it.
            foreach (AmountKind amountKind in Enum.GetValues(typeof(AmountKind)))
            {
                // The reference for the trend is the sum of N-1 and N-2, not their average. For
                // example, costs of 120 in N, 100 in N-1 and 80 in N-2 are compared as 120 against
                // 180. Quantities and surfaces are summed in the same way.
                result.Add(amountKind, OperationItemHelper.ComputeTrend(amountKind, totalCostOperationKindN, totalQuantityOperationKindN, totalSurfaceOperationKindN, totalCostOperationKindNMinusOne + totalCostOperationKindNMinusTwo, totalQuantityOperationKindNMinusOne + totalQuantityOperationKindNMinusTwo, totalSurfaceOperationKindNMinusOne + totalSurfaceOperationKindNMinusTwo));
            }
            return result;
        }

        /// <summary>
        /// Récupération des coûts de l'onglet opération de l'année 
        /// </summary>
        /// <remarks>
        /// Cette méthode permet d'obtenir les couts, les qantités et les surfaces de la légende de l'onglet opération de l'année n-2 (année de récolte)
        /// </remarks>
        private void GetCostsFromHarvestYearMinusTwo(int operationKindId, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo)
        {
            // A missing year, kind or sub-kind list gives a cost of 0. The quantity and surface
            // are totals for the whole year, not for this operation kind.
            totalCostOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo?.Quantity ?? 0;
            totalSurfaceOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo?.Surface ?? 0;
        }

        /// <summary>
        /// Récupération des coûts de l'onglet opération de l'année précédente. 
        /// </summary>
        /// <remarks>
        /// Cette méthode permet d'obtenir les couts, les qantités et les surfaces de la légende de l'onglet opération de l'année n-1 (année de récolte)
        /// </remarks>
        private void GetCostsFromHarvestYearNMinusOne(int operationKindId, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne)
        {
            // The same rules as for N-2 apply: a missing year or kind gives 0.
            totalCostOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne?.Quantity ?? 0;
            totalSurfaceOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne?.Surface ?? 0;
        }

        /// <summary>
        /// Récupération des coûts de l'onglet opération pour l'année courante.
        /// </summary>
        /// <remarks>
        /// Cette méthode permet d'obtenir les couts, les qantités et les surfaces de la légende de l'onglet opération de l'année courante (année de récolte)
        /// </remarks>
        private void GetCostsFromHarvestYearN(int operationKindId, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN)
        {
            // The same rules apply for year N. Its values are compared against the summed N-1 and
            // N-2 values.
            totalCostOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN?.Quantity ?? 0;
            totalSurfaceOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN?.Surface ?? 0;
        }

        /// <summary>
        /// Calcul de l'évolution [coût] par rapport au N-1 et N-2 pour une carte 'crop'
        /// </summary>
        /// <param name="operationKindId"></param>
        /// <param name="operationKindViewAndIds"></param>
        private System.Collections.Generic.Dictionary<AmountKind, int?> ComputeCostTrendsFromCrop(int operationKindId, System.Collections.Generic.Dictionary<object, Guid> operationKindViewAndIds)
        {
            System.Collections.Generic.Dictionary<AmountKind, int?> result = new System.Collections.Generic.Dictionary<AmountKind, int?>();

            // The crop selection in operationKindViewAndIds restricts the costs, quantities and
            // surfaces to that crop for each year.
            GetCropCostsFromHarvestYearN(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN);
            GetCropCostsFromHarvestYearNMinusOne(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne);
            GetCropCostsFromHarvestYearNMinusTwo(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo);

            foreach (AmountKind amountKind in Enum.GetValues(typeof(AmountKind)))
            {
                // As for the overall trend, the crop's year N is compared with the sum of its N-1
                // and N-2 values, and one entry is produced per AmountKind.
                result.Add(amountKind, OperationItemHelper.ComputeTrend(amountKind, totalCostOperationKindN, totalQuantityOperationKindN, totalSurfaceOperationKindN, totalCostOperationKindNMinusOne + totalCostOperationKindNMinusTwo, totalQuantityOperationKindNMinusOne + totalQuantityOperationKindNMinusTwo, totalSurfaceOperationKindNMinusOne + totalSurfaceOperationKindNMinusTwo));
            }
            return result;
        }
        #endregion
    }
}
