/*
 * Configures each lookup that the plot input module opens by filling the lookup's parameters from
 * the plot being edited, the default filter settings and the user's function rights. Each overload
 * of InputPlotModule_Initialize handles the initialize event for one lookup filter type. They read
 * the current plot from CurrentItems (or from CurrentPlots, cast to PlotView), take the harvest
 * year from PlotFilter.DefaultFilterSettings, and pre-select the plot's current value through
 * SelectedKeys. Most handlers repeat one loading rule: typed filter text gives Secondary loading
 * with that text as FilterValue, and an opening from the view gives ModalSecondary. The unit
 * handler also sets module fields that flag which unit lookup is opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// IAE kind lookup, limited to the crop sheet and to visible entries. It pre-selects the
        /// plot's PAC IAE kind and picks one of three loading levels: typed text gives Secondary,
        /// the View trigger gives ModalSecondary, and any other trigger with a known kind gives
        /// Tertiary.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIAEKindFilter> e)
        {
            e.Params.SIEKindSheet = SIEKindSheet.Crop;
            e.Params.ShowVisible = true;
            e.Params.ShowHidden = false;
            // The null-conditional chain gives null when there is no current plot or no PAC
            // record, so nothing is pre-selected.
            int? iaeKindId = CurrentItems?.CurrentItem?.PlotPAC?.IAEKindId;

            if (iaeKindId != null)
            {
                e.Params.SelectedKeys = new HashSet<int> { iaeKindId.Value };
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                }
                else
                {
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotPAC != null)
                    {
                        if (CurrentItems.CurrentItem.PlotPAC.IAEKindId != null)
                        {
                            // Tertiary loading fetches only the listed ids. For example, IAEKindId
                            // 7 gives IdsToLoad {7}, so only the plot's own kind is loaded to show
                            // its label. With no current plot, no PAC record or no kind, the
                            // loading level is left untouched.
                            e.Params.LoadingLevel = LoadingLevel.Tertiary;
                            e.Params.IdsToLoad = new HashSet<int> { (int)CurrentItems.CurrentItem.PlotPAC.IAEKindId };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PAC specification lookup. It is filtered by the default harvest year and, when the plot
        /// has a PAC crop, by that crop's specification category and kind.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACSpecificationFilter> e)
        {
            LookupPACCrop currentPACCrop = null;

            // The result is dereferenced without a null check, so the default filter's harvest
            // year id must resolve to an entity.
            var currentHarvestYear = LookupHarvestYearDataProvider.GetEntity(PlotFilter.DefaultFilterSettings.HarvestYearId);

            e.Params.HarvestYear = currentHarvestYear.YearId;

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotPAC != null)
            {
                if (CurrentItems.CurrentItem.PlotPAC.PACCropId.HasValue)
                {
                    currentPACCrop = LookupPACCropDataProvider.GetEntity(CurrentItems.CurrentItem.PlotPAC.PACCropId.Value);
                }
            }

            // currentPACCrop stays null when there is no plot, no PAC record, no PACCropId, or no
            // entity from the provider. In that case only the harvest year restricts the list and
            // nothing is pre-selected.
            if (currentPACCrop != null)
            {
                e.Params.PACSpecificationCategory = currentPACCrop.PACSpecificationCategory;
                e.Params.PACSpecificationKindId = currentPACCrop.PACSpecificationKindId;
                
                if (CurrentItems.CurrentItem != null)
                {
                    // PlotPAC cannot be null here, because currentPACCrop can only be set inside
                    // the PlotPAC null check above.
                    if (CurrentItems.CurrentItem.PlotPAC.PACSpecificationId != null)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>
                        {
                            CurrentItems.CurrentItem.PlotPAC.PACSpecificationId.Value
                        };
                    }
                }
            }

            // Unlike the IAE kind handler, there is no Tertiary case, so any other trigger keeps
            // the default loading level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                }
            }
        }

        /// <summary>
        /// Lookup of plots whose PAC specification can be associated with this one. It leaves out
        /// the edited plot itself and, when the plot belongs to an islet, restricts the list to
        /// that islet.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACAssociatedPlotSpecificationFilter> e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                e.Params.ExcludedPlotIds = new HashSet<Guid> { CurrentItems.CurrentItem.Id };

                if (CurrentItems.CurrentItem.PlotDescription != null)
                {
                    if (CurrentItems.CurrentItem.PlotDescription.IsletId.HasValue)
                    {
                        e.Params.IsletId = CurrentItems.CurrentItem.PlotDescription.IsletId.Value;
                    }
                }
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                }
            }
        }

        /// <summary>
        /// Variety lookup. It uses no botanical species override right, allows adding seed, and
        /// restricts to the crop chosen in the PlotCropView that raised the event.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {
            e.Params.BotanicalSpeciesOverrideRightType = RightType.None;
            e.Params.AddSeed = true;

            if (sender is PlotCropView)
            {
                // A null or Guid.Empty crop id skips the crop restriction entirely. The crop id,
                // species and CropRightType are set only when the provider returns the crop.
                if (((PlotCropView)sender).CropId != null && ((PlotCropView)sender).CropId != Guid.Empty)
                {
                    LookupCrop crop = LookupCropDataProvider.GetEntity(((PlotCropView)sender).CropId.Value);
                    if (crop != null)
                    {
                        e.Params.BotanicalSpeciesId = crop.BotanicalSpeciesId;
                        e.Params.CropId = crop.Id;
                        e.Params.CropRightType = RightType.Creation;
                    }
                }
            }

            // On the typed-filter path the default is multi-customer data only, with no creation
            // from the referential. Both are widened when function "92" grants creation or
            // add-from-referential.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.MultiCustomer;
                e.Params.CanCreateUserDataFromReferential = false;
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92")
                    || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "92"))
                {
                    e.Params.DataKinds = DataKinds.MultiCustomer | DataKinds.SingleCustomer;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.View)
            {
                // The View path always stays multi-customer without a rights check. Any other
                // trigger without filter text leaves LoadingLevel and DataKinds as they were.
                e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                e.Params.DataKinds = DataKinds.MultiCustomer;
            }
            // The pre-selection runs after the loading settings and does not depend on the
            // trigger. It needs the sender to be a PlotCropView with a variety.
            if (sender is PlotCropView)
            {
                if (((PlotCropView)sender).VarietyId != null)
                {
                    e.Params.SelectedKeys = new HashSet<Guid>
                    {
                        ((PlotCropView)sender).VarietyId.Value
                    };
                }  
            }

            // Sorting by use is turned on for any right type on function "217" other than None.
            if(!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }

            // There is exactly one farm group: the edited plot's, or the default farm group from
            // the filter settings when no plot is current.
            e.Params.FarmGroupIds = new List<Guid>(1);
            e.Params.FarmGroupIds.Add(CurrentItems.CurrentItem != null ? CurrentItems.CurrentItem.FarmGroupId : DefaultFilterSettingsHelper.GetDefaultFarmGroupId(PlotFilter.DefaultFilterSettings));
        }

        /// <summary>
        /// Soil analysis lookup. It is restricted to the farm group of the plot's farm and tagged
        /// with the default harvest year.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSoilAnalysisFilter> e)
        {
            LookupFarm currentFarm = null;

            // The plot comes from CurrentPlots and its farm from PlotDescription.FarmId. When the
            // farm is not found, FarmGroupId stays unset and the list is not narrowed by farm
            // group.
            if (CurrentPlots.CurrentItem != null && (CurrentPlots.CurrentItem as PlotView).PlotDescription != null)
            {
                currentFarm = LookupFarmDataProvider.GetEntity(((PlotView)CurrentPlots.CurrentItem).PlotDescription.FarmId);

                if (currentFarm != null)
                {
                    e.Params.FarmGroupId = currentFarm.FarmGroupId;
                }
            }

            // The harvest year is set on every path, even without a current plot.
            e.Params.CurrentHarvestYearId = PlotFilter.DefaultFilterSettings.HarvestYearId;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                    // The current soil analysis is pre-selected only when the lookup opens from
                    // the view.
                    if (CurrentItems.CurrentItem.PlotDescription.SoilAnalysisId != null)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>
                        {
                            CurrentItems.CurrentItem.PlotDescription.SoilAnalysisId.Value
                        };
                    }
                }
            }
        }


        /// <summary>
        /// Irrigation water analysis lookup, which excludes hidden entries. With a current plot
        /// whose farm resolves, the farm group list holds that farm's group. Without a current
        /// plot, it falls back to the module's DefaultFilter farm groups.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIrrigationWaterAnalysisFilter> e)
        {
            e.Params.ShowHidden = false;

            if (CurrentPlots.CurrentItem != null && (CurrentPlots.CurrentItem as PlotView).PlotDescription != null)
            {
                LookupFarm currentFarm = LookupFarmDataProvider.GetEntity(((PlotView)CurrentPlots.CurrentItem).PlotDescription.FarmId);

                if (currentFarm != null)
                {
                    e.Params.FarmGroupIds = new List<Guid> { currentFarm.FarmGroupId };
                }
            }
            else
            {
                if (DefaultFilter?.FarmGroupIds.Any() == false)
                {
                    // Pour initialiser le focus sur le filtre par défaut
                    e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds.ToList();
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                }
            }
        }

        /// <summary>
        /// Cadastral plot lookup. Every setting, loading level included, is applied only when a
        /// plot is being edited; otherwise Params stays untouched.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCadastralPlotFilter> e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                e.Params.FarmGroupIds = new List<Guid> { CurrentItems.CurrentItem.FarmGroupId };
                e.Params.HarvestYearId = PlotFilter.DefaultFilterSettings.HarvestYearId;

                if (CurrentItems.CurrentItem.PlotCadastralPlots != null && CurrentItems.CurrentItem.PlotCadastralPlots.Any())
                {
                    // AffectedIds lists the cadastral plots already linked to this plot and skips
                    // links whose id is null or empty. For example, links with ids A, empty and B
                    // give [A, B].
                    e.Params.AffectedIds = CurrentItems.CurrentItem.PlotCadastralPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.CadastralPlot.Id)).Select(item => item.CadastralPlot.Id).ToList();
                    if (CurrentItems.CurrentItem.PlotCadastralPlots.CurrentItem != null)
                    {
                        // Yield wraps the single id into a sequence, so the link selected in the
                        // plot's cadastral list is pre-selected. When no link is selected, an
                        // empty set clears any pre-selection.
                        e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.PlotCadastralPlots.CurrentItem.CadastralPlot.Id.Yield());
                    }
                    else
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>();
                    }
                }

                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Secondary;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else
                {
                    if (e.CurrentTrigger == InitializeTrigger.View)
                    {
                        e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                    }
                } 
            }
        }

        /// <summary>
        /// Islet lookup. It passes the plot's farm, name and city together with the default harvest
        /// year so islets can be matched or created for this plot.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIsletQuery> e)
        {
            e.Params.HarvestYearId = PlotFilter.DefaultFilterSettings.HarvestYearId;

            if ((CurrentItems.CurrentItem != null) && (CurrentItems.CurrentItem.PlotDescription != null))
            {
                e.Params.FarmIds = CurrentItems.CurrentItem.PlotDescription.FarmId.Yield().ToList();
                e.Params.PlotName = CurrentItems.CurrentItem.PlotDescription.Name;
                e.Params.PlotCityId = CurrentItems.CurrentItem.PlotDescription.CityId;
            }

            // Adding an islet from the lookup is allowed only when function "24" grants creation.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "24"))
            {
                e.Params.CanUserAddIslet = true;
            }
            else
            {
                e.Params.CanUserAddIslet = false;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // The minimum filter length of 1 is set only on the typed-text path.
                e.Params.FilterValueMinLength = 1;
            }
            else
            {
                // Unlike the other handlers, every opening without filter text uses
                // ModalSecondary, whatever the trigger.
                e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                if (CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.PlotDescription.IsletId != null)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>
                        {
                            CurrentItems.CurrentItem.PlotDescription.IsletId.Value
                        };
                    }
                }
            }
        }

        /// <summary>
        /// City lookup. It builds a LocationPVFilter from rights and the plot's city, then hands
        /// everything to LocationHelper.LookupCityInitialize together with the solution's country
        /// code.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            DataKinds dataKinds = DataKinds.MultiCustomer;
            bool canCreateUser = false;
            string solutionCountryCode = string.Empty;
            string fRLocationTypeToFind = string.Empty;
            string cityIdToSelect = string.Empty;
            City city = null;
            HashSet<Guid> selectedKeysCity = new HashSet<Guid>();
            BusinessResult businessResult = new BusinessResult();

            solutionCountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();

            // A creation or add-from-referential right on function "31" adds single-customer data
            // and allows creating user data from the referential.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")
                || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                dataKinds = dataKinds | DataKinds.SingleCustomer;
                canCreateUser = true;
            }

            if (e.FilterParams == null)
            {
                if ((CurrentItems != null) && (CurrentItems.CurrentItem != null))
                {
                    // The plot's own CityId takes priority over its farm's city. For example, an
                    // empty CityId with a set FarmId uses the farm's CityId converted to a string.
                    if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.PlotDescription.CityId) || !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.PlotDescription.FarmId))
                    {
                        string cityId = "";

                        if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.PlotDescription.CityId))
                        {
                            cityId = CurrentItems.CurrentItem.PlotDescription.CityId;
                        }
                        else if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.PlotDescription.FarmId))
                        {
                            cityId = LookupFarmDataProvider.GetEntity(CurrentItems.CurrentItem.PlotDescription.FarmId).CityId.ToString();
                        }
                        // Only a non-empty id that parses as a non-empty Guid reaches GetCity. new
                        // Guid throws FormatException on a string that is not a Guid.
                        if (!string.IsNullOrEmpty(cityId) && !GuidHelper.IsNullOrEmpty(new Guid(cityId)))
                        {
                            city = LocationDataProvider.GetCity(new LocationFilter { CityId = cityId }, out businessResult);
                        }
                        
                        if (city != null)
                        {
                            // A resolved city supplies the level-2 region name and code, and its
                            // id becomes the only pre-selected key.
                            e.Params.RegionLevel2 = city.RegionLevel2Name;
                            e.Params.RegionLevel2Code = city.RegionLevel2Code;
                            selectedKeysCity.Add(new Guid(city.Id));
                        }

                        // This runs whether or not GetCity ran. When the lookup was skipped, it
                        // receives the BusinessResult created at the top of the method.
                        base.ThrowBusinessResult(businessResult);
                    }
                }
            }

            // The custom filter is built on every path. Its SelectedKeys set is empty when filter
            // text is present or no city was resolved, and filtering by country is always off.
            e.Params.CustomFilter = new LocationPVFilter()
            {
                DataKinds = dataKinds,
                IsFilteredByCountry = false,
                CanCreateUserDataFromReferential = canCreateUser,
                SelectedKeys = selectedKeysCity
            };

            LocationHelper.LookupCityInitialize(this, solutionCountryCode, fRLocationTypeToFind, cityIdToSelect, e.Params);
        }

        /// <summary>
        /// Soil kind lookup over both multi-customer and single-customer data. It is narrowed by
        /// the plot's city and its DomTomRightType, and pre-selects the plot's soil kind when
        /// opened from the view.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSoilKindFilter> e)
        {
            e.Params.DataKinds = DataKinds.MultiCustomer | DataKinds.SingleCustomer;

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotDescription != null && !string.IsNullOrEmpty(CurrentItems.CurrentItem.PlotDescription.CityId))
            {
                e.Params.CityId = CurrentItems.CurrentItem.PlotDescription.CityId;
                // The city and the EDI soil kind right type are set only when the plot has a
                // non-empty CityId.
                e.Params.EDISoilKindRightType = CurrentItems.CurrentItem.DomTomRightType();
            } 

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Secondary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.View)
                {
                    e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                    if (CurrentItems.CurrentItem != null)
                    {
                        if (CurrentItems.CurrentItem.PlotDescription.SoilKindId != null)
                        {
                            e.Params.SelectedKeys = new HashSet<Guid>
                            {
                                CurrentItems.CurrentItem.PlotDescription.SoilKindId.Value
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unit lookup for the crop's yield unit. It marks the yield unit lookup as the one opening
        /// and clears the surface and residue-yield flags, before any other check.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            _isSurfaceUnitLookupOpening = false;
            _isYieldUnitLookupOpening = true;
            _isResidueYieldUnitLookupOpening = false;

            e.Params.UnitUsageKinds = UnitUsageKinds.Plot;
            e.Params.UnitVisibility = UnitVisibilityKind.Default;
            e.Params.HasFooterNotifier = true;

            // Everything below needs a current plot whose crop has a non-empty CropId. Otherwise
            // only the usage kind, visibility and footer notifier are set.
            if (CurrentPlots.CurrentItem != null && (CurrentPlots.CurrentItem as PlotView).PlotCrop != null
                && !GuidHelper.IsNullOrEmpty((CurrentPlots.CurrentItem as PlotView).PlotCrop.CropId))
            {
                LookupCrop currentCrop = LookupCropDataProvider.GetEntity(((PlotView)CurrentPlots.CurrentItem).PlotCrop.CropId.Value);
                if (!GuidHelper.IsNullOrEmpty((CurrentPlots.CurrentItem as PlotView).PlotCrop.YieldUnitId))
                {
                    e.Params.SelectedKeys = new HashSet<Guid>
                                        {
                                            ((PlotView)CurrentPlots.CurrentItem).PlotCrop.YieldUnitId.Value
                                        };
                }
                // The allowed unit kinds start empty. With a crop whose BotanicalSpeciesId is
                // non-zero, they come from the unit of that species. A crop with
                // BotanicalSpeciesId 0, or one not found, gives Area | Weight. If the species or
                // its unit is not found, the kinds stay 0.
                UnitKinds addUnitKinds = 0;
                if (currentCrop != null && currentCrop.BotanicalSpeciesId != 0)
                {
                    LookupBotanicalSpecies currentBotanicalSpecies = LookupBotanicalSpeciesDataProvider.GetEntity(currentCrop.BotanicalSpeciesId);
                    if (currentBotanicalSpecies != null)
                    {
                        LookupUnit currrentUnit = LookupUnitDataProvider.GetEntity(currentBotanicalSpecies.UnitId);
                        if (currrentUnit != null)
                        {
                            addUnitKinds |= currrentUnit.UnitKinds;
                        }
                    }
                }
                else
                {
                    addUnitKinds |= UnitKinds.Area | UnitKinds.Weight;
                }
                e.Params.UnitKinds = addUnitKinds;

                // Loading-level choice, applied only inside the crop branch. The typed-text path
                // gives Secondary and the View trigger gives ModalSecondary.
                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Secondary;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else
                {
                    if (e.CurrentTrigger == InitializeTrigger.View)
                    {
                        e.Params.LoadingLevel = LoadingLevel.ModalSecondary;
                    }
                }
            }
        }
    }
}
