/*
 * Supports editing of one fertilizer supply in the module. It builds the partial entity and the
 * info-level flags used to save only the sections that changed. It prepares a newly added item
 * from footer notifier arguments and records which existing fertilizers need their fertilization
 * plans recomputed. It also chooses the stock and price ribbon button look from two rights checks.
 * ManageUpdateFertiData fills FertilizerIdsWithFertiChange, and UpdateFertiData later sends those
 * ids to FertilizingManager in one call. NewFertilizer sets _supplyKinds, _farmGroupIdsToDisplay,
 * _lockSupplyKind and _lockSupplyFarmGroup, which other members of the module share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.Fertilizer {
    public partial class InputFertilizerModule : PVModule<global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, global::Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerView> {
        /// <summary>
        /// Unit filter settings held as flag combinations: volume, mass or number units, units used
        /// by the mission book or other supply, and entity-only visibility.
        /// </summary>
        private static global::Lanlavik.PV.Common.List.Unit.UnitKinds _unitKinds = (global::Lanlavik.PV.Common.List.Unit.UnitKinds.Volume | global::Lanlavik.PV.Common.List.Unit.UnitKinds.Mass | global::Lanlavik.PV.Common.List.Unit.UnitKinds.Number);

        private static global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds _unitUsageKinds = (global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds.MissionBook | global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds.OtherSupply);

        private static global::Lanlavik.PV.Common.List.Unit.UnitVisibilityKind _unitVisibility = global::Lanlavik.PV.Common.List.Unit.UnitVisibilityKind.OnlyEntity;

        /// <summary>
        /// Static descriptors behind the view properties of the same names;
        /// UpdateButtonStockPriceSupply writes the icon and both header values.
        /// </summary>
        public static readonly ViewValueProperty<InputFertilizerModule, bool> IsSenderReadOnlyProperty =
            new ViewValueProperty<InputFertilizerModule, bool>("IsSenderReadOnly");

        public static readonly ViewValueProperty<InputFertilizerModule, ImageSource> IconeButtonStockPriceSupplyProperty =
            new ViewValueProperty<InputFertilizerModule, ImageSource>("IconeButtonStockPriceSupply");

        public static readonly ViewValueProperty<InputFertilizerModule, String> HeaderButtonStockPriceSupplyProperty =
            new ViewValueProperty<InputFertilizerModule, String>("HeaderButtonStockPriceSupply");

        public static readonly ViewValueProperty<InputFertilizerModule, String> HeaderGroupStockPriceSupplyProperty =
            new ViewValueProperty<InputFertilizerModule, String>("HeaderGroupStockPriceSupply");

        /// <summary>
        /// Calculates the level of the information that has been modified, that need to be saved
        /// </summary>
        /// <param name="fertilizerView">Fertilizer to save</param>
        /// <returns>Information levels list</returns>
        private static FertilizerInfoLevels CalculateInfoLevels(FertilizerView fertilizerView) {
            ParameterHelper.CheckNullParameter(fertilizerView, "fertilizerView");
            // Starts from the zero enum value, and each modified section ORs in its own flag, so
            // several levels can build up. A null section counts as unmodified through "?? false".
            // For example, a changed CuadernoInfo plus a changed ToxicityDescription gives Default
            // | Toxicity.
            FertilizerInfoLevels infoLevels = new FertilizerInfoLevels();
            if ((fertilizerView.Description?.IsModified ?? false) || (fertilizerView.CuadernoInfo?.IsModified ?? false))
                infoLevels |= global::Lanlavik.PV.Common.Supply.Fertilizer.FertilizerInfoLevels.Default;
            if (fertilizerView.SupplyDescription?.IsModified ?? false)
                infoLevels |= global::Lanlavik.PV.Common.Supply.Fertilizer.FertilizerInfoLevels.AllStandardInfo;
            if (fertilizerView.ComponentDataSets?.IsModified ?? false)
                infoLevels |= global::Lanlavik.PV.Common.Supply.Fertilizer.FertilizerInfoLevels.ComponentDataSets;
            if (fertilizerView.RiskAndSafetyPhrasesDescription?.IsModified ?? false)
                infoLevels |= global::Lanlavik.PV.Common.Supply.Fertilizer.FertilizerInfoLevels.RiskAndSafetyPhrases;
            if (fertilizerView.ToxicityDescription?.IsModified ?? false)
                infoLevels |= global::Lanlavik.PV.Common.Supply.Fertilizer.FertilizerInfoLevels.Toxicity;
            return infoLevels;
        }

        /// <summary>
        /// Calculates the entity to save from a given view
        /// </summary>
        /// <param name="fertilizerView">Fertilizer view to save</param>
        /// <returns>Fertilizer entity containing the modified information belonging to the input view</returns>
        private static global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer CalculateUpdatingFertilizer(FertilizerView fertilizerView) {
            ParameterHelper.CheckNullParameter(fertilizerView, "fertilizerView");

            // Only Id is copied up front and every section starts null, so the returned entity
            // carries just the sections filled in below. CuadernoInfo is not set here and keeps
            // its default until the next block.
            global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer updatingFertilizer = new global::Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer {
                Id = fertilizerView.Id,
                Description = null,
                SupplyDescription = null,
                ComponentDataSets = null,
                RiskAndSafetyPhrasesDescription = null,
                ToxicityDescription = null
            };
            // A change to the description, the supply description or CuadernoInfo copies all four
            // of these sections from the view's entity together, including ComponentDataSets. This
            // grouping differs from CalculateInfoLevels, where SupplyDescription maps to its own
            // AllStandardInfo flag.
            if ((fertilizerView.Description?.IsModified ?? false) ||
                 (fertilizerView.SupplyDescription?.IsModified ?? false) ||
                 (fertilizerView.CuadernoInfo?.IsModified ?? false)) {
                updatingFertilizer.Description = fertilizerView.Entity.Description;
                updatingFertilizer.SupplyDescription = fertilizerView.Entity.SupplyDescription;
                updatingFertilizer.ComponentDataSets = fertilizerView.Entity.ComponentDataSets;
                updatingFertilizer.CuadernoInfo = fertilizerView.Entity.CuadernoInfo;
            }
            // A component change also brings the description and supply description, but not
            // CuadernoInfo, which stays as the previous block left it.
            if (fertilizerView.ComponentDataSets?.IsModified ?? false) {
                updatingFertilizer.ComponentDataSets = fertilizerView.Entity.ComponentDataSets;
                updatingFertilizer.Description = fertilizerView.Entity.Description;
                updatingFertilizer.SupplyDescription = fertilizerView.Entity.SupplyDescription;
            }
            // Risk phrases and toxicity are independent. For example, when only toxicity is
            // modified, the result holds Id and ToxicityDescription and every other section stays
            // null.
            if (fertilizerView.RiskAndSafetyPhrasesDescription?.IsModified ?? false)
                updatingFertilizer.RiskAndSafetyPhrasesDescription = fertilizerView.Entity.RiskAndSafetyPhrasesDescription;
            if (fertilizerView.ToxicityDescription?.IsModified ?? false)
                updatingFertilizer.ToxicityDescription = fertilizerView.Entity.ToxicityDescription;

            return updatingFertilizer;
        }

        internal void NewFertilizer(SupplyFooterNotifierEventArgs eventArgs) {
            // The kinds are stored only when they are not None and belong to exactly one master
            // supply category. This happens before CurrentItems.Add() so the values are already
            // set when the item is added.
            if (eventArgs.SupplyKinds != SupplyKinds.None && eventArgs.SupplyKinds.MasterEnumValuesOf<global::Lanlavik.PV.Common.Supply.SupplyCategories, global::Lanlavik.PV.Common.SupplyKinds>().Count == 1) {
                _supplyKinds = eventArgs.SupplyKinds;
                _farmGroupIdsToDisplay = eventArgs.FarmGroupIds;
            }

            // The lines below edit CurrentItems.CurrentItem and rely on it being the item just
            // added.
            CurrentItems.Add();

            if (eventArgs.SupplyKinds != SupplyKinds.None && eventArgs.SupplyKinds.MasterEnumValuesOf<global::Lanlavik.PV.Common.Supply.SupplyCategories, global::Lanlavik.PV.Common.SupplyKinds>().Count == 1) {
                // When exactly one kind is given, the supply kind is locked and written to the
                // item; when several kinds are given, it stays unlocked. BeginEdit is called only
                // when no edit is open, so an open edit is not restarted.
                if (eventArgs.SupplyKinds.CountValuesOf<global::Lanlavik.PV.Common.SupplyKinds>() == 1) {
                    _lockSupplyKind = true;
                    if (!CurrentItems.CurrentItem.SupplyDescription.IsEditing) {
                        CurrentItems.CurrentItem.SupplyDescription.BeginEdit();
                    }
                    //( it can be multi-valued enum
                    //( apply value only if it's a single value enum
                    //( Ex: I choose "Tous fertiliseurs" that correspond to OrganicIntake|FertilizerIntorduction|SoilAmendement
                    CurrentItems.CurrentItem.SupplyDescription.SupplyKindId = int.Parse(eventArgs.SupplyKinds.GetDataValue<SupplyKinds>());
                } else {
                    _lockSupplyKind = false;
                }
            }
            // When no current farm group is given, the farm group is locked and the item's
            // FarmGroupId is cleared.
            if (eventArgs.CurrentFarmGroupId == null) {
                _lockSupplyFarmGroup = true;
                if (!CurrentItems.CurrentItem.Description.IsEditing) {
                    CurrentItems.CurrentItem.Description.BeginEdit();
                }
                CurrentItems.CurrentItem.Description.FarmGroupId = null;
            }
            if (!GuidHelper.IsNullOrEmpty(eventArgs.DefaultFilter.HarvestYearId)) {
                // Utilisé quand on ajoute un intrant depuis la carte d'une parcelle. 
                // Ce qui permet alors d'initialiser le plan de fumure sur l'année de rotation
                // sélectionnée dans la carte
                if (!CurrentItems.CurrentItem.IsEditing) {
                    // The edit is opened on the item itself because CurrentHarvestYearId belongs
                    // to the item, not to one of its descriptions.
                    CurrentItems.CurrentItem.BeginEdit();
                }
                CurrentItems.CurrentItem.CurrentHarvestYearId = eventArgs.DefaultFilter.HarvestYearId;
            }
        }

        /// <summary>
        ///  Gestion de la mise à jour des plans de fumure : liste des intrants en attente de mise à jour
        /// </summary>
        private void ManageUpdateFertiData() {
            // Il s'agit d'une modification d'intrant.
            // On mémorise uniquement l'intrant dont on veut mettre à jour les plans de fumures.
            if (!CurrentItems.CurrentItem.IsAdding &&
                    FertilizingManager.CanManageUpdateFertiData(Concept.Supply) &&
                    (!CurrentItems.CurrentItem.Id.IsNullOrEmpty())) {
                // The id is recorded only when the item is not being added, the fertilizing
                // manager allows the update for the Supply concept, and the id is not empty. It
                // waits here until UpdateFertiData sends it.
                FertilizerIdsWithFertiChange.Add(CurrentItems.CurrentItem.Id);
            }
        }

        public void UpdateFertiData() {
            // ne traiter que les intrants qui sont modifiés, sinon pas la peine 
            if (FertilizerIdsWithFertiChange.Any()) {
                // All recorded ids go out in one request as a list copy, with IsSyncContext set to
                // false. Violations collected in businessResult are then handled by
                // CheckBusinessResult.
                UpdateFertiDataParams fertiDataParams = new UpdateFertiDataParams();
                fertiDataParams.FertilizerIds = FertilizerIdsWithFertiChange.ToList();
                fertiDataParams.IsSyncContext = false;

                BusinessResult businessResult = new BusinessResult();
                FertilizingManager.UpdateFertiData(fertiDataParams, true, businessResult);
                CheckBusinessResult(businessResult);
            }
        }

        private void UpdateButtonStockPriceSupply() {
            //Initialisation
            IconeButtonStockPriceSupply = (ImageSource)Application.Current.FindResource("IconeStockAppro");
            HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockSupply");
            HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.Stocks");

            string rightId;

            // On recupère le droit sur la gestion des Stocks & Prix Appro(Droit Stock et Prix)
            rightId = "10245";
            // rightId is reused for both checks. The stock and price result takes precedence: the
            // purchase-rate result only matters when the first check returns true.
            bool rightStockPriceSupply = Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, rightId);

            // On recupère le droit sur la gestion Tarif Achat
            rightId = "143";
            bool rightPurchaseRate = Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, rightId);

            if (!rightStockPriceSupply) {
                // The first check returned false, so the stock-and-price icon and headers replace
                // the defaults.
                IconeButtonStockPriceSupply = (ImageSource)Application.Current.FindResource("IconePrixStockAppro");
                HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockPriceSupply");
                HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");

            } else if (!rightPurchaseRate) {
                //Seul le droit sur le Tarif d'achat est donné
                IconeButtonStockPriceSupply = (ImageSource)Application.Current.FindResource("IconeTarif");
                // The first check returned true and the second returned false, so the
                // purchase-rate look is shown, under the same group header as the stock-and-price
                // case.
                HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.SupplyPrice");
                HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
            }
        }
    }
}
