/*
 * Sets up and runs the generation of a destination harvest year's plots, taken either from a
 * source year's used plots or from its islets, for each farm in the shared default filter.
 * LoadData fills CurrentItem from the saved settings, the access rights and the last harvest years
 * that have plots and islets. The property-changed handlers keep PlotCount (through
 * CalculatePlotCountToGenerate) and IsDestinationHarvestYearAvailable up to date, and together
 * these two values decide whether the Ok command can run. Validating takes a snapshot of the
 * chosen options into ParcelsGenerationSettings and checks the destination year. GenerateParcels
 * then creates the year if it is missing, generates islets once, and copies plots, SIEs, SNAs and
 * actions farm by farm, stopping at the first failed step. The harvest-year lookup caches are
 * cleared and reloaded both after generation and when the list footer reports a newly created
 * year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using PropertyDescription = Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot 
{
	/// <summary>
	/// Built with the ReadOnly base option; CurrentEntity holds the settings loaded in LoadData,
	/// and CurrentItem is the edited view that all handlers below read and write.
	/// </summary>
	public class ParcelsGenerationModule : UIItemModule<ParcelsGenerationSettings, ParcelsGenerationSettingsView>
	{
		/// <summary>
		/// ActiveSheetId : l'ID de la feuille active
		/// </summary>
		public Guid? ActiveSheetId { get; set; }


		/// <summary>
		/// Recomputed whenever DestinationHarvestYearId changes; the year is looked up in the
		/// available-years provider, not in the application-wide one used by the source labels.
		/// </summary>
		[DependOn("CurrentItem.DestinationHarvestYearId")]
		public string ChangeCurrentHarvestYearLabel
		{
			get
			{
				// Stays empty when no destination is picked or the lookup does not know the id, so
				// the resource text is then formatted with an empty year.
				string yearIdText = string.Empty;

				if (CurrentItem.DestinationHarvestYearId != Guid.Empty)
				{
					// The same provider instance is used by DestinationHarvestYearAvailable, the
					// footer notifier and AddNewHarvestYear, so clearing it in one place affects
					// all of them.
					LookupHarvestYear _destinationHarvestYear = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(CurrentItem.DestinationHarvestYearId);

					if(_destinationHarvestYear != null)
					{
					yearIdText = _destinationHarvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.ChangeCurrentHarvestYear", yearIdText);
			}
		}

		/// <summary>
		/// Looks the source year up in the application-wide lookup and returns an empty label,
		/// rather than a formatted one, when that lookup finds nothing.
		/// </summary>
		[DependOn("CurrentItem.PlotSourceHarvestYearId")]
		public string CropsOfYearLabel
		{
			get
			{
				LookupHarvestYear _sourceHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.PlotSourceHarvestYearId);

				if (_sourceHarvestYear == null) return string.Empty;

				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.TakeBackCrops", _sourceHarvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Same lookup and fallback as CropsOfYearLabel, with a different resource key; the key
		/// here has no %Activity% segment.
		/// </summary>
		[DependOn("CurrentItem.PlotSourceHarvestYearId")]
		public string IsSIEKeptLabel
		{
			get
			{
				LookupHarvestYear _sourceHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.PlotSourceHarvestYearId);

				if (_sourceHarvestYear == null) return string.Empty;

				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.ParcelsGenerationForm.TakeBackSIE", _sourceHarvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Same lookup and fallback as the two labels above, formatted with the actions resource.
		/// </summary>
		[DependOn("CurrentItem.PlotSourceHarvestYearId")]
		public string IsRetakeRealizedActionsLabel
		{
			get
			{
				LookupHarvestYear _sourceHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.PlotSourceHarvestYearId);

				if (_sourceHarvestYear == null) return string.Empty;

				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.ParcelsGenerationForm.TakeBackActions", _sourceHarvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// PlotCount is set only by CalculatePlotCountToGenerate, so this label follows each
		/// recount.
		/// </summary>
		[DependOn("CurrentItem.PlotCount")]
		public string PlotCountCreateLabel
		{
			get
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.ParcelsGenerationForm.NumberOfPlotsCreate", CurrentItem.PlotCount);
			}
		}

		/// <summary>
		/// Returns None while the destination is null or empty and Read once one is chosen, so the
		/// override for "new year becomes current" only applies after a destination exists.
		/// </summary>
		public Rights.RightType IsNewHarvestYearBecomeCurrentOverrideRightType
		{
			get 
			{ 
				if (GuidHelper.IsNullOrEmpty(CurrentItem.DestinationHarvestYearId)) 
				{
					return Rights.RightType.None;
				}
				else
				{
					return Rights.RightType.Read;
				}				
			}
		}

		#region ParcelsGenerationDefaultFilterSettings

		/// <summary>
		/// Shared filter that supplies FarmIds, FarmGroupIds and HarvestYearId to every service
		/// call here. It must be set before LoadData runs, and it is changed in place by
		/// SourceHarvestYearIdProperty_Changed and SetNewHarvestYearCurrent.
		/// </summary>
		public DefaultFilterSettings ParcelsGenerationDefaultFilterSettings { get; set; }

		#endregion

		#region ParcelsGenerationSettings

		/// <summary>
		/// Options snapshot passed to the generation services; it is rebuilt in LoadData and in
		/// Validating, so GenerateParcels and SetNewHarvestYearCurrent see the values as of the
		/// last validation, not later edits to CurrentItem.
		/// </summary>
		public ParcelsGenerationSettings ParcelsGenerationSettings { get; set; }

		#endregion

		/// <summary>
		/// Collapsed only when function "24" has right None; LoadData uses the same test to move
		/// the source away from Island.
		/// </summary>
		public static Visibility IsletOverrideVisibility
		{
			get
			{
				if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("24").RightType == Rights.RightType.None)
				{
					return Visibility.Collapsed;
				}
				else return Visibility.Visible;
			}
		}

		/// <summary>
		/// Visible only when both functions have exactly Read, so any other value on either one
		/// collapses it; LoadData applies the negation of this test to force IsSIEKept to No.
		/// </summary>
		public static Visibility SieOverrideVisibility
		{
			get
			{
				if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("138").RightType == Rights.RightType.Read &&
					Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("189").RightType == Rights.RightType.Read)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Visible only when the helper reports a creation right on function "99" for the current
		/// function manager.
		/// </summary>
		public static Visibility TakeBackActionsOverrideVisibility
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "99"))
				{
					return Visibility.Visible;
				}
				else return Visibility.Collapsed;
			}
		}

        #region IsDestinationHarvestYearAvailable
        /// <summary>
        /// Written only by DestinationHarvestYearAvailable and read by the Ok gate in
        /// Manager_PreviewCommandCanExecute.
        /// </summary>
        public bool IsDestinationHarvestYearAvailable { get; set; }
        #endregion

        /// <summary>
        /// Wires the lookups, property handlers, validation, command gate and footer notifier;
        /// every recount and availability check below runs from these subscriptions.
        /// </summary>
        public ParcelsGenerationModule()
			: base(UIModuleBaseOptions.ReadOnly)
		{
			// The destination lookup binds to the overload that takes
			// AvailableLookupHarvestYearFilter and the two source lookups bind to the one that
			// takes LookupHarvestYearFilter; overload resolution picks them by each event's
			// argument type.
			AvailableLookupHarvestYearModule.LookupEvents[ParcelsGenerationSettingsView.DestinationHarvestYearIdProperty].Initialize += ParcelsGenerationModule_Initialize;
			LookupHarvestYearModule.LookupEvents[ParcelsGenerationSettingsView.PlotSourceHarvestYearIdProperty].Initialize += ParcelsGenerationModule_Initialize;
			LookupHarvestYearModule.LookupEvents[ParcelsGenerationSettingsView.IsletSourceHarvestYearIdProperty].Initialize += ParcelsGenerationModule_Initialize;

			// Both source pickers share one handler, so changing either one rewrites the shared
			// filter's HarvestYearId and recounts; the last picker changed wins.
			ParcelsGenerationSettingsView.PlotSourceHarvestYearIdProperty.Changed += SourceHarvestYearIdProperty_Changed;
            ParcelsGenerationSettingsView.IsletSourceHarvestYearIdProperty.Changed += SourceHarvestYearIdProperty_Changed;
            ParcelsGenerationSettingsView.DestinationHarvestYearIdProperty.Changed += DestinationHarvestYearIdProperty_Changed;
			ParcelsGenerationSettingsView.IsCropsKeptProperty.Changed += IsCropsKeptProperty_Changed;
			ParcelsGenerationSettingsView.SourceProperty.Changed += SourceProperty_Changed;
			// Validation runs before the Ok action and is where the settings snapshot and the
			// destination checks happen.
			ParcelsGenerationSettingsView.ParcelsGenerationSettingsViewInstance.Validating += ParcelsGenerationSettingsViewInstance_Validating;
			// Decides whether Ok is enabled from PlotCount and IsDestinationHarvestYearAvailable.
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;

			// Receives notifications when a harvest year is created from the available-years list
			// footer.
			InstanceFor<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AvailableHarvestYearFooterNotifierDescription).Notified += new EventHandler<AvailableHarvestYearFooterNotifierEventArgs>(ParcelsGenerationModule_Notified);
		}

		/// <summary>
		/// IsCropsKept decides the isCropFilter flag passed to the plot count, so the count has to
		/// be redone.
		/// </summary>
		private void IsCropsKeptProperty_Changed(object sender, PropertyDescription.UpdatablePropertyChangedEventArgs<ParcelsGenerationSettings, ParcelsGenerationSettingsView, short> e)
		{
			CalculatePlotCountToGenerate();
		}

		/// <summary>
		/// Méthode permettant de gérer la réception d'une notification => utilisé après la création d'une année récolte
		/// </summary>
		private void ParcelsGenerationModule_Notified(object sender, AvailableHarvestYearFooterNotifierEventArgs e)
		{
			// Null arguments and level None are ignored; Master and Detail only allow the footer
			// command, and only Cascade changes state here.
			if (e == null || e.NotifierLevel == FooterNotifierLevel.None) return;

			switch (e.NotifierLevel)
			{
				case FooterNotifierLevel.Master:
					e.CanExecute = true;
					break;
				case FooterNotifierLevel.Detail:
					e.CanExecute = true;
					break;
				case FooterNotifierLevel.Cascade:
					// Acts only for a created year that is visible and has a non-empty id. Both
					// caches are cleared and reloaded before the id is selected, and the
					// available-years reload uses FullObject while the other reloads use
					// MinimumData.
					if (e.AddedEntityId != Guid.Empty && e.CreatedHarvestYear != null && e.CreatedHarvestYear.IsVisible == ConstantForBoolean.YesShort)
					{
						//MAJ des caches
						InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).Clear();
						LookupHarvestYearDataProvider dataProviderHarvest = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
						LookupHarvestYearFilter dataFilterHarvest = new LookupHarvestYearFilter { LoadingLevel = LoadingLevel.MinimumData };
						dataProviderHarvest.GetEntities(dataFilterHarvest, out BusinessResult resultHarvest);
						ThrowBusinessResult(resultHarvest);

						InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).Clear();
						AvailableLookupHarvestYearDataProvider dataProviderAvailable = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription);
						AvailableLookupHarvestYearFilter dataFilterAvailable = new AvailableLookupHarvestYearFilter { LoadingLevel = LoadingLevel.FullObject, HarvestYearUsage = HarvestYearUsage.WithPluriannualRate, FarmIds = ParcelsGenerationDefaultFilterSettings.FarmIds };
						dataProviderAvailable.GetEntities(dataFilterAvailable, out resultHarvest);
						ThrowBusinessResult(resultHarvest);
						
						// Puts the item into edit mode before the assignment, as LoadData and
						// SourceProperty_Changed do; the assignment then fires
						// DestinationHarvestYearIdProperty_Changed.
						CurrentItem.BeginEdit();
						CurrentItem.DestinationHarvestYearId = e.AddedEntityId;
					}
					break;
			}
		}

		/// <summary>
		/// Refreshes both values that the Ok gate reads.
		/// </summary>
		private void DestinationHarvestYearIdProperty_Changed(object sender, PropertyDescription.UpdatablePropertyChangedEventArgs<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid> e)
		{
            DestinationHarvestYearAvailable();
            CalculatePlotCountToGenerate();
		}

		/// <summary>
		/// Queries the available years with the same farm and usage filter as the destination
		/// lookup, collects their ids, and sets the flag to true only when the current destination
		/// id is among them.
		/// </summary>
		private void DestinationHarvestYearAvailable()
		{
            AvailableLookupHarvestYearDataProvider dataProvider = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription);
            AvailableLookupHarvestYearFilter dataFilter = new AvailableLookupHarvestYearFilter { LoadingLevel = LoadingLevel.MinimumData, HarvestYearUsage = HarvestYearUsage.WithPluriannualRate, FarmIds = ParcelsGenerationDefaultFilterSettings.FarmIds };
            IEnumerable<LookupHarvestYear> harvestYearUsageList = dataProvider.GetEntities(dataFilter, out BusinessResult result);
            List<Guid> harvestYearIds = new List<Guid>();
            foreach (var harvestYear in harvestYearUsageList)
            {
                harvestYearIds.Add(harvestYear.Id);
            }
            // The business result is thrown only after the returned entities have been enumerated
            // into the id list.
            ThrowBusinessResult(result);

            if (harvestYearIds.Contains(CurrentItem.DestinationHarvestYearId))
                IsDestinationHarvestYearAvailable = true;
            else
                IsDestinationHarvestYearAvailable = false;
        }
		/// <summary>
		/// Only the Ok command is affected. For example, PlotCount 12 with an unavailable
		/// destination disables it, PlotCount 0 disables it whatever the destination, and all other
		/// commands keep their state.
		/// </summary>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			if (e.Command.Equals(Windows.Input.UICommands.Ok))
			{
				e.CanExecute = true;
				if (CurrentItem.PlotCount > 0)
				{
                    if (IsDestinationHarvestYearAvailable)
                        e.CanExecute = true;
                    else
                        e.CanExecute = false;
                }
				else
				{
					e.CanExecute = false;
				}
            }
		}

		/// <summary>
		/// For the two source lookups: only visible years are offered. Typed filter criteria switch
		/// the load to IdOnly, filtered on the criteria text; an Insert trigger loads MinimumData;
		/// any other trigger keeps the default loading level.
		/// </summary>
		private void ParcelsGenerationModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
		{
			e.Params.GetOnlyVisible = true;

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.IdOnly;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Insert)
			{
				e.Params.LoadingLevel = LoadingLevel.MinimumData;
			}
		}

		/// <summary>
		/// Pushes the picked id into the shared filter, which later calls read through
		/// ParcelsGenerationDefaultFilterSettings.
		/// </summary>
		private void SourceHarvestYearIdProperty_Changed(object sender, PropertyDescription.UpdatablePropertyChangedEventArgs<ParcelsGenerationSettings, ParcelsGenerationSettingsView, Guid> e)
		{
			ParcelsGenerationDefaultFilterSettings.HarvestYearId = e.CurrentValue;
			CalculatePlotCountToGenerate();
		}

		/// <summary>
		/// An islet source cannot keep crops or SIEs, so both are forced to No before the recount,
		/// which then counts islets instead of plots.
		/// </summary>
		private void SourceProperty_Changed(object sender, PropertyDescription.UpdatablePropertyChangedEventArgs<ParcelsGenerationSettings, ParcelsGenerationSettingsView, ParcelsGenerationSource> e)
		{
			if (e.CurrentValue == ParcelsGenerationSource.Island)
			{
				CurrentItem.BeginEdit();
				CurrentItem.IsCropsKept = ConstantForBoolean.NoShort;
				CurrentItem.IsSIEKept = ConstantForBoolean.NoShort;
			}

			CalculatePlotCountToGenerate();
			// Clears the business errors on the item, so messages raised under the previous source
			// are removed after the switch.
			CurrentItem.ClearBusinessResult();
		}

		/// <summary>
		/// Takes the snapshot that GenerateParcels will use, then blocks on a destination that
		/// already has actions. A destination that already has plots needs a Yes from the user;
		/// answering No adds an error with an empty message, which cancels the action without
		/// showing any text. An id the lookup does not know skips both checks.
		/// </summary>
		private void ParcelsGenerationSettingsViewInstance_Validating(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<ParcelsGenerationSettings, ParcelsGenerationSettingsView> e)
		{
			ParcelsGenerationSettings = new ParcelsGenerationSettings
			{
				SettingsId = CurrentEntity.SettingsId,
				Source = CurrentItem.Source,
				IsCropsKept = CurrentItem.IsCropsKept,
				IsNewHarvestYearBecomeCurrent = CurrentItem.IsNewHarvestYearBecomeCurrent,
				IsSIEKept = CurrentItem.IsSIEKept,
				IsRetakeRealizedActions = CurrentItem.IsRetakeRealizedActions,
			};

			var DestinationHarvest = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(CurrentItem.DestinationHarvestYearId);
			// Any HasAction value other than No counts as having actions, and the early return
			// skips the plot question.
			if (DestinationHarvest != null && DestinationHarvest.HasAction != ConstantForBoolean.NoShort)
			{
				e.BusinessResult.AddError(BusinessErrorKindsPV.FieldRef.FieldRefBase, "Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.DestinationHasAction");
				return;
			}

			if (DestinationHarvest != null && DestinationHarvest.HasPlot != ConstantForBoolean.NoShort)
				if (Windows.DialogBox.ShowMessage("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.DestinationHasPlot", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
					e.BusinessResult.AddError(BusinessErrorKindsPV.FieldRef.FieldRefBase, string.Empty);
		}

		/// <summary>
		/// For the destination lookup: the same loading-level rules as the source overload, and it
		/// always restricts to the filter's farms and to pluriannual-rate usage. These match the
		/// queries in LoadData and DestinationHarvestYearAvailable, so the list and the
		/// availability flag agree; unlike the source overload, it does not set GetOnlyVisible.
		/// </summary>
		private void ParcelsGenerationModule_Initialize(object sender, InitializeLookupModuleEventArgs<AvailableLookupHarvestYearFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.IdOnly;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Insert)
			{
				e.Params.LoadingLevel = LoadingLevel.MinimumData;
			}

			e.Params.FarmIds = ParcelsGenerationDefaultFilterSettings.FarmIds;
			e.Params.HarvestYearUsage = HarvestYearUsage.WithPluriannualRate;
		}

		/// <summary>
		/// Fills CurrentItem with defaults in a fixed order: the saved settings, the source mode
		/// from the sheet and rights, the SIE right, the snapshot, the source years, a count, the
		/// destination year, and finally a possible switch to islets. It needs
		/// ParcelsGenerationDefaultFilterSettings and, optionally, ActiveSheetId set beforehand.
		/// </summary>
		public void LoadData()
		{
			BusinessResult result = new BusinessResult();
			IEnumerable<Guid> destinationHarvestYearIdList = null;
			// Fallback destination, taken from the text form of the filter's current harvest year.
			Guid defaultHarvestYearId = new Guid(ParcelsGenerationDefaultFilterSettings.HarvestYearId.ToString());

			// The saved settings become the entity; the rules below then override some of its
			// fields in edit mode.
			CurrentEntity = SettingsManager.GetSettings<ParcelsGenerationSettings>();

			CurrentItem.BeginEdit();

			LookupSheet activeSheet = null;
			if (ActiveSheetId.HasValue)
			{
				activeSheet = InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(ActiveSheetId.Value);
			}

			// A digital-soil active sheet starts the dialog on the islet source.
			if (activeSheet != null && activeSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.DigitalSoil)
			{
				CurrentItem.Source = ParcelsGenerationSource.Island;
			}

			// Without right on function "24", islets are not allowed, so the source falls back to
			// used plots (the same test as IsletOverrideVisibility).
			if (CurrentItem.Source == ParcelsGenerationSource.Island && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("24").RightType == Rights.RightType.None)
			{
				CurrentItem.Source = ParcelsGenerationSource.PlotUsage;
			}

			// Unless both functions have exactly Read, keeping SIEs is turned off (the opposite of
			// SieOverrideVisibility).
			if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("138").RightType != Rights.RightType.Read
				|| Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("189").RightType != Rights.RightType.Read)
			{
				CurrentItem.IsSIEKept = ConstantForBoolean.NoShort;
			}

			// Each service call below overwrites result; a failure skips the remaining defaults,
			// and that failed result is thrown by the last line of the method.
			if (result.IsSuccess)
			{
				ParcelsGenerationSettings = new ParcelsGenerationSettings
				{
					SettingsId = CurrentEntity.SettingsId,
					Source = CurrentItem.Source,
					IsCropsKept = CurrentItem.IsCropsKept,
					IsNewHarvestYearBecomeCurrent = CurrentItem.IsNewHarvestYearBecomeCurrent,
					IsSIEKept = CurrentItem.IsSIEKept,
					IsRetakeRealizedActions = CurrentItem.IsRetakeRealizedActions,
				};

                // May be null when no year has plots for these farms; each use below checks for
                // that.
                HarvestYear lastHarvestYearWithPlots = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.GetLastHarvestYearWithPlots(ParcelsGenerationDefaultFilterSettings.FarmIds, out result);
				if (result.IsSuccess)
				{
					HarvestYear lastHarvestYearWithIslets = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.GetLastHarvestYearWithIslets(ParcelsGenerationDefaultFilterSettings.FarmIds, out result);

					// Plot source starts at the filter's year; the islet source is set next to the
					// last year with islets, or to the filter's year if none exists.
					if (result.IsSuccess)
					{
						//Valeurs par défaut
						CurrentItem.PlotSourceHarvestYearId = new Guid(ParcelsGenerationDefaultFilterSettings.HarvestYearId.ToString());
						if (lastHarvestYearWithIslets != null)
						{
							CurrentItem.IsletSourceHarvestYearId = new Guid(lastHarvestYearWithIslets.Id.ToString());
						}
						else
						{
							CurrentItem.IsletSourceHarvestYearId = new Guid(ParcelsGenerationDefaultFilterSettings.HarvestYearId.ToString());
						}

						// The count has to run now because PlotCount == 0 selects the branch below
						// that moves the plot source.
						CalculatePlotCountToGenerate();

						AvailableLookupHarvestYearDataProvider dataProvider2 = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription);
						AvailableLookupHarvestYearFilter dataFilter2 = new AvailableLookupHarvestYearFilter { LoadingLevel = LoadingLevel.MinimumData, HarvestYearUsage = HarvestYearUsage.WithPluriannualRate, FarmIds = ParcelsGenerationDefaultFilterSettings.FarmIds };
						IEnumerable<LookupHarvestYear> nextHarvestYears = dataProvider2.GetEntities(dataFilter2, out result);

						if (result.IsSuccess)
						{
							// When islets are the source or the default year has no plots, the
							// plot source moves to the last year with plots. Islet mode then picks
							// the earliest available year after that one, and plot mode with no
							// plots keeps the filter's year as the destination.
							if (CurrentItem.Source == ParcelsGenerationSource.Island || CurrentItem.PlotCount == 0)
							{
								if(lastHarvestYearWithPlots != null)
								{
									CurrentItem.PlotSourceHarvestYearId = new Guid(lastHarvestYearWithPlots.Id.ToString());
								}

								if (CurrentItem.Source == ParcelsGenerationSource.Island)
								{

									// On met par défaut l'année récolte la plus vielle qui suit l'année récolte source sinon l'année récolte par défaut
									if (nextHarvestYears.Any() && lastHarvestYearWithPlots != null)
									{
										// Example: last year with plots 2023 and available years
										// 2022, 2024 and 2025 give the ordered ids of 2024 and
										// 2025, and First takes 2024. If nothing is later, or a
										// year is null, the default id is used.
										destinationHarvestYearIdList = nextHarvestYears.Where(currentHarvestYear => currentHarvestYear.YearId > lastHarvestYearWithPlots.YearId)
																			.OrderBy(currentHarvestYear => currentHarvestYear.YearId).Select(currentHarvestYear => currentHarvestYear.Id);
									}
									if (EnumerableHelper.IsNotNullOrEmpty(destinationHarvestYearIdList))
									{
										CurrentItem.DestinationHarvestYearId = destinationHarvestYearIdList.First();
									}
									else
									{
										CurrentItem.DestinationHarvestYearId = defaultHarvestYearId;
									}
								}
								else
								{
									CurrentItem.DestinationHarvestYearId = defaultHarvestYearId;
								}
							}
							else
							{
								// On met par défaut l'année récolte la plus vielle qui suit l'année récolt source sinon l'année récolte par défaut
								if (nextHarvestYears.Any() && lastHarvestYearWithPlots != null)
								{
									destinationHarvestYearIdList = nextHarvestYears.Where(currentHarvestYear => currentHarvestYear.YearId > lastHarvestYearWithPlots.YearId)
										.OrderBy(currentHarvestYear => currentHarvestYear.YearId).Select(currentHarvestYear => currentHarvestYear.Id);
								}

								if (EnumerableHelper.IsNotNullOrEmpty(destinationHarvestYearIdList))
								{
									CurrentItem.DestinationHarvestYearId = destinationHarvestYearIdList.First();
								}
								else
								{
									CurrentItem.DestinationHarvestYearId = defaultHarvestYearId;
								}
							}

							// Runs after the destination has been chosen: with no plots to copy
							// and an islet right, the source switches to islets.
							if (CurrentItem.PlotCount == 0 && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("24").RightType != Rights.RightType.None)
							{
								CurrentItem.Source = ParcelsGenerationSource.Island;
							}
						}
					}
				}
			}
			// Availability is recomputed from the final destination and the bound properties are
			// raised before any failure is thrown on the item.
			DestinationHarvestYearAvailable();
			RaisePropertiesChanged();
			CurrentItem.ThrowBusinessResult(result);
		}

		/// <summary>
		/// Méthode qui permet de générer les parcelles via les parcelles utilisées de la campagne N ou les ilots de la campagne N
		/// </summary>
		/// <param name="farmId">l'identifiant de l'exploitation</param>
		/// <param name="hyIdSrc">l'identifiant de la campagne source</param>
		/// <param name="hyIdDst">l'identifiant de la campagne destination </param>
		/// <param name="duplicatedIslets">l'identifiant de l'ilot source => l'identifiant de l'ilot destination</param>
		/// <param name="matchedPlots">la collection de parcelles correspondantes en clé la source en valeur la destination </param>
		/// <returns></returns>
		private bool CopyParcelsToDestHarvestYear(Guid farmId, Guid hyIdSrc, Guid hyIdDst, Dictionary<Guid, Guid> duplicatedIslets, out Dictionary<PlotKey, PlotKey> matchedPlots)
		{
			// Starts empty, so the islet path and an early failure both hand an empty map to
			// CopyActionsToDestHarvestYear.
			matchedPlots = new Dictionary<PlotKey, PlotKey>();

			if (CurrentItem.Source == ParcelsGenerationSource.PlotUsage)
			{
				// The plot path receives the source-to-destination islet map from GenerateIslets
				// and returns the matched plot keys that the action copy needs.
				BusinessResult<Dictionary<PlotKey, PlotKey>> generateParcelsFromPlotsResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.GenerateParcelsFromPlots(farmId, hyIdSrc, hyIdDst, ParcelsGenerationSettings, duplicatedIslets);
				if (!CheckBusinessResult(generateParcelsFromPlotsResult))
				{
					return false;
				}

				matchedPlots = generateParcelsFromPlotsResult.Value;
			}
			else
			{
				// The islet path sends a single-farm list and reads the islet source year from
				// CurrentItem, which equals hyIdSrc in this mode; it returns no plot matches.
				BusinessResult generateParcelsFromIsletsResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.GenerateParcelsFromIslets(new List<Guid> { farmId }, CurrentItem.IsletSourceHarvestYearId, hyIdDst, ParcelsGenerationSettings);
				if (!CheckBusinessResult(generateParcelsFromIsletsResult))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Méthode qui permet de générer les SIEs des parcelles depuis une campagne source vers une campagne destination
		/// </summary>
		/// <param name="farmId">l'identifiant de l'exploitation</param>
		/// <param name="hyIdDst">l'identifiant de la campagne destination </param>
		/// <returns></returns>
		private bool CopySIEsToDestHarvestYear(Guid farmId, Guid hyIdDst)
		{
			// Runs only when IsSIEKept is Yes, and it always copies from PlotSourceHarvestYearId,
			// whatever source year GenerateParcels chose.
			if (CurrentItem.IsSIEKept == ConstantForBoolean.YesShort)
			{
				BusinessResult copySiesResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Map.SIE.IInputSIEService>.Instance.CopyToAnotherHarvestYear(farmId, CurrentItem.PlotSourceHarvestYearId, hyIdDst);

				if (!CheckBusinessResult(copySiesResult))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Méthode qui permet de générer les SNAs des parcelles depuis une campagne source vers une campagne destination
		/// </summary>
		/// <param name="farmId">l'identifiant de l'exploitation</param>
		/// <param name="hyIdSrc">l'identifiant de la campagne source</param>
		/// <param name="hyIdDst">l'identifiant de la campagne destination </param>
		/// <returns></returns>
		private bool CopySNAsToDestHarvestYear(Guid farmId, Guid hyIdSrc, Guid hyIdDst)
		{
			// SNAs are copied only on the used-plots path, for a one-element farm list built with
			// Yield.
			if (CurrentItem.Source == ParcelsGenerationSource.PlotUsage) //on ne veut pas entrer dans le mode via les ilots pour ce cas
			{
				BusinessResult copySnaResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Map.SNA.IInputSnaService>.Instance.Copy(farmId.Yield().ToList(), hyIdSrc, hyIdDst);
				if (!CheckBusinessResult(copySnaResult))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Méthode qui permet de générer les actions à appliquer sur les parcelles destinations depuis une campagne source vers une campagne destination
		/// </summary>
		/// <param name="matchedPlots">la collection de parcelles correspondantes en clé la source en valeur la destination </param>
		/// <param name="hyIdSrc">l'identifiant de la campagne source</param>
		/// <param name="hyIdDst">l'identifiant de la campagne destination </param>
		/// <returns></returns>
		private bool CopyActionsToDestHarvestYear(Dictionary<PlotKey, PlotKey> matchedPlots, Guid hyIdSrc, Guid hyIdDst)
		{
			// Reads IsRetakeRealizedActions from the validated snapshot, not from CurrentItem, and
			// needs the matches that only the used-plots path produces.
			if (CurrentItem.Source == ParcelsGenerationSource.PlotUsage && ParcelsGenerationSettings.IsRetakeRealizedActions)//juste pour parcelles utilisées puisque on a matchedPlots
			{
				BusinessResult copyActionResult = GenerateActions(matchedPlots, hyIdSrc, hyIdDst);
				if (!CheckBusinessResult(copyActionResult))
				{
					return false;
				}
			}

			return true;
		}



		/// <summary>
		/// Returns false when PlotCount is 0 or when any step fails. Work already done for earlier
		/// farms is not undone by this method, and the cache reload and current-year switch run
		/// only after every farm succeeds.
		/// </summary>
		public bool GenerateParcels()
		{
			if (CurrentItem.PlotCount > 0)
			{
				// The source year depends on the mode: the plot source for used plots, the islet
				// source for islets.
				Guid hyIdSrc = CurrentItem.Source == ParcelsGenerationSource.PlotUsage ? CurrentItem.PlotSourceHarvestYearId : CurrentItem.IsletSourceHarvestYearId;
				Guid hyIdDst = CurrentItem.DestinationHarvestYearId;

				//On génère la nouvelle année, si pas existance dans AFAGR_ANNEE_RECOLTE
				AddNewHarvestYear(hyIdDst);

				// The progress dialog runs only for more than one farm, with a range from 0 to the
				// farm count and one step per finished farm.
				int farmIdCount = ParcelsGenerationDefaultFilterSettings.FarmIds.Count;
				WaitService wait = new WaitService();
				try
				{
					if (farmIdCount > 1)
					{
						Wait.EnableWaitStatus(); // les waits de generateParcelsFromIslets et generateParcelsFromPlots sont désactivées donc on les active manuellement
						string message = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.FormTitle");
						wait.Start(WaitDialogMode.Progress, 0, farmIdCount, message, message);
					}
					//On génère les ilots
					BusinessResult<Dictionary<Guid, Guid>> generateIsletsResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Islet.IInputIsletService>.Instance.GenerateIslets(ParcelsGenerationDefaultFilterSettings.FarmIds, ParcelsGenerationDefaultFilterSettings.FarmGroupIds, hyIdSrc, hyIdDst);
					if (!CheckBusinessResult(generateIsletsResult))
					{
						return false;
					}

					// Per-farm order matters: actions need the matchedPlots produced by the plot
					// copy of the same farm.
					foreach (Guid farmId in ParcelsGenerationDefaultFilterSettings.FarmIds)
					{

						Dictionary<PlotKey, PlotKey> matchedPlots = null;

						//on génère les parcelles depuis une campagne source vers une campagne destination
						if (!CopyParcelsToDestHarvestYear(farmId, hyIdSrc, hyIdDst, generateIsletsResult.Value, out matchedPlots))
                        {
							return false;
                        }

						//on génère les SIEs depuis la campagne source vers une campagne destination
						if (!CopySIEsToDestHarvestYear(farmId, hyIdDst))
						{
							return false;
						}

						//on génère les SNAs depuis la campagne source vers une campagne destination 
						// juste pour parcelles utilisées puisque on veut pas entrer dans le mode via les ilots pour des SNAs
						if(!CopySNAsToDestHarvestYear(farmId, hyIdSrc, hyIdDst))
						{
							return false;
						}

						//on génère les actions depuis la campagne source vers une campagne destination 
						// juste pour parcelles utilisées puisque on a matchedPlots
						if(!CopyActionsToDestHarvestYear(matchedPlots, hyIdSrc, hyIdDst))
						{
							return false;
						}

						if (farmIdCount > 1)
						{
							wait.ProgressOne();
						}
					}
				}
				finally
				{
					// Uses the same condition as the start, so the dialog and the wait status are
					// always closed, including after an early return or an exception.
					if (farmIdCount > 1)
					{
						//Dans tous les cas il faut faire un Wait stop!!!
						wait.Stop();
						Wait.DisableWaitStatus();
					}
				}

				//On réinitialise les caches ILE
				LookupHarvestYearDataProvider dataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
				dataProvider.Clear();
				LookupHarvestYearDataProvider dataProvider1 = dataProvider;
				LookupHarvestYearFilter dataFilter = new LookupHarvestYearFilter { LoadingLevel = LoadingLevel.MinimumData };
				dataProvider1.GetEntities(dataFilter, out BusinessResult result);
				CheckBusinessResult(result);

				// Uses the snapshot's flag, so it follows the options as of the last validation.
				SetNewHarvestYearCurrent(hyIdDst);

				// The external notification gets a deep copy whose harvest year is the
				// destination, so the shared filter is not changed by this step.
				if (Spotifarm.SpotifarmCommand.IsConfigured)
				{
					DefaultFilterSettings defaultFilterSettings = CloneableManager.DeepCopy(ParcelsGenerationDefaultFilterSettings);
					defaultFilterSettings.HarvestYearId = hyIdDst;
					Spotifarm.SpotifarmCommand.NotifyFromGenerateParcels(defaultFilterSettings, dataProvider1, InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description));
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Méthode permettant d'ajouter une nouvelle année récolte si elle n'existe pas déjà
		/// </summary>
		/// <param name="destinationHarvestYearId"></param>
		private void AddNewHarvestYear(Guid destinationHarvestYearId)
		{
			// Creates the year only when the application-wide lookup does not know the id, copying
			// its visibility and year number from the available-years entry. That entry is
			// expected to exist, since Ok is enabled only when IsDestinationHarvestYearAvailable
			// found the id there.
			var destinationHarvestYears = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(destinationHarvestYearId);

			if (destinationHarvestYears == null)
			{				
				var destinationHarvestYear = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(destinationHarvestYearId);

				HarvestYear newHarvestYear = new HarvestYear
				{
					Id = destinationHarvestYearId,
					IsVisible = destinationHarvestYear.IsVisible,
					YearId = destinationHarvestYear.YearId,
				};

				var resultNewHarvestYState = Lanlavik.ServiceModel.ServiceProviderHelper<IInputHarvestYearService>.Instance.AddHarvestYear(newHarvestYear);
				CheckBusinessResult(resultNewHarvestYState);
			}
		}

		/// <summary>
		/// Méthode permettant de changer la campagne récolte globale de l'application avec la nouvelle créée
		/// </summary>
		/// <param name="destinationHarvestYearId"></param>
		private void SetNewHarvestYearCurrent(Guid destinationHarvestYearId)
		{
			// When the snapshot asks for it, the shared filter always takes the destination year,
			// but it is saved at module level only when the application-wide default year differs
			// from it.
			if (ParcelsGenerationSettings.IsNewHarvestYearBecomeCurrent == ConstantForBoolean.YesShort)
			{
				BusinessResult businessResult = new BusinessResult();
				ParcelsGenerationDefaultFilterSettings.HarvestYearId = destinationHarvestYearId;
				if (PVContextManager.DefaultFilterSettings.HarvestYearId != destinationHarvestYearId)
				{
					SettingsManager.SaveDefaultFilterSettings(ParcelsGenerationDefaultFilterSettings, PVContextLevel.Module, Common.Settings.ChangedFilters.HarvestYearIds,  businessResult);
				}
				CheckBusinessResult(businessResult);
			}
		}

		/// <summary>
		/// An empty or null map returns an empty result without any service call. Both years must
		/// be in the loaded collection, because First throws otherwise; the service receives the
		/// year distance, for example 2025 − 2024 = 1.
		/// </summary>
		private static BusinessResult GenerateActions(Dictionary<PlotKey, PlotKey> matchedPlots, Guid hyIdSrc, Guid hyIdDst)
		{
			BusinessResult businessResult = new BusinessResult();

			if (matchedPlots == null || !matchedPlots.Any())
			{
				return businessResult;
			}
			
			BusinessResult result;

			HarvestYearCollection harvestYears = Lanlavik.ServiceModel.ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(null, out result);
			businessResult.Merge(result);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}
			HarvestYear hySrc = harvestYears.First(item => item.Id.Equals(hyIdSrc));
			HarvestYear hyDst = harvestYears.First(item => item.Id.Equals(hyIdDst));

			//ATTENTION PERF problème!
			//Des comptes rendus peuvent dépasser le délai imparti pour remonter le résultat de traitement
			//=> la boucle ci-dessous correspond à une gestion du timeout fait par le client, afin de ne pas recevoir de timeout
			int pagingSize = 50;
			BusinessResult<Tuple<int, Guid>> generateActionsResult;
			Guid lastActionId = Guid.Empty;
			long? lastCallDuration = null;
			do
			{
				//fait de i (indicateur du timeout) un nombre dynamique par rapport au temps de traitement du passage précédent
				if (lastCallDuration != null)
				{
					pagingSize = Math.Min(Math.Max(1, (int)((pagingSize * 10000d) / lastCallDuration.Value)), 2 * pagingSize);
				}

				Diagnostics.Chrono chrono = new Diagnostics.Chrono(string.Empty);
				chrono.Start();
				generateActionsResult = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPlotService>.Instance.GenerateActions(matchedPlots, hyDst.Id, hyDst.YearId - hySrc.YearId, lastActionId, pagingSize);
				businessResult.Merge(generateActionsResult);
				// Violations end the loop at once; the duration of that call is not recorded.
				if (businessResult.HasViolations())
				{
					return businessResult; 
				}
				chrono.Stop();
				lastCallDuration = chrono.MilliSeconds;

				// Item2 is the cursor for the next page, and Item1 is how many items were handled.
				// The loop goes on while a full page came back, compared with the size just
				// requested: with a page size of 50, a result of 50 asks again and a result of 17
				// stops.
				lastActionId = generateActionsResult.Value.Item2;
			} while (generateActionsResult.IsSuccess && generateActionsResult.Value.Item1 == pagingSize); // on génère les actions paginés sinon timeout

			return businessResult;
		}

		/// <summary>
		/// PlotCount stays 0 when no plot source year is set, even in islet mode, which counts from
		/// the islet year instead. The result drives both the Ok gate and the LoadData branches.
		/// </summary>
		public void CalculatePlotCountToGenerate()
		{
			BusinessResult result;
			int count = 0;
			LookupHarvestYear sourceHarvestYear;
			LookupHarvestYear destinationHarvestYear = null;
			PVPlotKinds plotKindFilter;
			bool isCropFilter = false;

			if (CurrentItem.PlotSourceHarvestYearId != Guid.Empty)
			{
				if (CurrentItem.Source == ParcelsGenerationSource.PlotUsage)
				{
					sourceHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.PlotSourceHarvestYearId);
					if (CurrentItem.DestinationHarvestYearId != Guid.Empty)
					{
						destinationHarvestYear = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(CurrentItem.DestinationHarvestYearId);
					}

					//on a déjà la year source des parcelles sur lesquelles on va bosser
					plotKindFilter = PVPlotKinds.PermanentMeadow | PVPlotKinds.FallowLand;
					//si la campagne destination correspond aux campagnes N-1 ou N+1 on applique les filtres dessus
					if (CurrentItem.IsCropsKept == ConstantForBoolean.NoShort)
					{
						isCropFilter = true;
					}

					if (sourceHarvestYear != null && destinationHarvestYear != null)
					{
                        // A destination one year before the source adds Crop (source 2024,
                        // destination 2023), one year after adds Contract (2024 to 2025), and any
                        // other distance adds nothing.
                        switch (destinationHarvestYear.YearId - sourceHarvestYear.YearId)
                        {
                            case -1:
                                plotKindFilter |= PVPlotKinds.Crop;
                                break;
                            case 1:
                                plotKindFilter |= PVPlotKinds.Contract;
                                break;
                        }
                    }

					count = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.CountFarmPlots(ParcelsGenerationDefaultFilterSettings.FarmIds, CurrentItem.PlotSourceHarvestYearId, CurrentItem.DestinationHarvestYearId, plotKindFilter, isCropFilter, out result);
				}
				else
				{
					// Islet mode counts islets of the islet source year for the filter's farms,
					// with no plot-kind filtering.
					count = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Parcels.Plot.IInputPlotService>.Instance.CountFarmIslets(ParcelsGenerationDefaultFilterSettings.FarmIds, CurrentItem.IsletSourceHarvestYearId, out result);
				}
				// A failed count throws before PlotCount is updated, so the previous value stays.
				ThrowBusinessResult(result);
			}
			CurrentItem.PlotCount = count;
		}
	}
}
