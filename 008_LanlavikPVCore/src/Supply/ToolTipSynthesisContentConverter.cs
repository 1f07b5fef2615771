/*
 * Turns the item bound to a tooltip into a synthesis control that shows the details of one supply:
 * a phyto, seed, fertilizer or other supply. Convert inspects values[0], and its runtime type
 * decides where the supply id and category are read from and whether referential or local data is
 * queried. For actions it also gathers the target, the treatment kind and the crop ids. These
 * values flow into DisplaySupply, which picks one loader per category. Each loader asks the
 * matching input service for the entity, wraps it in a fresh input module and makes that module's
 * first view the control's DataContext. When only a variety matches a name, InitSeed builds a
 * transient seed so the tooltip can still show seed details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using ComponentModel = Lanlavik.ComponentModel;
using SeedEntity = Lanlavik.PV.Common.Supply.Seed.Seed;
using OtherSupplyEntity = Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply;
using FertilizerEntity = Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer;
using PhytoEntity = Lanlavik.PV.Common.Supply.Phyto.Phyto;
using Lanlavik.Windows.Themes;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Used to display synthesis of the productive input in tooltip
    /// </summary>
    public class ToolTipSynthesisContentConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the EntityView or its updating entity into the display
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // These defaults apply when values[0] matches no branch. An empty id with category
            // None makes DisplaySupply do nothing, so Convert returns an empty control with only
            // its font set.
            Guid supplyId = Guid.Empty;
            SupplyCategories supplyCategory = SupplyCategories.None;
            SeedEntity seed = null;
            // Created before the branches so the seed branches can set its DataContext before
            // DisplaySupply runs. A later successful load in DisplaySupply replaces that context.
            SynthesisControl.SynthesisControl synthesisControl = new SynthesisControl.SynthesisControl();
            Guid? targetId = null;
            // Starts as an empty set rather than null, so DisplayPhyto always hands a set to the
            // phyto view, even for sources that have no plot or crop.
            HashSet<Guid> cropIds = new HashSet<Guid>();
            Guid? treatmentKindId = null;
            bool isFromReferential = false;

            // Action
            if (values[0] is ActionSupplyView)
            {
                ActionSupplyView actionSupplyView = (ActionSupplyView)values[0];
                supplyId = actionSupplyView.ProdFactId;
                // A view without a current supply gets category None, which later skips loading
                // entirely.
                supplyCategory = actionSupplyView.CurrentSupply?.SupplyCategory ?? SupplyCategories.None;
                if (actionSupplyView.Module is Action.InputActionModule)
                {
                    // Collects the crop of every plot of the action currently being edited, and
                    // duplicates collapse into one entry: plots on crops A, A and B give {A, B}.
                    // When the module is not an InputActionModule, the set stays empty.
                    cropIds = new HashSet<Guid>(((Action.InputActionModule)actionSupplyView.Module).CurrentItems.CurrentItem.ActionPlots.Select(item => item.CropId).Distinct());
                }
                targetId = actionSupplyView.TargetId;
                treatmentKindId = actionSupplyView.TreatmentKindId;
            }
            // Support
            else if (values[0] is ActionSupportSupplyView)
            {
                ActionSupportSupplyView actionSupportSupplyView = (ActionSupportSupplyView)values[0];
                // Target and treatment kind come from the parent action supply when one is found;
                // otherwise both stay null. The crop always comes from the support's own current
                // plot, when it has one.
                ActionSupplyView actionSupply = actionSupportSupplyView.GetActionSupplyView();
                if (actionSupply != null)
                {
                    targetId = actionSupply.TargetId;
                    treatmentKindId = actionSupply.TreatmentKindId;
                }
                if (actionSupportSupplyView.CurrentPlot != null)
                {
                    cropIds.Add(actionSupportSupplyView.CurrentPlot.CropId);
                }
                supplyId = actionSupportSupplyView.ProdFactId;
                supplyCategory = actionSupportSupplyView.CurrentSupply?.SupplyCategory ?? SupplyCategories.None;
            }
            else if (values[0] is LookupSupplyView)
            {
                LookupSupplyView selectedItem = (LookupSupplyView)values[0];
                supplyId = selectedItem.Id;
                supplyCategory = selectedItem.SupplyCategory;

                // Check if selected supply is from referential
                if (selectedItem.IsReferential != 0)
                {
                    isFromReferential = true;
                }

                // When no supplyId is find, we can try to get variety by the Name as VarietyHarvestId from LookupSupplyView correspond to the Id of LookupVariety
                LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter
                {
                    LoadingLevel = LoadingLevel.Values,
                    FilterValue = selectedItem.Name,
                    DataKinds = DataKinds.Referential,
                };
                // The variety filter is built for every lookup item but is used only for
                // referential seeds, which are matched to a referential variety by the item's
                // name. When several varieties match, the first one is taken.
                if (supplyCategory == SupplyCategories.Seed && isFromReferential)
                {
                    LookupVariety lookupVariety = selectedItem.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(lookupVarietyFilter).Value?.FirstOrDefault();
                    if (lookupVariety is not null)
                    {
                        seed = InitSeed(lookupVariety);
                        // Initializing SeedView
                        InputSeedModule seedModule = new InputSeedModule();
                        seedModule.CurrentItems.LoadEntities(new List<SeedEntity> { seed });
                        // This variety-based view is only a fallback. DisplaySupply still runs
                        // with the Seed category, and if DisplaySeed finds a referential seed with
                        // this id, that seed's view replaces this DataContext; if it finds none,
                        // this view stays.
                        synthesisControl.DataContext = seedModule.CurrentItems[0];
                    }
                }
            }
            // ProductiveInput
            else if (values[0] is EntityViewBase<LookupSupply>)
            {
                // Product-input entity views are always treated as referential, so their supply is
                // loaded from referential data.
                isFromReferential = true;
                EntityViewBase<LookupSupply> entityView = (EntityViewBase<LookupSupply>)values[0];
                supplyId = entityView.UpdatingEntity.Id;
                supplyCategory = entityView.UpdatingEntity.SupplyCategory;
            }
            // LookupSupply createUpdateView
            else if (values[0] is EntityViewBase<ValueEntity<string>>)
            {
                EntityViewBase<ValueEntity<string>> createUpdateViewValue = values[0] as EntityViewBase<ValueEntity<string>>;
                string name = createUpdateViewValue.Entity.Value;
                LookupSupplyDataProvider lookupSupplyDataProvider = createUpdateViewValue.Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                var lookupSupplyFilter = new LookupSupplyFilter
                {
                    LoadingLevel = LoadingLevel.Identity,
                    FilterValue = name,
                };
                // The Identity loading level is enough here because only the id and category of
                // the match are read. DisplaySupply loads the full entity afterwards.
                LookupSupply lookupSupply = lookupSupplyDataProvider.GetEntity(lookupSupplyFilter);
                if (lookupSupply is not null)
                {
                    supplyId = lookupSupply.Id;
                    supplyCategory = lookupSupply.SupplyCategory;
                    isFromReferential = true;
                }
                else
                {
                    // When no supplyId is find, we can try to get variety by the Name as VarietyHarvestId from LookupSupplyView correspond to the Id of LookupVariety
                    BusinessResult<LookupVariety> businessResult = LookupVarietyCropModule.GetVarietyFromNameBotSpecies(
                        createUpdateViewValue.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description), 
                        name, 
                        DataKinds.Local | DataKinds.Referential 
                        );
                    // No supply carries this name, so a variety is searched by name in both local
                    // and referential data. The result is handed to the view before its value is
                    // read.
                    createUpdateViewValue.CheckBusinessResult(businessResult);
                    if (businessResult is not null && businessResult.Value is not null)
                    {
                        // The category stays None in this branch, so DisplaySupply loads nothing.
                        // The variety-based seed view built below is what the tooltip shows.
                        supplyId = businessResult.Value.Id;
                        seed = InitSeed(businessResult.Value);
                        // Initializing SeedView
                        InputSeedModule seedModule = new InputSeedModule();
                        seedModule.CurrentItems.LoadEntities(new List<SeedEntity> { seed });
                        synthesisControl.DataContext = seedModule.CurrentItems[0];
                    }
                }
            }
            // Average livestock fertilizer view
            else if (values[0] is AverageLivestockFertilizerView)
            {
                AverageLivestockFertilizerView applicationCompanyFertilizerView = values[0] as AverageLivestockFertilizerView;
                // Average livestock fertilizers are always looked up in local data by their
                // fertilizer id.
                supplyCategory = SupplyCategories.Fertilizer;
                isFromReferential = false;
                supplyId = applicationCompanyFertilizerView.FertilizerId;
            }

            // Runs after every branch. With category None nothing is loaded and any DataContext
            // set above is kept.
            DisplaySupply(supplyId, supplyCategory, synthesisControl, targetId, cropIds, treatmentKindId, isFromReferential);

            // Item toolTip
            synthesisControl.FontFamily = FontHelper.ApplicationFont;
            // The theme resource must hold a double, otherwise this cast throws.
            synthesisControl.FontSize = (double)ThemeHelper.FindResource("FontSize1");

            return synthesisControl;
        }

        /// <summary>
        /// Get information, from the database service, for the requested product from product type and product id.
        /// Then, initializes the view and load it to the corresponding synthesis control window.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="supplyCategory"></param>
        /// <param name="synthesisControl"></param>
        private static void DisplaySupply(Guid supplyId, SupplyCategories supplyCategory, SynthesisControl.SynthesisControl synthesisControl, Guid? targetId, HashSet<Guid> cropIds, Guid? treatmentKindId, bool isFromReferential)
        {
            // Any category other than these four, such as None, falls through and leaves the
            // control unchanged.
            switch (supplyCategory)
            {
                case SupplyCategories.Phyto:
                    DisplayPhyto(supplyId, targetId, cropIds, treatmentKindId, isFromReferential, synthesisControl);
                    break;
                case SupplyCategories.Seed:
                    DisplaySeed(supplyId, isFromReferential, synthesisControl);
                    break;
                case SupplyCategories.Fertilizer:
                    DisplayFertilizer(supplyId, isFromReferential, synthesisControl);
                    break;
                case SupplyCategories.Other:
                    DisplayOtherSupply(supplyId, isFromReferential, synthesisControl);
                    break;
            }
        }

        #region Initialize Supply

        /// <summary>
        /// Initialize a new Seed from intVariety
        /// </summary>
        /// <param name="variety"></param>
        /// <returns></returns>
        private static SeedEntity InitSeed(LookupVariety variety)
        {
            // Builds an unsaved seed in memory purely for display. Only the description, species
            // and variety fields are filled, and the variety id is used both as the referential
            // supply id and as the harvest variety id.
            SeedEntity newSeed = new SeedEntity();

            newSeed.SupplyDescription = new SupplyDescription();

            // variety.BotanicalSpecies must not be null, because its supply kind id and unit id
            // are read below.
            newSeed.BotanicalSpecies = variety.BotanicalSpecies;
            newSeed.SupplyDescription.Code = variety.Code;
            newSeed.SupplyDescription.IsVisible = 1;
            newSeed.SupplyDescription.Name = variety.Name;
            newSeed.SupplyDescription.ReferentialSupplyId = variety.Id;
            newSeed.SupplyDescription.SupplyKindId = variety.BotanicalSpecies.SupplyKindId;
            newSeed.SupplyDescription.UnitId = variety.BotanicalSpecies.UnitId;
            newSeed.VarietyHarvestId = variety.Id;
            newSeed.VarietyName = variety.Name;

            return newSeed;
        }

        #endregion

        #region displaysupply

        /// <summary>
        /// Display a Supply Control.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="synthesisControl"></param>
        private static void DisplayOtherSupply(Guid supplyId, bool isFromReferential, SynthesisControl.SynthesisControl synthesisControl)
        {
            // Exactly one data kind is queried, either Referential or Local, chosen by
            // isFromReferential. All other-supply info levels are requested so the synthesis has
            // every detail to show.
            OtherSupplyFilter otherSupplyFilter = new OtherSupplyFilter
            {
                LoadingLevel = LoadingLevel.Labels,
                InfoLevels = OtherSupplyInfoLevels.All,
                Ids = new HashSet<Guid> { supplyId },
                DataKinds = isFromReferential ? DataKinds.Referential : DataKinds.Local,                
            };
            // A null result value or an empty list leaves the DataContext untouched, so the
            // tooltip shows an empty control instead of failing.
            OtherSupplyEntity otherSupply = ServiceProviderHelper<IInputOtherSupplyService>.Instance.LoadOtherSupplies(otherSupplyFilter).Value?.FirstOrDefault();
            if (otherSupply == null)
            {
                return;
            }
            // Loading the single entity into a new module produces the view that the synthesis
            // control binds to. Index 0 is the only item in the list.
            InputOtherSupplyModule otherSupplyModule = new InputOtherSupplyModule();
            otherSupplyModule.CurrentItems.LoadEntities(new List<OtherSupplyEntity> { otherSupply });
            synthesisControl.DataContext = otherSupplyModule.CurrentItems[0];
        }

        /// <summary>
        /// Display a Seed Synthesis Control.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="synthesisControl"></param>
        private static void DisplaySeed(Guid supplyId, bool isFromReferential, SynthesisControl.SynthesisControl synthesisControl)
        {
            // Unlike the other loaders, this one requests no extra info levels, only labels,
            // filtered by the single id and the chosen data kind.
            SeedFilter seedFilter = new SeedFilter
            {
                LoadingLevel = LoadingLevel.Labels,
                Ids = new HashSet<Guid> { supplyId },
                DataKinds = isFromReferential ? DataKinds.Referential : DataKinds.Local
            };

            SeedEntity seed = ServiceProviderHelper<IInputSeedService>.Instance.LoadSeeds(seedFilter).Value?.FirstOrDefault();
            if (seed == null)
            {
                // Returning here keeps any variety-based seed view that Convert already set as the
                // DataContext.
                return;
            }
            InputSeedModule seedModule = new InputSeedModule();
            seedModule.CurrentItems.LoadEntities(new List<SeedEntity> { seed });
            synthesisControl.DataContext = seedModule.CurrentItems[0];
        }

        /// <summary>
        /// Display a Fertilizer Synthesis Control.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="synthesisControl"></param>
        private static void DisplayFertilizer(Guid supplyId, bool isFromReferential, SynthesisControl.SynthesisControl synthesisControl)
        {
            FertilizerFilter fertilizerFilter = new FertilizerFilter
            {
                LoadingLevel = LoadingLevel.Labels,
                FertilizerInfoLevels = FertilizerInfoLevels.All,
                Ids = new HashSet<Guid> { supplyId },
                DataKinds = isFromReferential ? DataKinds.Referential : DataKinds.Local
            };
            // Same pattern as the other loaders: the first fertilizer returned is used, and a
            // missing one leaves the control unchanged.
            FertilizerEntity fertilizer = ServiceProviderHelper<IInputFertilizerService>.Instance.LoadFertilizers(fertilizerFilter).Value?.FirstOrDefault();
            if (fertilizer == null)
            {
                return;
            }
            InputFertilizerModule fertilizerModule = new InputFertilizerModule();
            fertilizerModule.CurrentItems.LoadEntities(new List<FertilizerEntity> { fertilizer });
            synthesisControl.DataContext = fertilizerModule.CurrentItems[0];
        }

        /// <summary>
        /// Display a Phyto Synthesis Control.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="synthesisControl"></param>
        private static void DisplayPhyto(Guid supplyId, Guid? targetId, HashSet<Guid> cropIds, Guid? treatmentKindId, bool isFromReferential, SynthesisControl.SynthesisControl synthesisControl)
        {
            PhytoInfoLevels loadingDependency = PhytoInfoLevels.All;
            PhytoEntity phyto = null;

            // Referential phytos are loaded by id from the national phyto source. Local phytos go
            // through a filter, and the first entry of the returned collection is used.
            if (isFromReferential)
            {
                phyto = ServiceProviderHelper<IInputPhytoService>.Instance.LoadPhytoFromNationalPhyto(supplyId, loadingDependency).Value;
            }
            else
            {
                PhytoFilter phytoFilter = new PhytoFilter
                {
                    Ids = new HashSet<Guid> { supplyId },
                    LoadingLevel = LoadingLevel.Labels,
                    PhytoInfoLevels = loadingDependency
                };
                BusinessResult<PhytoCollection> phytos = ServiceProviderHelper<IInputPhytoService>.Instance.LoadPhytos(phytoFilter);
                // A null collection and an empty collection both leave phyto null, which ends the
                // method below without touching the control.
                if (phytos.Value != null && phytos.Value.Count > 0)
                {
                    phyto = phytos.Value[0];
                }
            }
            if (phyto == null)
            {
                return;
            }
            UIListModule<PhytoEntity, Phyto.InputPhyto.PhytoView, UIListModuleManager> phytoModule = new InputPhytoModule();
            phytoModule.CurrentItems.LoadEntities(new List<PhytoEntity> { phyto });
            Phyto.InputPhyto.PhytoView phytoView = phytoModule.CurrentItems[0];
            // Only phyto views receive the context gathered in Convert: the target, the treatment
            // kind and the crop set. For lookup or product-input sources these stay null and
            // empty.
            phytoView.TargetId = targetId;
            phytoView.CropIds = cropIds;
            phytoView.TreatmentKindId = treatmentKindId;
            synthesisControl.DataContext = phytoView;
        }

        #endregion

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="targetTypes">The type to convert into</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="culture">The culture to use</param>
        /// <returns>The result of conversion</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Tooltip content is display-only, so any binding using this converter must be
            // one-way; a two-way binding would hit this exception.
            throw new NotSupportedException();
        }
    }
}
