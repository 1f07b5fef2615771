/*
 * Handles the lookup and footer notifications of the grouped plot input module, and fills
 * crop-dependent defaults on its view. LookupSpecification_Initialize builds the specification
 * lookup parameters from the farm groups in GroupedPlotFilter and from the current item's
 * specification rows. FootLookupNotifications subscribes one handler per footer notifier. Each
 * handler reacts to three notifier levels: whether the add command is shown, what context the add
 * form receives, and writing the id of a newly added entity onto CurrentItem inside BeginEdit.
 * ReinitializeDefaultValues clears crop-dependent view fields, and InitializeDefaultValues refills
 * them from the crop lookup according to GroupedPlotFilter.InfoLevel.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Defines the input module for grouped plot.
	/// </summary>
	public partial class InputGroupedPlotModule : UIItemModule<Common.Parcels.Plot.GroupedPlot, GroupedPlotView>
	{
		/// <summary>
		/// Notification receiver for lookup specification.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs{LookupSpecificationFilter}"/> instance containing the event data.</param>
		private void LookupSpecification_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
		{
			// Loads only the farm groups named in GroupedPlotFilter.FarmGroupIds, at the
			// denormalized level that the CompanyId read below relies on.
			var filter = new LookupFarmGroupFilter
			{
				IdsToLoad = GroupedPlotFilter.FarmGroupIds,
				LoadingLevel = LoadingLevel.BaseWithDenormalizedData
			};
			var resultFarms = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities(filter);
			// The result is checked before its Value is enumerated.
			CheckBusinessResult(resultFarms);

			// Only whether the groups span one company or several matters, so the loop stops once
			// a second distinct company id appears. Example: groups from companies A, A, B give a
			// count of 2 at the third group and exit.
			HashSet<Guid> companyIds = new HashSet<Guid>();
			foreach (LookupFarmGroup farmGroup in resultFarms.Value)
			{
				if (!companyIds.Contains(farmGroup.CompanyId))
				{
					companyIds.Add(farmGroup.CompanyId);
				}

				if (companyIds.Count > 1)
				{
					break;
				}
			}

			e.Params.IsOnlyVisible = true;
			// With exactly one company, the lookup is narrowed to the first farm id of the filter,
			// which requires FarmIds to hold at least one id. With zero or several companies,
			// FarmIds is an empty list.
			if (companyIds.Count == 1)
			{
				e.Params.FarmIds = new List<Guid> { GroupedPlotFilter.FarmIds.ElementAt(0) };
			}
			else
			{
				e.Params.FarmIds = new List<Guid>();
			}

			// When the lookup opens with typed criteria, their text becomes FilterValue at the
			// lighter Base level. Otherwise BaseWithDisplay is requested.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Base;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else
			{
				e.Params.LoadingLevel = LoadingLevel.BaseWithDisplay;
			}

			// AffectedIds is created only when absent, so ids already supplied by the caller are
			// kept and the loop below can append.
			if (e.Params.AffectedIds == null)
			{
				e.Params.AffectedIds = new List<Guid>();
			}

			e.Params.FarmGroupIds = GroupedPlotFilter.FarmGroupIds.ToList();
			// Adds the specification ids of every other non-empty row, excluding the selected
			// row's id. Example: rows S1, S2, S3 with S2 selected add S1 and S3. With no selected
			// row, nothing is added.
			if (CurrentItem.Specifications != null)
			{
				foreach (var specification in CurrentItem.Specifications)
				{
					if (!specification.SpecificationId.IsNullOrEmpty() && CurrentItem.Specifications.CurrentItem != null && CurrentItem.Specifications.CurrentItem.SpecificationId != specification.SpecificationId)
					{
						e.Params.AffectedIds.Add(specification.SpecificationId);
					}
				}
			}
		}

		/// <summary>
		/// Initialize soil analysis footer notification action.
		/// </summary>
		private void FootLookupNotifications()
		{
			// Each call adds another subscription, so calling this twice would run every handler
			// twice per notification. The overloaded InputGroupedPlotModule_Notified targets are
			// chosen by the event-args type of each notifier. The crop notifier has no overload of
			// its own; the general FooterNotifierEventArgs overload is the one that tests for
			// CropFooterNotifierEventArgs.
			InstanceFor<UINotifier<SoilAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notified += InputGroupedPlotModule_Notified;
			InstanceFor<UINotifier<LeafAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.LeafAnalysisFooterNotifierDescription).Notified += LeafAnalysisFooter_Notified;
			InstanceFor<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisFooterNotifierDescription).Notified += IrrigationWaterAnalysisFooter_Notified;
			InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += InputGroupedPlotModule_Notified;
			InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += InputGroupedPlotModule_Notified;
			InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputGroupedPlotModule_Notified;
		}

		/// <summary>
		/// Invoked when a notification is emitted by the lookup unit footer.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="UnitFooterNotifierEventArgs"/> instance containing the event data.</param>
		private void InputGroupedPlotModule_Notified(object sender, UnitFooterNotifierEventArgs e)
		{
			// A null argument or the None level is ignored. The unit add command is always
			// visible, and the access step passes no context.
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						e.CanExecute = true;

						break;

					case FooterNotifierLevel.AddCommandAccess:
						break;

					case FooterNotifierLevel.EntityAdded:
						if (CurrentItem != null)
						{
							// The cache is invalidated first so the freshly added unit can be
							// found. Its id is assigned only if the lookup returns it.
							InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
							var unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.AddedEntityId);
							if (unit != null)
							{
								// Which field receives the unit depends on which unit lookup is
								// open. The yield flag is checked first, so it wins if both are
								// set, and with neither set nothing is assigned.
								if (_isYieldUnitLookupOpening)
								{
									CurrentItem.BeginEdit();
									CurrentItem.YieldUnitId = e.AddedEntityId;
								}
								else if (_isResidueYieldUnitLookupOpening)
								{
									CurrentItem.BeginEdit();
									CurrentItem.ResidueYieldUnitId = e.AddedEntityId;
								}
							}
						}

						break;
				}
			}
		}

		private void LeafAnalysisFooter_Notified(object sender, LeafAnalysisFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						// The add command is shown only when the user holds the creation right for
						// function code "238", the same code the irrigation water handler checks.
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "238");
						break;

					case FooterNotifierLevel.AddCommandAccess:
						// Passes the first farm group of the filter and marks the add as coming
						// from a plot. First() requires at least one farm group id.
						e.FarmGroupId = GroupedPlotFilter.FarmGroupIds.First();
						e.IsAddedFromPlot = true;
						break;

					case FooterNotifierLevel.EntityAdded:
						// BeginEdit precedes the assignment so the new analysis id is recorded as
						// an edit of the current item. Unlike the unit handler, CurrentItem is not
						// null-checked here.
						CurrentItem.BeginEdit();
						CurrentItem.LeafAnalysisId = e.AddedEntityId;
						break;
				}
			}
		}

		private void IrrigationWaterAnalysisFooter_Notified(object sender, IrrigationWaterAnalysisFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						// Visibility, access and assignment mirror the leaf analysis handler; only
						// the target field differs.
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "238");
						break;

					case FooterNotifierLevel.AddCommandAccess:
						e.FarmGroupId = GroupedPlotFilter.FarmGroupIds.First();
						e.IsAddedFromPlot = true;
						break;

					case FooterNotifierLevel.EntityAdded:
						CurrentItem.BeginEdit();
						CurrentItem.IrrigationWaterAnalysisId = e.AddedEntityId;
						break;
				}
			}
		}

		/// <summary>
		/// Invoked when a notification is emitted by the lookup footer.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="SoilAnalysisFooterNotifierEventArgs"/> instance containing the event data.</param>
		private void InputGroupedPlotModule_Notified(object sender, SoilAnalysisFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						// Sets CanExecute to the result of the creation-right check for function
						// code "6".
						if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "6"))
						{
							e.CanExecute = true;
						}
						else
						{
							e.CanExecute = false;
						}

						break;

					case FooterNotifierLevel.AddCommandAccess:
						e.FarmGroupId = GroupedPlotFilter.FarmGroupIds.First();
						e.IsAddedFromPlot = true;
						break;

					case FooterNotifierLevel.EntityAdded:
						// The soil analysis cache is invalidated and the new entity reloaded
						// before its id is assigned. The id is written before ThrowBusinessResult
						// runs, so it is already set on CurrentItem if the load reported a
						// failure.
						InstanceFor<LookupSoilAnalysisDataProvider>(LookupSoilAnalysisDataProvider.Description).Invalidate();
						var filter = new LookupSoilAnalysisFilter
						{
							IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
							LoadingLevel = LoadingLevel.BaseWithDenormalizedData
						};

						BusinessResult result;
						var soilAnalyses = InstanceFor<LookupSoilAnalysisDataProvider>(LookupSoilAnalysisDataProvider.Description).GetEntities(filter, out result);
						CurrentItem.BeginEdit();
						CurrentItem.SoilAnalysisId = e.AddedEntityId;
						ThrowBusinessResult(result);
						break;
				}
			}
		}

		/// <summary>
		/// Invoked when a notification is emitted by the footer.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="FooterNotifierEventArgs"/> instance containing the event data.</param>
		private void InputGroupedPlotModule_Notified(object sender, FooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						// Crop creation is gated by function code "91".
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");
						break;

					case FooterNotifierLevel.AddCommandAccess:
						break;

					case FooterNotifierLevel.EntityAdded:
						// Both crop and variety caches are invalidated, so lookups opened
						// afterwards reload from the provider.
						InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).Invalidate();
						InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Invalidate();
						var cropFilter = new LookupCropFilter
						{
							IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
							LoadingLevel = LoadingLevel.BaseWithDenormalizedData,
							DataKinds = DataKinds.Application,
							CropInfoLevels = LookupCropInfoLevels.Base
						};

						BusinessResult result;
						var cropList = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(cropFilter, out result);
						CurrentItem.BeginEdit();

						// Only crop args whose CommandParameter equals "NextCrop" set NextCropId.
						// Any other args or parameter, including null, set CropId. As in the soil
						// handler, the id is assigned before the load result is thrown.
						if (e is CropFooterNotifierEventArgs && (e as CropFooterNotifierEventArgs).CommandParameter != null && (e as CropFooterNotifierEventArgs).CommandParameter.Equals("NextCrop"))
						{
							CurrentItem.NextCropId = e.AddedEntityId;
						}
						else
						{
							CurrentItem.CropId = e.AddedEntityId;
						}

						ThrowBusinessResult(result);
						break;
				}
			}
		}

		/// <summary>
		/// Invoked when a notification is emitted by the footer.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="VarietyFooterNotifierEventArgs"/> instance containing the event data.</param>
		private void InputGroupedPlotModule_Notified(object sender, VarietyFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.AddCommandVisibility:
						// Variety creation is gated by function code "92".
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92");
						break;

					case FooterNotifierLevel.AddCommandAccess:
						break;

					case FooterNotifierLevel.EntityAdded:
						InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Invalidate();

						// An empty id skips the reload, but VarietyId is still assigned below, so
						// an empty id clears the field.
						if (e.AddedEntityId != Guid.Empty)
						{
							var varietyFilter = new LookupVarietyFilter
							{
								IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
								LoadingLevel = LoadingLevel.BaseWithDenormalizedData,
								DataKinds = DataKinds.Application
							};

							CheckBusinessResult(InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(varietyFilter));
						}

						CurrentItem.BeginEdit();
						CurrentItem.VarietyId = e.AddedEntityId;
						break;
				}
			}
		}

		/// <summary>
		/// Initialize the property change events.
		/// </summary>
		private void PropertyChangeEvents()
		{
			// Subscribes to the view's property descriptors. The crop id has both a Changing and a
			// Changed handler; the variety and yield unit ids have only Changed.
			GroupedPlotView.CropIdProperty.Changed += CropIdProperty_Changed;
			GroupedPlotView.CropIdProperty.Changing += CropIdProperty_Changing;
			GroupedPlotView.VarietyIdProperty.Changed += VarietyIdProperty_Changed;
			GroupedPlotView.YieldUnitIdProperty.Changed += YieldUnitIdProperty_Changed;
		}

		/// <summary>
		/// Reset default values.
		/// </summary>
		/// <param name="groupedPlotView">The grouped plot view.</param>
		private static void ReinitializeDefaultValues(GroupedPlotView groupedPlotView)
		{
			// Clears every crop-dependent field. Nullable fields become null.
			groupedPlotView.SowingDate = null;
			groupedPlotView.HarvestingDate = null;
			groupedPlotView.DestructionDate = null;
			groupedPlotView.VarietyId = null;
			groupedPlotView.DestinationId = null;
			groupedPlotView.IsGrazedByDairyCows = null;
			groupedPlotView.ObjectiveYield = null;
			// The yield units are reset to Guid.Empty rather than null. InitializeDefaultValues
			// treats empty as unset through IsNullOrEmpty, so the crop's yield unit is applied
			// after a reset.
			groupedPlotView.YieldUnitId = Guid.Empty;
			groupedPlotView.RealizedYield = null;
			groupedPlotView.RealizedYieldUnitId = null;
			groupedPlotView.ResidueYield = null;
			groupedPlotView.ResidueYieldUnitId = Guid.Empty;
			groupedPlotView.DestructionModeId = null;
			groupedPlotView.ResiduesId = null;
			groupedPlotView.RegrowthId = null;
			groupedPlotView.FertiCropId = null;
		}

		/// <summary>
		/// Initializes the default values of the specified <paramref name="groupedPlotView"/> using the <paramref name="cropId"/>.
		/// </summary>
		/// <param name="groupedPlotView">The GroupedPlot view.</param>
		/// <param name="cropId">The crop id.</param>
		private void InitializeDefaultValues(GroupedPlotView groupedPlotView, Guid? cropId)
		{
			// A null crop id, or an id the crop lookup does not return, leaves the view untouched.
			if (!cropId.HasValue)
			{
				return;
			}

			var cropItem = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(cropId.Value);
			if (cropItem == null)
			{
				return;
			}

			// The crop's yield unit is applied only when the view has none, so a unit already
			// chosen is kept.
			if (groupedPlotView.YieldUnitId.IsNullOrEmpty())
			{
				InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(cropItem.YieldUnitId);
				groupedPlotView.YieldUnitId = cropItem.YieldUnitId;
			}

			// The objective yield is copied only when unset. The realized yield is always cleared
			// because it belongs to the previous crop.
			if (!groupedPlotView.ObjectiveYield.HasValue)
			{
				groupedPlotView.ObjectiveYield = cropItem.ObjectiveYield;
			}

			groupedPlotView.RealizedYield = null;

			// Extra defaults depend on the info level. Both main-and-secondary levels delegate to
			// InitializeMainAndSecondaryCropDefaultValues.
			if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.MainAndSecondaryCropping || GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.MainAndSecondaryCroppingWithCropDefaultValues)
			{
				InitializeMainAndSecondaryCropDefaultValues(groupedPlotView, cropItem);
			}

			if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.DestructionCropping || GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.DestructionCroppingWithCropDefaultValues)
			{
				// For the destruction levels, the crop's destruction mode is copied only if the
				// view has none and the crop defines one. Example: view null and crop M gives M;
				// view N and crop M keeps N.
				if (!groupedPlotView.DestructionModeId.HasValue && cropItem.DestructionModeId.HasValue)
				{
					groupedPlotView.DestructionModeId = cropItem.DestructionModeId;
				}
			}
		}
	}
}
