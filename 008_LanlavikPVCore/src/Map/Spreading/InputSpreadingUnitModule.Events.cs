/*
 * Handles the events of the spreading-unit input module: it checks the proposed city, keeps
 * surfaces in step with user edits, supplies delete messages and runs the save.
 * Manager_SaveExecuted follows one of three save paths (cut, move, or ordinary delete/add/update).
 * On success it notifies listeners and refreshes map aspects, labels and the legend; on failure it
 * reports the problem and cancels the edit. The _speSpreadingSurface object holds surface state
 * across these handlers. CancelEditInternal and Manager_AfterSaveExecuted reset it, the latter
 * only after reading its warning and refresh flags. The farm, land lender and city lookups share
 * one Initialize handler.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

using PlotKind = Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Module responsible for input of spreading units
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, InputSpreadingUnit.SpreadingUnitView>
    {
        #region Methods

        #region Private

        #region Event Handlers

        /// <summary>
        /// Handles changing of CityIdProperty property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event info</param>
        private void CityIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<SpreadingUnit, InputSpreadingUnit.SpreadingUnitView, string> e)
        {
            // A null or empty city id is accepted as is, with no lookup, so clearing the city is
            // never cancelled by this handler.
            if (string.IsNullOrEmpty(e.ProposedValue))
            {
                return;
            }

            BusinessResult businessResult;

            // A referential city is copied into user data only when the user has creation or
            // add-from-referential rights on function "31" and the solution's customer kind is not
            // International.
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
                && FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.International)
            {
                // Only a referential city with no user-data city linked to it yet is copied, so
                // selecting the same referential city twice does not create a second local city.
                if (InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.ProposedValue))
                {
                    if (InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.ProposedValue) == null)
                    {
                        // The country-level record of the proposed city supplies the fields of the
                        // new local city; if loading it reports violations, nothing is created.
                        Lanlavik.Progiciel.Data.PostalAddress.City city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter { CityId = e.ProposedValue, CustomFilter = new LocationPVFilter { DataKinds = DataKinds.Country } }, out businessResult);

                        if (!businessResult.HasViolations())
                        {
                            // The local city gets a new Guid and the referential code as both Code
                            // and NationalCityCode. It is marked non-referential and visible,
                            // takes the solution's country, and keeps the referential id in
                            // NationalCityId as its link back.
                            CityPV data = new CityPV();

                            data.Id = Guid.NewGuid();
                            data.Code = city.Code;
                            data.NationalCityCode = city.Code;
                            data.IsReferential = (short)CityBooleanKind.False;
                            data.CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
                            data.IsVisible = (short)CityBooleanKind.True;
                            data.Name = city.Name;
                            data.NationalCityId = city.Id;
                            data.PostalCode = city.PostalCode;
                            data.RegionLevel2LocationCode = city.RegionLevel2Code;
                            data.RegionLevel2LocationName = city.RegionLevel2Name;

                            InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).CreateUserDataCity(data, out businessResult);
                            // CheckBusinessResult shows any creation violations to the user; they
                            // are also merged into the event below so the city change itself is
                            // refused.
                            CheckBusinessResult(businessResult);

                            if (businessResult.HasViolations())
                            {
                                e.BusinessResult.Merge(businessResult);
                                e.CancelValue = true;
                            }
                            else
                            {
                                // The new city id is broadcast with an Add action so that other
                                // city lists can pick up the created city.
                                InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(new CityDataChangedNotifierEventArgs { Action = StateContextInfoLevel.Add, Ids = new List<Guid> { data.Id } });
                            }
                        }
                    }
                }
            }

            // In every case, including after a copy, the proposed id must resolve to a Local city
            // that has a postal code. If the city is missing or its postal code is null, the
            // change is cancelled.
            Lanlavik.Progiciel.Data.PostalAddress.City city1 = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter { CityId = e.ProposedValue, CustomFilter = new LocationPVFilter { DataKinds = DataKinds.Local } }, out businessResult);

            if (city1 is null || city1.PostalCode is null)
            {
                e.CancelValue = true;
            }
        }

        /// <summary>
        /// Handles change of spreadable surface property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void SpreadingSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SPESpreadingSurface, SPESpreadingSurfaceView, decimal?> e)
        {
            // Only a UI edit that sets a value is passed to SpreadableSurfaceUserChanged.
            // Programmatic changes and cleared values skip it, but the totals are recalculated
            // either way.
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.UI && e.CurrentValue.HasValue)
            {
                SpeSpreadingSurface.SpreadableSurfaceUserChanged(e.EntityView, e.EntityView.SpreadingUnitView, e.CurrentValue.Value);
            }

            InitializeSurfaceTotals();
        }

        /// <summary>
        /// Handles change of surface property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void SurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SpreadingUnit, InputSpreadingUnit.SpreadingUnitView, decimal?> e)
        {
            // The Gross plot kind's DecimalNumber is the precision handed to the surface
            // recalculation. First throws if the unit settings have no Gross entry.
            var unit = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == (short)PlotKind.Gross);

            // An empty surface counts as zero, as on plots.
            SpeSpreadingSurface.SurfaceUserChanged(e.EntityView, e.CurrentValue.GetValueOrDefault(), e.OldValue.GetValueOrDefault(), unit.DecimalNumber);
        }

        /// <summary>
        /// Handles adding of an element to CurrentItems property
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event info</param>
        private void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<SpreadingUnitView> e)
        {
            // The display text of characteristic values is derived once, when the item enters the
            // collection, from its DataCharacteristics.
            e.NewItem.CharacteristicValuesToDisplay = DataCharacteristicViewHelper.GetCharacteristicValuesToDisplay(e.NewItem.DataCharacteristics);
        }

        /// <summary>
        /// Handles request of delete message of Current items
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event info</param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SpreadingUnitView> e)
        {
            // One request message is built for all the items being deleted together.
            e.Message = new SpreadingUnitDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Handles deletion of Current items
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event info</param>
        private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<SpreadingUnitView> e)
        {
            // During a cut, the original unit is removed as part of the cut rather than deleted by
            // the user, so the surface object is not told about it. SaveCut deletes it on the
            // server instead.
            if (IsCutting == false)
            {
                _speSpreadingSurface.Deleted(e.DeleteItems);
            }
        }

        /// <summary>
        /// Manager SaveExecuted Event Handler
        /// </summary>
        /// <param name="sender">Manager view</param>
        /// <param name="e">Event args</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // One BusinessResult gathers the violations of every service call in this save. The
            // notifier arguments always flag cities and land lenders as changed.
            BusinessResult businessResult = new BusinessResult();
            SpreadingUnitBusinessFilterNotifierEventArgs spreadingSurfaceBusinessFilterNotifierEventArgs = new SpreadingUnitBusinessFilterNotifierEventArgs();
            spreadingSurfaceBusinessFilterNotifierEventArgs.IsCitiesChanged = true;
            spreadingSurfaceBusinessFilterNotifierEventArgs.IsLandLendersChanges = true;

            // The cut check comes before the move check, so a save during a cut never goes through
            // SaveMove.
            if (IsCutting)
            {
                SaveCut(businessResult);
            }
            else if (MoveTool is not null)
            {
                SaveMove(businessResult);
            }
            else
            {
                // On the ordinary path, deletes run first, then adds, then updates. Each later
                // step runs only while there are no violations. Action keeps the last step that
                // ran; for example, a save with deletions and modifications notifies Modify.
                IEnumerable<SpreadingUnit> deletedSpreadingUnits = base.DeletedEntities;

                if (deletedSpreadingUnits.Any())
                {
                    List<Guid> deleteIds = deletedSpreadingUnits.Select(item => item.Id).ToList();

                    businessResult.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Delete(deleteIds));
                    spreadingSurfaceBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Delete;
                }

                var getAdded = GetAdded();

                if (businessResult.HasViolations() == false && getAdded.Any())
                {
                    businessResult.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Add(getAdded));
                    spreadingSurfaceBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Add;
                }

                List<SpreadingUnitMapObject> getModified = GetModified();

                if (businessResult.HasViolations() == false && getModified.Any())
                {
                    businessResult.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Update(getModified));
                    spreadingSurfaceBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Modify;
                }
            }

            // Success means no violation from any step, so one failing call fails the whole save.
            e.Success = businessResult.HasViolations() == false;

            if (e.Success)
            {
                InstanceFor<UINotifier<SpreadingUnitBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.SpreadingUnitBusinessFilterNotifierDescription).Notify(spreadingSurfaceBusinessFilterNotifierEventArgs);

                List<Guid> modifiedMapObjectIds = new List<Guid>();
                // Only added and modified entities that have a map object (a non-empty
                // MapObjectId) are refreshed on the map; deleted entities are not in this list.
                modifiedMapObjectIds.AddRange(base.AddedEntities.Where(spreadingUnit => spreadingUnit.MapObjectId != Guid.Empty).Select(spreadingUnit => spreadingUnit.MapObjectId));
                modifiedMapObjectIds.AddRange(base.ModifiedEntities.Where(spreadingUnit => spreadingUnit.MapObjectId != Guid.Empty).Select(spreadingUnit => spreadingUnit.MapObjectId));

                RefreshMapAspects(modifiedMapObjectIds);
                RefreshLabels(modifiedMapObjectIds);
                RefreshLegend();
            }
            else
            {
                // On failure, the violations are shown and the edit is cancelled. Through
                // CancelEditInternal, this also resets the pending surface state.
                CheckBusinessResult(businessResult);
                CancelEdit();
            }

            // Totals are recomputed after either outcome, so after a cancel they match the
            // restored values.
            InitializeSurfaceTotals();
        }

        /// <summary>
        /// The base cancel runs first, then the surface state gathered during the edit is discarded
        /// so the next edit starts from nothing.
        /// </summary>
        protected override void CancelEditInternal()
        {
            base.CancelEditInternal();
            _speSpreadingSurface.Reset();
        }

        /// <summary>
        /// Manager AfterSaveExecuted Event Handler
        /// </summary>
        /// <param name="sender">Manager view</param>
        /// <param name="e">Event args</param>
        private void Manager_AfterSaveExecuted(object sender, ExecutedEventArgs e)
        {
            // These flags were set during the save and must be read before the Reset at the end of
            // this handler clears them.
            if (_speSpreadingSurface.UpdatedExcludedAreaWarning)
            {
                DialogBox.ShowMessage("Core.Map.Spreading.SpreadingUnit.ModifiedGeography", MessageBoxButton.OK);
            }

            if (_speSpreadingSurface.RefreshExcludedAreas)
            {
                // No filter settings are passed; the refresh is limited to the excluded-area sheet
                // found below.
                DefaultFilterSettings lookupSheetModule = null;
                Config.ConfigMap.ConfigMap.MapCategorySheetView excludedAreaSheet = SheetModule.FindSheet(SheetBusinessKindKind.ExcludedArea);

                if (excludedAreaSheet is not null)
                {
                    // The refresh is queued on the current dispatcher, so it runs after the save
                    // event handlers have returned. Nothing is refreshed if the sheet is not
                    // found.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => RefreshData(lookupSheetModule, excludedAreaSheet.LookupSheet.Yield().ToList(), false, false, false)));
                }
            }

            _speSpreadingSurface.Reset();
        }

        /// <summary>
        /// Save of the moved spreading units
        /// </summary>
        /// <param name="br">business result of the save operation</param>
        private void SaveMove(BusinessResult br)
        {
            // Modified map object ids are turned into spreading-unit ids through their views,
            // because the service works on entity ids.
            List<Guid> guids = ModifiedMapObjectIds.Select(id => GetIMapObjectView(id).Id).ToList();
            List<Tuple<string, IC.Common.Matrix2Dd>> transformations = MoveTool.LastTransformations;
            // The matrix of the first recorded transformation is applied to every moved unit in a
            // single service call.
            br.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.TransformGeometries(guids, transformations[0].Item2));
        }

        /// <summary>
        /// Save of the cutting spreading unit
        /// </summary>
        /// <param name="businessResult">business result of the save operation</param>
        private void SaveCut(BusinessResult businessResult)
        {
            // After a cut, both modified and added pieces are sent as new units. Union drops
            // entries that appear in both lists.
            List<SpreadingUnitMapObject> addedSpreadingUnitOV = GetModified().Union(GetAdded()).ToList();
            // The unit that was cut is taken to be the first deleted entity; First throws if there
            // is none.
            Guid initialSpreadingUnitId = base.DeletedEntities.First().Id;

            if (!businessResult.HasViolations() && addedSpreadingUnitOV.Any())
            {
                businessResult.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Add(addedSpreadingUnitOV));
            }

            // The original unit is deleted only after its pieces were added without violations. A
            // failed add therefore leaves the original unit in place.
            if (!businessResult.HasViolations() && addedSpreadingUnitOV.Any())
            {
                businessResult.Merge(ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Delete(new List<Guid> { initialSpreadingUnitId }));
            }
        }

        /// <summary>
        /// Handles PreviewCommandExecuted event of the manager
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            // Appending is refused outside map mode, and the user is warned.
            if (e.Command.Equals(UIModuleManager.AppendCommand) && !IsMapMode)
            {
                DialogBox.Warning("Core.Map.Spreading.SpreadingUnit.ImpossibleAddRequiredDraw");
                e.CanExecute = false;
            }
        }

        private void SpreadingUnitViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<SpreadingUnit, SpreadingUnitView> e)
        {
            // A new unit gets the default farm of the current default filter and a characteristic
            // list built for its own id.
            SpreadingUnitRule.InitializeDefaultValues(e.NewEntity, DefaultFilterSettingsHelper.GetDefaultFarmId(DefaultFilter));
            e.NewEntity.DataCharacteristics = GetCharacteristics(e.NewEntity.Id);
        }

        private List<DataCharacteristic> GetCharacteristics(Guid id)
        {
            // The characteristic definitions of the spreading-unit concept are loaded.
            // CheckBusinessResult reports any problems, but result.Value is still used to build
            // the list.
            BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> result = InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description).Load(Concept.SpreadingUnit);
            CheckBusinessResult(result);

            return DataCharacteristicHelper.GetCharacteristics(id, result.Value);
        }
        private void AddNotifier()
        {
            // ThirdFooterNotifier is subscribed to the shared external-third footer notifier.
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += ThirdFooterNotifier;
        }

        private void ThirdFooterNotifier(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // The notifier is shared, so events that arrive while another module is current are
            // ignored here.
            if (e == null || this != CurrentModule)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.AddButtonState:
                    // The add button is enabled only when the land-lender function exists and
                    // function "23" has Creation or Update rights. Otherwise e.CanExecute keeps
                    // the value it came with.
                    if (FunctionManager.Instance.GetFunction(HKeys.Action.Input.Men.LandLender) is not null &&
                        (FunctionManager.Instance.GetFunction("23").RightType == RightType.Creation || FunctionManager.Instance.GetFunction("23").RightType == RightType.Update))
                    {
                        e.CanExecute = true;
                    }
                    break;

                case FooterNotifierLevel.FarmGroupId:
                    // The farm group comes from the current item's farm. It and the effluent
                    // producer/receiver kind are locked, so a third created from the footer
                    // matches the current unit.
                    e.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.FarmId);
                    e.LockFarmGroup = true;
                    e.ThirdKind.IsEffluentProducerReceiver = true;
                    e.LockEffluentProducerReceiverKind = true;
                    break;

                case FooterNotifierLevel.AddedEntityId:

                    // The newly added third is reloaded in full as a land lender, with companies
                    // excluded. This confirms it exists before it is linked.
                    LookupExternalThirdFilter filter = new LookupExternalThirdFilter { IdsToLoad = new HashSet<Guid> { e.AddedEntityId }, LoadingLevel = LoadingLevel.Complete, ThirdKinds = ThirdKinds.LandLender, IsCompanyIncluded = false };

                    BusinessResult businessResult;

                    InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(filter, out businessResult);

                    // The new land lender is set on the current item only when the load succeeded.
                    // BeginEdit puts the item in edit mode first.
                    if (CheckBusinessResult(businessResult))
                    {
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.LandLenderId = e.AddedEntityId;
                    }

                    break;
            }
        }
        #endregion

        #region Initialize LookupEvents
        /// <summary>
        /// Initialize the lookups on inputs
        /// </summary>
        private void InitLookupEvents()
        {
            #region Farm
            // Initialize farm lookup to set filters.
            LookupFarmModule.LookupEvents[SpreadingUnitView.FarmIdProperty].Initialize += InputSpreadingUnitModule_Initialize;
            #endregion

            #region Land lender
            // The land lender lookup uses the same Initialize handler as the farm lookup.
            LookupExternalThirdModule.LookupEvents[SpreadingUnitView.LandLenderIdProperty].Initialize += InputSpreadingUnitModule_Initialize;
            #endregion

            #region City
            // The city lookup also uses that handler, so a change there affects all three lookups.
            LookupCityModule.LookupEvents[SpreadingUnitView.CityIdProperty].Initialize += InputSpreadingUnitModule_Initialize;
            #endregion
        }
        #endregion
        #endregion

        #endregion
    }
}
