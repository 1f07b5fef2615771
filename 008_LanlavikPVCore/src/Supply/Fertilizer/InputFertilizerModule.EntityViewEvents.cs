/*
 * Handles saving, view setup, default values, validation, delete prompts and footer notifications
 * for the fertilizer input module. The save handler deletes any pending entities first. Otherwise
 * it adds or updates the current item through IInputFertilizerService. It then passes the merged
 * result to CheckBusinessResult and, unless errors were found, sends a data-changed notification
 * and a business-filter notification. The _isFirstInput field links saving to default values: it
 * is cleared after a successful add, and from then on SetDefaultValues copies the supply kind and
 * unit from the previous item instead of using _creatingSupplyKind.
 */
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using System.Windows;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	public partial class InputFertilizerModule : PVModule<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>
	{
		#region Methods

		#region Event

		/// <summary>
		/// Manager_SaveExecuted
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">ExecutedEventArgs</param>
		private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
		{
			// Only the modify path assigns this; the add path passes CurrentItem.Entity directly
			// to the service.
			PV.Common.Supply.Fertilizer.Fertilizer entity;
			// When nothing is deleted and there is no current item, neither branch runs, so the
			// checks at the end read this empty result and the notifications go out without an
			// Action or Ids set by this method.
			BusinessResult businessResult = new BusinessResult(), businessResultTmp;

            // Its Action is set in each branch below to match notifierEventArgs, so both
            // notifications report the same kind of change.
            FertilizerBusinessFilterNotifierEventArgs notifierEventArgsFertilizer = new FertilizerBusinessFilterNotifierEventArgs()
            {
                // Conserve le paramètrage de l'origine
                IsSupplyKindChanged = true
            };

            PV.Common.DataChangedNotifierEventArgs notifierEventArgs = new PV.Common.DataChangedNotifierEventArgs();

			// Pending deletions take precedence, so a save with deleted entities never adds or
			// updates the current item in the same call.
			if (DeletedEntities.Any())
			{
				FertilizerDeleteManager fertilizerDeleteManager = new FertilizerDeleteManager(this);
				// The out parameter replaces the empty businessResult created above with the
				// result of the deletion.
				fertilizerDeleteManager.TryDeleteEntities(out businessResult);
				notifierEventArgs.Action = Common.StateContextInfoLevel.Delete;

				// Ids are gathered from DeletedEntities after the delete call, so three deleted
				// fertilizers give three ids in the notification.
				notifierEventArgs.Ids = new List<Guid>();
				foreach (PV.Common.Supply.Fertilizer.Fertilizer item in DeletedEntities)
				{
					notifierEventArgs.Ids.Add(item.Id);
				}
				// Notify fertilizer deletion for business filter
				notifierEventArgsFertilizer.Action = Common.StateContextInfoLevel.Delete;
			}
			else if (this.CurrentItems.CurrentItem != null)
			{
                // Save the first input
				if (this.CurrentItems.CurrentItem.IsAdded)
				{
                    // Sowing/plan sowing/plot sowing are excluded : the quantity is not taken into account
                    if (this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != System.Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.Seedling), CultureInfo.CurrentCulture)
                        && this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != System.Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.ProductionData), CultureInfo.InvariantCulture)
                        && this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != System.Convert.ToInt32(EnumHelperPV.StringValueOf(Common.SupplyKinds.PlanSowingSeedling), CultureInfo.InvariantCulture))
                    {
                        // Trimming needs three things: the entity has more than one component data
                        // set, a filter harvest year is set, and the updating entity has a set for
                        // that year. For example, with sets for two years and a filter year
                        // matching one of them, only the matching set from UpdatingEntity is kept.
                        if (this.CurrentItems.CurrentItem.Entity.ComponentDataSets.Count > 1
                            && !GuidHelper.IsNullOrEmpty(FertilizerFilter.DefaultFilterSettings.HarvestYearId)
                            && this.CurrentItems.CurrentItem.UpdatingEntity.ComponentDataSets.Any(item => object.Equals(item.HarvestYearId, FertilizerFilter.DefaultFilterSettings.HarvestYearId)))
                        {
                            // Update element to add
                            var updateFertilizerComponentDataSet = new PV.Common.Supply.Fertilizer.FertilizerComponentDataSetCollection();
                            // SingleOrDefault throws if two sets share the filter harvest year,
                            // and is only reached when at least one set matches.
                            updateFertilizerComponentDataSet.Add(this.CurrentItems.CurrentItem.UpdatingEntity.ComponentDataSets.SingleOrDefault(item => object.Equals(item.HarvestYearId, FertilizerFilter.DefaultFilterSettings.HarvestYearId)));

                            // Clearing before AddRange leaves the entity holding just the one set
                            // taken from UpdatingEntity.
                            this.CurrentItems.CurrentItem.Entity.ComponentDataSets.Clear();
                            this.CurrentItems.CurrentItem.Entity.ComponentDataSets.AddRange(updateFertilizerComponentDataSet);

                            // There is no harvest year if is the first fertilizer on 
                            // element
                            if (this.CurrentItems.CurrentItem.Entity.ComponentDataSets.Count == 1)
                            {
                                // The single kept set loses its harvest year, and
                                // CurrentHarvestYearId becomes Guid.Empty, which is the value then
                                // passed to AddFertilizer below.
                                this.CurrentItems.CurrentItem.Entity.ComponentDataSets[0].HarvestYearId = null;
                                this.CurrentItems.CurrentItem.CurrentHarvestYearId = Guid.Empty;
                            }
                        }
                    }

                    // Add
                    businessResultTmp = ServiceProviderHelper<IInputFertilizerService>.Instance.AddFertilizer(this.CurrentItems.CurrentItem.Entity,
                        true, CurrentItems.CurrentItem.CurrentHarvestYearId);

					// Merging into businessResult keeps one result that the error and warning
					// checks at the end read.
					businessResult.Merge(businessResultTmp);

                    // _isFirstInput is cleared only after a successful add, so a failed first save
                    // still uses _creatingSupplyKind for the next new item.
                    if (businessResult.IsSuccess)
                    {
                        _isFirstInput = false;
                        // The farm group of the saved fertilizer, or Guid.Empty when it has none,
                        // becomes the default filter value. SetDefaultValues reads it back for the
                        // next new item.
                        if (this.CurrentItems.CurrentItem.Description.FarmGroupId.HasValue)
                        {
                            // Initialize landing page with the selected farmGroupId
                            DefaultFilterSettingsHelper.SetDefaultFarmGroupId(FertilizerFilter.DefaultFilterSettings,
                                this.CurrentItems.CurrentItem.Entity.Description.FarmGroupId.Value);
                        }
                        else
                        {
                            // Initialize Landing page with no farmGroupId
                            DefaultFilterSettingsHelper.SetDefaultFarmGroupId(FertilizerFilter.DefaultFilterSettings, Guid.Empty);
                        }
                    }

					// Action and Ids are set even when the add failed; the error check below
					// decides whether any notification is sent.
					notifierEventArgs.Action = Common.StateContextInfoLevel.Creation;

					notifierEventArgs.Ids = new List<Guid>();
					notifierEventArgs.Ids.Add(this.CurrentItems.CurrentItem.Id);

					notifierEventArgsFertilizer.Action = Common.StateContextInfoLevel.Creation;
				}
				else if (this.CurrentItems.CurrentItem.IsModified)
				{
					// The toxicities right type is recomputed before the updating entity and info
					// levels are built from the current item.
					this.CurrentItems.CurrentItem.ComputeToxicitiesRightType();

                    // Get data for updating.
                    entity = CalculateUpdatingFertilizer(this.CurrentItems.CurrentItem);
                    var businessInfoLevels = CalculateInfoLevels(this.CurrentItems.CurrentItem);

					// Update fertilizer
                    businessResultTmp = ServiceProviderHelper<IInputFertilizerService>.Instance.UpdateFertilizer(entity,
                        businessInfoLevels,
                        false, 
                        CurrentItems.CurrentItem.CurrentHarvestYearId);

					businessResult.Merge(businessResultTmp);

					notifierEventArgs.Action = Common.StateContextInfoLevel.Modification;

					notifierEventArgs.Ids = new List<Guid>();
					// The id comes from the entity computed for the update, not from the view.
					notifierEventArgs.Ids.Add(entity.Id);

					notifierEventArgsFertilizer.Action = Common.StateContextInfoLevel.Modification;
				}
				else
				{
					// A current item that is neither added nor modified leaves nothing to save.
					// The method returns without touching e.Success or sending notifications.
					return;
				}
			}

			// e.Success first mirrors the merged result and may be forced to false just below.
			e.Success = businessResult.IsSuccess;

			// When errors exist, the warnings are cleared so CheckBusinessResult is given only the
			// errors. The save is then marked failed and both notifications are skipped.
			if (businessResult.AllErrors().IsNotNullOrEmpty())
			{
				if (businessResult.AllWarnings().IsNotNullOrEmpty())
				{
					businessResult.AllWarnings().Clear();
				}

				CheckBusinessResult(businessResult);
				e.Success = false;
				return;
			}
			else
			{
				// Without errors, the result, warnings included, still goes through
				// CheckBusinessResult before the notifications are sent.
				CheckBusinessResult(businessResult);
			}

			// Notify fertilizer data change
			notifierEventArgs.HarvestYearId = FertilizerFilter.DefaultFilterSettings.HarvestYearId;
			// The data-changed notification carries the filter harvest year and is sent before the
			// business-filter notification.
			InstanceFor<UINotifier<PV.Common.DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.FertilizerDataChangedNotifierDescription).Notify(notifierEventArgs);

            // Notify fertilizer filter changed
            InstanceFor<UINotifier<FertilizerBusinessFilterNotifierEventArgs>>(SupplyBusinessFilterNotifierDescriptions.FertilizerBusinessNotifierDescription).Notify(notifierEventArgsFertilizer);
		}

		#endregion

		#region EntityView

		/// <summary>
		/// Called for initializing the object when needed.
		/// Called for:
		/// - Active pattern,
		/// - Edit button,
		/// - First entering the page.
		/// Not called:
		/// - NavigationOnCurrentItem,
		/// - When current item is already initialized (Selection changed),
		/// - At the CurrentItem creationon NewItem (see FertilizerViewInstance_SetDefaultValues).
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">EntityInstancePropertyInitializedEventArgs</param>
		private void FertilizerViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView> e)
		{
			// A CollectionChanged trigger skips the whole setup, so the harvest year, current set
			// and read-only state are not reset.
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.CollectionChanged)
			{
				return;
			}

			// Default harvest year
			e.EntityView.CurrentHarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
			// Default current component data set
			FertilizerComponentDataSetView currentComponentDataSet = e.EntityView.ComponentDataSets.SingleOrDefault(item => item.HarvestYearId == e.EntityView.CurrentHarvestYearId);
			// SingleOrDefault gives null when no set has the default harvest year. In that case
			// the first set becomes current instead, for example on a fertilizer whose only set
			// has no harvest year.
			if (currentComponentDataSet != null)
			{
				e.EntityView.ComponentDataSets.MoveCurrentTo(currentComponentDataSet);
			}
			else
			{
				e.EntityView.ComponentDataSets.MoveCurrentToFirst();
			}

			// Read-only rights are applied only to items that are neither added nor being added,
			// so new items stay editable.
			if ((!e.EntityView.IsAdded)
                && (!e.EntityView.IsAdding))
			{
				// A missing description is created on the underlying entity before FarmGroupId is
				// read below.
				if (e.EntityView.Description == null)
				{
                    e.EntityView.Entity.Description = new FertilizerDescription();
                }

                // No farm group id or Empty : Rights for the creator 
                if (e.EntityView.Description.FarmGroupId == null
                    || e.EntityView.Description.FarmGroupId == Guid.Empty)
                {
                    // With no farm group, a consultation right on function "42" makes the view
                    // read-only. With a farm group, function "41" decides instead.
                    if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "42") == true)
                    {
                        e.EntityView.IsReadOnly = true;
                    }
                }
                // Else if user belongs to farm group : Rights according to the farm group settings
                else if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "41") == true)
				{
					e.EntityView.IsReadOnly = true;
				}
			}
		}

		/// <summary>
		/// Called for initialize the default values of the current item object when needed.
		/// Called for:
		/// - Adding a new item,
		/// - NavigationOnCurrentItem.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">EntityInstancePropertySetDefaultValuesEventArgs</param>
		private void FertilizerViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView> e)
		{
            // Defaults are filled only when function "41" exists with RightType.All; otherwise the
            // new entity is left as it was created.
            if ((FunctionManager.Instance.GetFunction("41") == null)
                || (FunctionManager.Instance.GetFunction("41").RightType != RightType.All))
            {
                return;
            }

            // These zero and empty values are what InitializeDefaultValues receives when no
            // earlier item or creation kind supplies a value.
            int currentSupplyKind = 0;
			Guid currentUnit = Guid.Empty;
			Guid imageId = Guid.Empty;
			Guid? farmGroupId = null;
			BusinessResult businessResult = new BusinessResult();

            // The first input uses the supply kind chosen at creation unless it is Unknown. Later
            // inputs copy the kind and unit from an earlier item.
            if (_isFirstInput)
            {
                if (_creatingSupplyKind != Common.SupplyKinds.Unknown)
                {
                    currentSupplyKind = System.Convert.ToInt32(EnumHelperPV.StringValueOf(_creatingSupplyKind), CultureInfo.CurrentCulture);
                }
            }
            else
            {
                if (this.CurrentItems.Count > 1)
                {
                    // Count - 2 picks the item before the last one, so with three items index 1 is
                    // read. With a single item nothing is copied.
                    FertilizerView lastFertilizerView = this.CurrentItems[this.CurrentItems.Count - 2];
                    currentSupplyKind = lastFertilizerView.SupplyDescription.SupplyKindId.Value;
                    currentUnit = lastFertilizerView.SupplyDescription.UnitId;
                    // The image id stays Guid.Empty when the supply-kind lookup returns null.
                    var lookupSupplyKindLocal = this.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(currentSupplyKind);
                    if (lookupSupplyKindLocal != null)
                    {
                        imageId = lookupSupplyKindLocal.ImageId;
                    }
                }
            }

            var harvestYearIdResultHarvestYears = new List<Guid?>();
			// For EndUserOnline customers the harvest-year list becomes null rather than empty,
			// and it is passed that way to InitializeDefaultValues.
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() != Common.CustomerKind.EndUserOnline)
			{
				// To manage harvest year
				// Call for the list of harvest years
				var lookupHarvestYearDataProvider = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
				LookupHarvestYearFilter lookupHarvestYearFilter = new LookupHarvestYearFilter()
				{
					LoadingLevel = Common.LoadingLevel.Information
				};
				// The out parameter replaces businessResult. On failure the list stays empty and
				// the defaults below are not applied.
				var result = lookupHarvestYearDataProvider.GetEntities(lookupHarvestYearFilter, out businessResult);
				if (businessResult.IsSuccess)
				{
					foreach (var harvestYear in result)
					{
						harvestYearIdResultHarvestYears.Add(harvestYear.Id);
					}
				}
			}
			else
			{
				// Cannot manage Harvest year
				harvestYearIdResultHarvestYears = null;
			}

			// Defaults are applied only when the harvest-year lookup succeeded or was never made.
			if (businessResult.IsSuccess)
			{
				// Farm group
				farmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(FertilizerFilter.DefaultFilterSettings);
				// The Guid.Empty stored by the save handler for "no farm group" is turned back
				// into null here.
				farmGroupId = farmGroupId == Guid.Empty ? null : farmGroupId;

				new FertilizerRule().InitializeDefaultValues(e.NewEntity, imageId, currentSupplyKind, currentUnit, farmGroupId, harvestYearIdResultHarvestYears);
			}

            // When CheckBusinessResult returns false, e.Handled is set to true.
            if (!CheckBusinessResult(businessResult))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called for validating the Fertilizer Component Data Set View.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EntityInstancePropertyValidatingEventArgs</param>
        private void FertilizerComponentDataSetViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, FertilizerComponentDataSetView> e)
        {
            // Validate the no empty
            if (e.EntityView.HarvestYearId == CurrentItems.CurrentItem.CurrentHarvestYearId 
                || GuidHelper.IsNullOrEmpty(e.EntityView.HarvestYearId))
            {
                // Only the set for the current harvest year, or a set with no year, is checked
                // here. Component violations are errors unless function "238" has RightType.All,
                // which lowers them to warnings.
                var businessViolationLevel = BusinessViolationLevel.Error;
                if (FunctionManager.Instance.GetFunction("238")
                    .RightType == RightType.All)
                {
                    businessViolationLevel = BusinessViolationLevel.Warning;
                }

                // The unit comes from the current item's ComponentDataSetUnitSymbol, converted to
                // FertilizerComponentDataSetUnit.
                var businessResult =
                    FertilizerRule.CheckFertilizerComponentDataSet(
                        e.EntityView.UpdatingEntity.Description, EnumHelperPV.EnumValueOf<FertilizerComponentDataSetUnit>(CurrentItems.CurrentItem.ComponentDataSetUnitSymbol),
                        businessViolationLevel);
                e.BusinessResult.Merge(businessResult);

                // Validate the cuaderno content
                if (FunctionManager.Instance.GetFunction("303").RightType ==
                    RightType.All)
                {
                    // The cuaderno check takes N and P2O5 from the same description that was
                    // validated above, in the same unit.
                    var result = FertilizerRule.CheckCuadernoContentSet(e.EntityView.UpdatingEntity.CuadernoDescription,
                        e.EntityView.UpdatingEntity.Description.N, e.EntityView.UpdatingEntity.Description.P2O5,
                        EnumHelperPV.EnumValueOf<FertilizerComponentDataSetUnit>(CurrentItems.CurrentItem.ComponentDataSetUnitSymbol));
                    e.BusinessResult.Merge(result);
                }
            }
        }

		/// <summary>
		/// Called for validating the element.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">EntityInstancePropertyValidatingEventArgs</param>
		private void FertilizerViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView> e)
		{
            // Manage rights 
            var farmGroupResourceKind =
                FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance,
                    "41").FarmGroupResourceKind;

            // Manage the cuaderno validation
            var validationCuaderno =
                FunctionManager.Instance.GetFunction("303").RightType ==
                RightType.All && IsReferentialSupplyIdChanging == false;

            // Manage location rights
            var isConsultation =
                FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance,
                    "42") ||
                FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                    "42");

            // isConsultation is true when function "42" is consultation or none. Cuaderno
            // validation runs only with RightType.All on "303" while IsReferentialSupplyIdChanging
            // is false.
            var businessResult =
                (new FertilizerRule().CheckFertilizer(e.EntityView.UpdatingEntity, isConsultation, farmGroupResourceKind, validationCuaderno));

            // The rule's result is merged into the event's own result rather than replacing it.
            e.BusinessResult.Merge(businessResult);
		}

		/// <summary>
		/// Called when deleting on current items
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">DeleteRequestMessageEventArgs</param>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<FertilizerView> e)
		{
			// The delete message is asked for the read-only case only when at least one selected
			// item is read-only. With no selection the normal message is used.
			if ((this.CurrentItems != null) && (this.CurrentItems.SelectedItems != null) && this.CurrentItems.SelectedItems.Any())
			{
				if (this.CurrentItems.SelectedItems.Any(item => item.IsReadOnly))
				{
					e.Message = new FertilizerDeleteManager(this).GetDeleteRequestMessage(true);
				}
				else
				{
					e.Message = new FertilizerDeleteManager(this).GetDeleteRequestMessage(false);
				}
			}
			else
			{
				e.Message = new FertilizerDeleteManager(this).GetDeleteRequestMessage(false);
			}
		}

		#endregion

		#region Unit Notify

		/// <summary>
		/// Notifier module
		/// Display foot elements
		/// Set visibility the elements according to the context
		/// Case OrganicFertilizer : Set the visibility of the 'Active content of fertilizer'
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">UnitFooterNotifierEventArgs</param>
		private void InputFertilizerModule_Notified(object sender, UnitFooterNotifierEventArgs e)
		{
			// Null arguments and the Unknown level are ignored.
			if (e == null || e.NotifierLevel == FooterNotifierLevel.Unknown)
			{
				return;
			}

			switch (e.NotifierLevel)
			{
				case FooterNotifierLevel.ExecuteMethod:
					// ExecuteMethod adds a unit using the entity id and supply unit kind carried
					// by the notification.
					AddUnit(e.AddedEntityId, e.SupplyUnitKind);
					break;

				case FooterNotifierLevel.DisplayMethod:
					// DisplayMethod only reports that the action can run. Any other level does
					// nothing.
					e.CanExecute = true;
					break;
				default:
					break;
			}
		}

		#endregion

		#endregion
	}
}
