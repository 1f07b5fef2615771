/*
 * Loads, edits, cuts, merges and saves planted grape records, in a list form or on the map. The
 * constructor hooks handlers onto shared property descriptors, lookup fields, the manager's save
 * and the current-item change. Each current-item change preloads that item's referenced lookup
 * entries. Footer notifiers link newly created naming, rootstock or claim entries to the current
 * item. Saving sends deletions, additions and updates to IInputPlantedGrapeService and then
 * refreshes the map. Cutting and merging derive surfaces and vine counts from the source views,
 * while _mergingViews holds the merge selection until Merge returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.List.Claim;
using Lanlavik.PV.Core.List.Naming;
using Lanlavik.PV.Core.List.Rootstock;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Parcel;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Parcels.Plot;
using System.Windows.Threading;
using System.Windows.Media;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Represents the 'Planted grape' module
	/// </summary>
	public class InputPlantedGrapeModule : PVModule<PlantedGrape, PlantedGrapeView>
	{
		internal static readonly ObjectDescription<InputPlantedGrapeModule> MapDescription = new ObjectDescription<InputPlantedGrapeModule>(ObjectScope.Static);

		internal static readonly ObjectDescription<InputPlantedGrapeModule> DetailDescription = new ObjectDescription<InputPlantedGrapeModule>(ObjectScope.Locale);

		/// <summary>
		/// Created on the first read of LookupGrassingKindDataProvider and reused after that.
		/// </summary>
		private InputPlantedGrape.LookupGrassingKindDataProvider _lookupGrassingKindDataProvider = null;

		/// <summary>
		/// Null means not computed yet. Once set, even to an empty string, SurfaceFormat never
		/// computes it again.
		/// </summary>
		private string _surfaceFormat = null;

		/// <summary>
		/// Filled by SurfaceLookupUnit on the first read that has UnitSettings.
		/// ResetSurfaceLookupUnit clears it so the next read fetches the unit again.
		/// </summary>
		private LookupUnit _surfaceLookupUnit = null;

		/// <summary>
		/// Created on the first read of LookupUnitDataProvider and reused after that.
		/// </summary>
		private Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider _lookupUnitDataProvider = null;

		/// <summary>
		/// Copy of the selection being merged. Merge sets it, then sets it back to null on both its
		/// error path and its success path, so it is only non-null while Merge runs.
		/// </summary>
		private List<PlantedGrapeView> _mergingViews;

		#region Constructors
		/// <summary>
		/// Initializes a new instance
		/// </summary>
		public InputPlantedGrapeModule() : base(UIModuleBaseOptions.ValidationScopeStable)
		{
			// Hooked on descriptors reached through the type, not through this instance. New
			// entities get their defaults from PlantedGrapeRule with the kind chosen for adding,
			// and each proposed sowing date goes through PlantedGrapeRule.CheckSowingDate before
			// it is accepted.
			PlantedGrapeView.PlantedGrapeViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<PlantedGrape, PlantedGrapeView>>(PlantedGrapeViewInstance_SetDefaultValues);
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, DateTime?>)PlantedGrapeView.SowingDateProperty).Changing += new System.EventHandler<UpdatablePropertyChangingEventArgs<PlantedGrape, PlantedGrapeView, DateTime?>>(PlantedGrapeSowingDateProperty_Changing);

			((UIModuleManager) this.Manager).SaveExecuted +=new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);

			//Bug 21916
			((ListPropertyDescriptor<ListOfEntities<PlantedGrape>, UIListModule<PlantedGrape, PlantedGrapeView, UIListModuleManager>, PlantedGrape, PlantedGrapeView, ListView<PlantedGrapeView>>)UIListModule<PlantedGrape, PlantedGrapeView, UIListModuleManager>.CurrentItemsProperty).DeleteItems += new EventHandler<DeleteItemsEventArgs<PlantedGrapeView>>(CurrentItemsProperty_DeleteItems);
			
			// The six Initialize hooks in this block copy the current item's selected key and a
			// loading level into each lookup's filter before the lookup loads.
			LookupNamingModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.NamingIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.List.Naming.LookupNamingFilter>>(LookupNamingModule_Initialize);
			LookupRootstockModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.RootstockIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.List.Rootstock.LookupRootstockFilter>>(LookupRootstockModule_Initialize);
			LookupCutKindModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.CutKindProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupCutKindFilter>>(LookupCutKindModule_Initialize);
			LookupTrellisingKindModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.TrellisingKindProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupTrellisingKindFilter>>(LookupTrellisingKindModule_Initialize);
			LookupClaimModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.ClaimIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.List.Claim.LookupClaimFilter>>(LookupClaimModule_Initialize);
			LookupGrassingKindModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.GrassingKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupGrassingKindFilter>>(LookupGrassingKindModule_Initialize);

			// Runs before the CurrentItemChange handler is attached two lines below, so moving to
			// no item here does not start the lookup preloading.
			CurrentItems.MoveCurrentTo(null);

			((ListPropertyDescriptor<ListOfEntities<PlantedGrape>, UIListModule<PlantedGrape, PlantedGrapeView, UIListModuleManager>, PlantedGrape, PlantedGrapeView, ListView<PlantedGrapeView>>)UIListModule<PlantedGrape, PlantedGrapeView, UIListModuleManager>.CurrentItemsProperty).CurrentItemChange += new EventHandler<CurrentItemChangeEventArgs<PlantedGrapeView>>(CurrentItemsProperty_CurrentItemChange);
			// The object business kind lookup is limited by SetFilter to area geometries of the
			// current sheet's business kind.
			LookupObjectBusinessKindModule.LookupEvents[(InputPropertyDescriptor)PlantedGrapeView.ObjectBusinessKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter>>(LookupObjectBusinessKind_Initialize);

			// Both modal handlers do nothing in map mode, so their event args keep the values the
			// caller set.
			ShowCutModale += new EventHandler<Lanlavik.PV.Core.Map.UIMapForm.CutEventArgs>(InputPlantedGrapeModule_ShowCutModale);
			ShowModale += new EventHandler<Lanlavik.PV.Core.Map.UIMapForm.ShowModaleEventArgs>(InputPlantedGrapeModule_ShowModale);
			// AddNotifiers is posted to the synchronization context instead of being called here,
			// so the footer notifiers are hooked only after the constructor has returned and the
			// context runs the posted callback.
			System.ComponentModel.AsyncOperationManager.SynchronizationContext.Post((o) =>
			{
				AddNotifiers();
			}, null);
		}

		/// <summary>
		/// Each notifier is fetched with InstanceFor and routed to its footer handler, which either
		/// allows the footer action or links a newly added entry to the current item.
		/// </summary>
		private void AddNotifiers()
		{
			this.InstanceFor<UINotifier<List.NamingFooterNotifierEventArgs>>(List.ListFooterNotifierDescriptions.NamingFooterNotifierDescription).Notified += new EventHandler<List.NamingFooterNotifierEventArgs>(NamingFooter_Notified);
			this.InstanceFor<UINotifier<List.RootstockFooterNotifierEventArgs>>(List.ListFooterNotifierDescriptions.RootstockFooterNotifierDescription).Notified += new EventHandler<List.RootstockFooterNotifierEventArgs>(RootstockFooter_Notified);
			this.InstanceFor<UINotifier<List.ClaimFooterNotifierEventArgs>>(List.ListFooterNotifierDescriptions.ClaimFooterNotifierDescription).Notified += new EventHandler<List.ClaimFooterNotifierEventArgs>(ClaimFooter_Notified);
		}
		#endregion
		#region Methods
		/// <summary>
		/// The parent module, when there is one, is cancelled right after this module, so both undo
		/// their pending edits together.
		/// </summary>
		protected override void CancelEditInternal()
		{
			base.CancelEditInternal();

			if (ParentModule != null)
			{
				((System.ComponentModel.IEditableObject)ParentModule).CancelEdit();
			}
		}

		/// <summary>
		/// Always false, so map objects of this module are never offered for deletion through the
		/// generic map path.
		/// </summary>
		public override bool CanDeleteMapObject
		{
			get { return false; }
		}

		/// <summary>
		/// Opens the detail control bound to the current item in a modal titled with the add
		/// resource string. The modal's result is passed back through e.DialogResult.
		/// </summary>
		private void InputPlantedGrapeModule_ShowModale(object sender, Lanlavik.PV.Core.Map.UIMapForm.ShowModaleEventArgs e)
		{
			if (!IsMapMode)
			{
				InputPlantedGrapeDetailControl box = new InputPlantedGrapeDetailControl();
				box.DataContext = CurrentItems.CurrentItem;
				using (UIModalForm modal = new UIModalForm(this, box, ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.AddPlantedGrape")))
				{
					e.DialogResult = modal.ShowDialog(false);
				}
			}
		}
		/// <summary>
		/// e.IsValidate becomes true only when the cut dialog closes with OK; any other result
		/// leaves it false.
		/// </summary>
		private void InputPlantedGrapeModule_ShowCutModale(object sender, Lanlavik.PV.Core.Map.UIMapForm.CutEventArgs e)
		{
			if (!IsMapMode)
			{
				CutPlantedGrapeControl box = new CutPlantedGrapeControl();
				using (UIModalForm modal = new UIModalForm(this, box, ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.CutPlantedGrapeControl.CutAPlantedGrape")))
				{
					e.IsValidate = modal.ShowDialog(false) == Lanlavik.Windows.DialogResult.OK;
				}
			}
		}

		private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<PlantedGrapeView> e)
		{
			RefreshLegend();
		}

		/// <summary>
		/// The lookup's own filter gets the same settings that InitializeLookups uses for its
		/// preload, so both ask for the same set of kinds.
		/// </summary>
		private void LookupObjectBusinessKind_Initialize(object sender, InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter> e)
		{
			SetFilter(e.Params);
		}

		private void SetFilter(LookupObjectBusinessKindFilter filter)
		{
			// The shared filter setup used by the object business kind lookup and by the preload:
			// entity loading level, area geometry only, and the sheet business kind of
			// MapCategorySheetView.
			filter.LoadingLevel = LoadingLevel.LookupEntity;
			filter.GeometryType = GeometryType.Area;
			filter.SheetBusinessKindId = MapCategorySheetView.LookupSheet.SheetBusinessKind.Id;
		}

		/// <summary>
		/// Loads the current item's six referenced entries one after another, each in its own
		/// single-key query, so the lookup fields can show display text. Each loader returns an
		/// empty result when there is no current item or no key, so CheckBusinessResult then has
		/// nothing to report.
		/// </summary>
		void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<PlantedGrapeView> e)
		{
			CheckBusinessResult(LoadNaming());
			CheckBusinessResult(LoadRootstock());
			CheckBusinessResult(LoadClaim());
			CheckBusinessResult(LoadCutKind());
			CheckBusinessResult(LoadTrellisingKind());
			CheckBusinessResult(LoadGrassingKind());
		}

		/// <summary>
		/// The rule judges the entity together with the proposed date, and its violations are
		/// merged into the change args so the descriptor's caller sees them with the proposed
		/// value.
		/// </summary>
		private void PlantedGrapeSowingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlantedGrape, PlantedGrapeView, DateTime?> e)
		{
			BusinessResult br = PlantedGrapeRule.CheckSowingDate(e.EntityView.Entity, e.ProposedValue);
			e.BusinessResult.Merge(br);
		}

		/// <summary>
		/// Load Naming
		/// </summary>
		private BusinessResult LoadNaming()
		{
			// Starts with an empty result so both early exits return a result that has no
			// violations.
			BusinessResult businessResult = new BusinessResult();
			if (CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.NamingId.HasValue)
			{
				return businessResult;
			}

			// A one-element key set, so the provider loads only this naming, at
			// key-and-display-member level, from referential data.
			HashSet<Guid> ids = new HashSet<Guid>() { CurrentItems.CurrentItem.NamingId.Value };

			Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider dataProvider = InstanceFor<Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider>(Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider.ContextDescription);
			Lanlavik.PV.Common.List.Naming.LookupNamingFilter filter = new Lanlavik.PV.Common.List.Naming.LookupNamingFilter { LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, IdsToLoad = ids, DataKinds = DataKinds.Referential };

			// The out parameter replaces the empty result, so the caller sees only the provider's
			// outcome.
			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}

		/// <summary>
		/// Load Claim
		/// </summary>
		private BusinessResult LoadClaim()
		{
			// Same pattern as LoadNaming, for the claim key, with Guid keys and referential data
			// only.
			BusinessResult businessResult = new BusinessResult();
			if (CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.ClaimId.HasValue)
			{
				return businessResult;
			}

			HashSet<Guid> ids = new HashSet<Guid>() { CurrentItems.CurrentItem.ClaimId.Value };

			Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider dataProvider = InstanceFor<Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider>(Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider.Description);
			Lanlavik.PV.Common.List.Claim.LookupClaimFilter filter = new Lanlavik.PV.Common.List.Claim.LookupClaimFilter
			{
				LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1,
				IdsToLoad = ids,
				DataKinds = DataKinds.Referential
			};

			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}

		/// <summary>
		/// Load Rootstock
		/// </summary>
		private BusinessResult LoadRootstock()
		{
			// Same pattern as LoadNaming, for the rootstock key, using the context-scoped
			// rootstock provider.
			BusinessResult businessResult = new BusinessResult();
			if (CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.RootstockId.HasValue)
			{
				return businessResult;
			}

			HashSet<Guid> ids = new HashSet<Guid>() { CurrentItems.CurrentItem.RootstockId.Value };

			Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider dataProvider = InstanceFor<Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider>(Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider.ContextDescription);
			Lanlavik.PV.Common.List.Rootstock.LookupRootstockFilter filter = new Lanlavik.PV.Common.List.Rootstock.LookupRootstockFilter { LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, IdsToLoad = ids, DataKinds = DataKinds.Referential };

			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}

		/// <summary>
		/// Load Cut kind
		/// </summary>
		private BusinessResult LoadCutKind()
		{
			// Cut kinds are keyed by int and their filter sets no DataKinds, unlike the Guid-keyed
			// naming, claim and rootstock loaders.
			BusinessResult businessResult = new BusinessResult();
			if (CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.CutKind.HasValue)
			{
				return businessResult;
			}

			HashSet<int> ids = new HashSet<int>() { CurrentItems.CurrentItem.CutKind.Value };

			Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupCutKindDataProvider dataProvider = InstanceFor<Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupCutKindDataProvider>(Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupCutKindDataProvider.Description);
			Lanlavik.PV.Common.Parcels.Plot.LookupCutKindFilter filter = new Common.Parcels.Plot.LookupCutKindFilter { LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, IdsToLoad = ids };

			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}

		/// <summary>
		/// Load Trellising kind
		/// </summary>
		private BusinessResult LoadTrellisingKind()
		{
			// Same int-keyed pattern as LoadCutKind, for the trellising kind.
			BusinessResult businessResult = new BusinessResult();
			if (CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.TrellisingKind.HasValue)
			{
				return businessResult;
			}

			HashSet<int> ids = new HashSet<int>() { CurrentItems.CurrentItem.TrellisingKind.Value };

			Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupTrellisingKindDataProvider dataProvider = InstanceFor<Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupTrellisingKindDataProvider>(Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupTrellisingKindDataProvider.Description);
			Lanlavik.PV.Common.Parcels.Plot.LookupTrellisingKindFilter filter = new Common.Parcels.Plot.LookupTrellisingKindFilter { LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, IdsToLoad = ids };

			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}

		/// <summary>
		/// Load Grassing kind
		/// </summary>
		private BusinessResult LoadGrassingKind()
		{
			BusinessResult businessResult = new BusinessResult();
			// Unlike the other loaders, this one also checks that CurrentItems itself is set. It
			// then uses the cached grassing kind provider instead of calling InstanceFor each
			// time.
			if (CurrentItems == null || CurrentItems.CurrentItem == null)
			{
				return businessResult;
			}
			if (!CurrentItems.CurrentItem.GrassingKindId.HasValue)
			{
				return businessResult;
			}

			LookupGrassingKindDataProvider dataProvider = LookupGrassingKindDataProvider;
			LookupGrassingKindFilter filter = new LookupGrassingKindFilter
			{
				LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1,
				IdsToLoad = new HashSet<int>() { CurrentItems.CurrentItem.GrassingKindId.Value }
			};

			dataProvider.GetEntities(filter, out businessResult);

			return businessResult;
		}
		#endregion

		/// <summary>
		/// Lazily resolves the grassing kind provider through InstanceFor with its Description and
		/// caches it in _lookupGrassingKindDataProvider.
		/// </summary>
		public InputPlantedGrape.LookupGrassingKindDataProvider LookupGrassingKindDataProvider
		{
			get
			{
				if (_lookupGrassingKindDataProvider == null)
				{
					_lookupGrassingKindDataProvider = InstanceFor<Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupGrassingKindDataProvider>(Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape.LookupGrassingKindDataProvider.Description);
				}

				return _lookupGrassingKindDataProvider;
			}
		}

		#region Event Handling
		/// <summary>
		/// With level None, or with a null e, nothing happens. Read and Creation allow the footer
		/// action. Added puts the newly created rootstock on the current item; this is the pattern
		/// the naming and claim handlers below also follow.
		/// </summary>
		private void RootstockFooter_Notified(object sender, List.RootstockFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				if (e.NotifierLevel != FooterNotifierLevel.None)
				{
					switch (e.NotifierLevel)
					{
						case FooterNotifierLevel.Read:
						case FooterNotifierLevel.Creation:
							e.CanExecute = true;
							break;

						case FooterNotifierLevel.Added:

							// The provider's cache is invalidated first, so the following query
							// does not miss the entry that was just created.
							this.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).Invalidate();

							Common.List.Rootstock.LookupRootstockFilter filter = new Common.List.Rootstock.LookupRootstockFilter { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, DataKinds = DataKinds.Referential };

							BusinessResult br;
							InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntities(filter, out br);
							CheckBusinessResult(br);

							// The current item only takes the new id when the entry loaded without
							// violations, so the field never points at an entry the provider could
							// not return.
							if (!br.HasViolations())
							{
								// BeginEdit comes before the assignment so the change belongs to
								// the current edit and can be cancelled with it.
								CurrentItems.CurrentItem.BeginEdit();
								CurrentItems.CurrentItem.RootstockId = e.AddedEntityId;
							}

							break;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as RootstockFooter_Notified, using the context-scoped naming provider and
		/// setting NamingId.
		/// </summary>
		private void NamingFooter_Notified(object sender, Lanlavik.PV.Core.List.NamingFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				if (e.NotifierLevel != FooterNotifierLevel.None)
				{
					switch (e.NotifierLevel)
					{
						case FooterNotifierLevel.Read:
						case FooterNotifierLevel.Creation:
							e.CanExecute = true;
							break;

						case FooterNotifierLevel.Added:

							this.InstanceFor<Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider>(Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider.ContextDescription).Invalidate();

							Common.List.Naming.LookupNamingFilter filter = new Common.List.Naming.LookupNamingFilter { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, DataKinds = DataKinds.Referential };

							BusinessResult br;
							this.InstanceFor<Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider>(Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider.ContextDescription).GetEntities(filter, out br);
							CheckBusinessResult(br);

							if (!br.HasViolations())
							{
								CurrentItems.CurrentItem.BeginEdit();
								CurrentItems.CurrentItem.NamingId = e.AddedEntityId;
							}

							break;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as RootstockFooter_Notified, using the claim provider's Description and
		/// setting ClaimId.
		/// </summary>
		private void ClaimFooter_Notified(object sender, List.ClaimFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				if (e.NotifierLevel != FooterNotifierLevel.None)
				{
					switch (e.NotifierLevel)
					{
						case FooterNotifierLevel.Read:
						case FooterNotifierLevel.Creation:
							e.CanExecute = true;
							break;

						case FooterNotifierLevel.Added:

							this.InstanceFor<Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider>(LookupClaimDataProvider.Description).Invalidate();

							Common.List.Claim.LookupClaimFilter filter = new Common.List.Claim.LookupClaimFilter { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.LookupEntityKeyAndDisplayMember1, DataKinds = DataKinds.Referential };

							BusinessResult br;
							this.InstanceFor<Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider>(LookupClaimDataProvider.Description).GetEntities(filter, out br);
							CheckBusinessResult(br);

							if (!br.HasViolations())
							{
								CurrentItems.CurrentItem.BeginEdit();
								CurrentItems.CurrentItem.ClaimId = e.AddedEntityId;
							}

							break;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Resource keys for the form title; %Activity% is left in the key as it stands.
		/// </summary>
		public override string TitleModificationId
		{
			get { return "Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.FormTitle"; }
		}

		public override string TitleAddId
		{
			get { return "Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.AddPlantedGrape"; }
		}

		/// <summary>
		/// Built from UnitSettings for the Treated surface unit type on the first read. If
		/// UnitSettings is null at that moment, an empty string is stored and kept from then on.
		/// The cut-gap properties also read this value to choose their decimal places.
		/// </summary>
		public override string SurfaceFormat
		{
			get
			{
				string result = "";

				if (_surfaceFormat == null)
				{
					if (UnitSettings != null)
					{
						_surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, Common.Parcels.PlotKindSurfaceUnitType.Treated);
					}
					else
						_surfaceFormat = result;
				}

				return _surfaceFormat;
			}
		}

		/// <summary>
		/// Empty when no surface unit could be resolved; otherwise the unit's symbol.
		/// </summary>
		public string PlantedGrapeUnitSymbol
		{
			get
			{
				if (SurfaceLookupUnit == null)
					return string.Empty;

				return SurfaceLookupUnit.Symbol;
			}
		}

		/// <summary>
		/// While a view is being cut, this is the total surface of the pieces minus the original
		/// surface. Example: an original of 10.00 cut into 4.333 and 5.66 gives 9.993 - 10 =
		/// -0.007, which rounds to -0.01 with two decimals. DependOn recomputes it whenever any
		/// item's Surface changes.
		/// </summary>
		[DependOn("CurrentItems[AnyItems].Surface")]
		public decimal CutGapSurface
		{
			get
			{
				if (!IsCutting || !CuttingView.Surface.HasValue)
					return 0;

				decimal gap = -CuttingView.Surface.Value;
				foreach (PlantedGrapeView cutView in CutViews)
				{
					gap += cutView.Surface.Value;
				}

				// The decimal count is the number of characters after the last dot in
				// SurfaceFormat. Example: "0.00" has length 4 and its dot at index 1, so 4 - (1 +
				// 1) = 2 decimals.
				return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Nearest, gap, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));
			}
		}

		/// <summary>
		/// The name of the rootstock on the view being cut. It is empty when nothing is being cut,
		/// when that view has no surface, or when it has no rootstock.
		/// </summary>
		public string RootstockName
		{
			get
			{
                if (!IsCutting || !CuttingView.Surface.HasValue) return string.Empty;
                if (CuttingView.RootstockId.HasValue)
                    return this.InstanceFor<Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider>(Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider.ContextDescription).GetEntity(CuttingView.RootstockId.Value).Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// Same gap calculation as CutGapSurface, applied to PlanSurface and rounded with the same
        /// SurfaceFormat decimals.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].PlanSurface")]
		public decimal CutGapPlanSurface
		{
			get
			{
				if (!IsCutting || !CuttingView.PlanSurface.HasValue)
					return 0;

				decimal gap = -CuttingView.PlanSurface.Value;
				foreach (PlantedGrapeView cutView in CutViews)
				{
					gap += cutView.PlanSurface.Value;
				}

				return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Nearest, gap, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));
			}
		}

		/// <summary>
		/// Vine counts are rounded to whole numbers. Example: an original of 1000 feet cut into 400
		/// and 598 gives a gap of -2.
		/// </summary>
		[DependOn("CurrentItems[AnyItems].RealVineFeetNumber")]
		public decimal CutGapRealVineFeetNumber
		{
			get
			{
				if (!IsCutting || !CuttingView.RealVineFeetNumber.HasValue)
					return 0;

				decimal gap = -CuttingView.RealVineFeetNumber.Value;
				foreach (PlantedGrapeView cutView in CutViews)
				{
					gap += cutView.RealVineFeetNumber.Value;
				}

				return System.Math.Round(gap, 0);
			}
		}

		/// <summary>
		/// Same whole-number gap calculation as CutGapRealVineFeetNumber, for dead vine feet.
		/// </summary>
		[DependOn("CurrentItems[AnyItems].DeadVineFeetNumber")]
		public decimal CutGapDeadVineFeetNumber
		{
			get
			{
				if (!IsCutting || !CuttingView.DeadVineFeetNumber.HasValue)
					return 0;

				decimal gap = -CuttingView.DeadVineFeetNumber.Value;
				foreach (PlantedGrapeView cutView in CutViews)
				{
					gap += cutView.DeadVineFeetNumber.Value;
				}

				return System.Math.Round(gap, 0);
			}
		}

		/// <summary>
		/// Resolves the Treated surface unit from UnitSettings through the application-scoped unit
		/// provider. While UnitSettings is null the field stays null, so the next read tries again.
		/// </summary>
		public override LookupUnit SurfaceLookupUnit
		{
			get
			{
				if (_surfaceLookupUnit == null && UnitSettings != null)
				{
					Guid unitId = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, Common.Parcels.PlotKindSurfaceUnitType.Treated).UnitId;
					_surfaceLookupUnit = LookupUnitDataProvider.GetEntity(unitId);
				}
				return _surfaceLookupUnit;
			}
		}

		/// <summary>
		/// Lazily resolves the unit provider with its ApplicationDescription and caches it.
		/// </summary>
		public Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider LookupUnitDataProvider
		{
			get
			{
				if (_lookupUnitDataProvider == null)
				{
					_lookupUnitDataProvider = InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>(Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription);
				}
				return _lookupUnitDataProvider;
			}
		}

		/// <summary>
		/// Returns None when the function manager reports no right for this function code, and Read
		/// otherwise, never a higher level. RootstockRightType and ClaimRightType below follow the
		/// same pattern with their own codes.
		/// </summary>
		public static RightType NamingRightType
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "197"))
					return RightType.None;
				return RightType.Read;
			}
		}

		public static RightType RootstockRightType
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "201"))
					return RightType.None;
				return RightType.Read;
			}
		}

		public static RightType ClaimRightType
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "199"))
					return RightType.None;
				return RightType.Read;
			}
		}

		/// <summary>
		/// Initialize lookups
		/// </summary>
		private void InitializeLookups()
		{
			// Only LoadData calls this, after the entities are loaded. Object business kinds are
			// preloaded only while IsMapObjectAvailable is true, through the same SetFilter setup
			// as the lookup field.
			if (IsMapObjectAvailable)
			{
				// Load lookup ObjectBusinessKind
				LookupObjectBusinessKindFilter filter = new LookupObjectBusinessKindFilter();
				SetFilter(filter);

				BusinessResult result;
				InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(filter, out result);

				CheckBusinessResult(result);
			}

            // Grass cover activities are preloaded only when the installed licence country is
            // "ES", the same condition under which ApplyCountryInfoLevelFilter requests the
            // Cuaderno data.
            if (ClientContextHelper.ClientContext.InstalledLicence.Country == "ES")
            {
                //On précharge les lookups Filtres couvert vegetal
                BusinessResult <IEnumerable<LookupGrassCoverActivity>> activityResult = InstanceFor<LookupGrassCoverActivityDataProvider>(LookupGrassCoverActivityDataProvider.Description).GetEntities(new LookupGrassCoverActivityFilter());
                CheckBusinessResult(activityResult);
            }
		}

		#region Initialize Map

		/// <summary>
		/// A view created from a map geometry takes the business kind currently chosen for adding,
		/// after the base class has run its own setup.
		/// </summary>
		public override void InitMapNewView(Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView view, Lanlavik.IC.Core.GeoObject geoObject)
		{
			base.InitMapNewView(view, geoObject);
			(view as PlantedGrapeView).ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
		}

		#endregion Initialize Map

		#region Custom LookupField events

		/// <summary>
		/// Invalidates all cached claim queries each time the lookup initializes, so its list
		/// reflects the latest claims. Typed text switches to Filter loading with the criteria
		/// text. A focus trigger asks for full lookup entities. Any other trigger keeps the
		/// incoming loading level.
		/// </summary>
		private void LookupClaimModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Common.List.Claim.LookupClaimFilter> e)
		{
			this.InstanceFor<Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider>(Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider.Description).InvalidateAllQueries();
            e.Params.DataKinds = DataKinds.Referential;

			if (e.FilterParams != null)
			{
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.GotFocus)
			{
                e.Params.LoadingLevel = LoadingLevel.LookupEntity;
			}

			// When the current item already has a claim, that key is preselected. PVLookupHelper
			// decides from the item and key whether filtering is enabled.
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.ClaimId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.ClaimId.Value };
					e.Params.IsFilterEnable = Lanlavik.PV.Common.Lookup.PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.ClaimId);
				}
			}
		}

		/// <summary>
		/// Same flow as the claim lookup, except that it calls Invalidate on the context-scoped
		/// provider, and user data creation starts disabled.
		/// </summary>
		private void LookupRootstockModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Common.List.Rootstock.LookupRootstockFilter> e)
		{
			this.InstanceFor<Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider>(Lanlavik.PV.Core.List.Rootstock.LookupRootstockDataProvider.ContextDescription).Invalidate();
            e.Params.DataKinds = Common.DataKinds.Referential;
			e.Params.CanCreateUserDataFromReferential = false;

            if (e.FilterParams != null)
			{
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                // Only while filtering, and only with the creation or add-from-referential right
                // on this function code, are user data included and creating user data from
                // referential allowed.
                if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "201")
					|| Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "201"))
				{
					e.Params.DataKinds = DataKinds.Referential | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
			}
			else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.GotFocus)
			{
                e.Params.LoadingLevel = LoadingLevel.LookupEntity;
			}

			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.RootstockId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.RootstockId.Value };
					e.Params.IsFilterEnable = Lanlavik.PV.Common.Lookup.PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.RootstockId);
				}
			}
		}

		/// <summary>
		/// Always loads at full lookup-entity level and preselects the current cut kind if there is
		/// one. The grassing kind and trellising kind handlers below follow this same pattern.
		/// </summary>
		private void LookupCutKindModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupCutKindFilter> e)
		{
		    e.Params.LoadingLevel = LoadingLevel.LookupEntity;
		    if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.CutKind.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.CutKind.Value };
				}
			}
		}

		private void LookupGrassingKindModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupGrassingKindFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.LookupEntity;
			if (CurrentItems?.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.GrassingKindId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.GrassingKindId.Value };
				}
			}
		}

		private void LookupTrellisingKindModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Common.Parcels.Plot.LookupTrellisingKindFilter> e)
		{
		    e.Params.LoadingLevel = LoadingLevel.LookupEntity;
		    if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.TrellisingKind.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.TrellisingKind.Value };
				}
			}
		}

		/// <summary>
		/// Same flow as the rootstock lookup, using the naming provider and its own function code
		/// for the right checks.
		/// </summary>
		private void LookupNamingModule_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Naming.LookupNamingFilter> e)
		{
			this.InstanceFor<Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider>(Lanlavik.PV.Core.List.Naming.LookupNamingDataProvider.ContextDescription).Invalidate();
            e.Params.DataKinds = DataKinds.Referential;
			e.Params.CanCreateUserDataFromReferential = false;
            if (e.FilterParams != null)
			{
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "197")
					|| Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "197"))
				{
					e.Params.DataKinds = DataKinds.Referential | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
			}
			else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.GotFocus)
			{
                e.Params.LoadingLevel = LoadingLevel.LookupEntity;
			}
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.NamingId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.NamingId.Value };
					e.Params.IsFilterEnable = Lanlavik.PV.Common.Lookup.PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.NamingId);
				}
			}

		}
		#endregion

		#region Initialize Default values

		/// <summary>
		/// Applies the rule's defaults to every new entity created through the shared view
		/// instance, using the business kind chosen for adding.
		/// </summary>
		void PlantedGrapeViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PlantedGrape, PlantedGrapeView> e)
		{
			PlantedGrapeRule.InitializeDefaultValues(e.NewEntity, CurrentObjectBusinessKindToAdd);
		}
		#endregion // Initialize Default values

		/// <summary>
		/// Always true, so every cut opens the cut modal.
		/// </summary>
		public override bool NeedOpenCutModale
		{
			get
			{
				return true;
			}
		}

		#region Save Management
		/// <summary>
		/// Handles the Save execution of the module
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			// While a move tool is active, only the moved geometries are saved. Otherwise
			// deletions, additions and updates go to the service in that order, with each result
			// merged into businessResult.
			BusinessResult businessResult = new BusinessResult();
			if (MoveTool != null)
			{
				SaveMoveGeometries(businessResult);
			}
			else
			{
				// The change lists are copied into the notification args before any service call,
				// so listeners receive the entities that were pending when the save started.
				PlantedGrapeDataChangedNotifierEventArgs eventArgs = new PlantedGrapeDataChangedNotifierEventArgs(new List<PlantedGrape>(), new List<PlantedGrape>(), new List<PlantedGrape>());

				eventArgs.Added.AddRange(AddedEntities);
				eventArgs.Updated.AddRange(ModifiedEntities);
				eventArgs.Deleted.AddRange(DeletedEntities);

				if (DeletedEntities.Count > 0)
				{
					// Deletion sends only the entity ids; additions and updates send entities
					// paired with their map objects.
					businessResult.Merge(ServiceProviderHelper<IInputPlantedGrapeService>.Instance.Delete(DeletedEntities.Select(item => item.Id).ToList()));
				}

				if (AddedEntities.Count > 0)
				{
					businessResult.Merge(ServiceProviderHelper<IInputPlantedGrapeService>.Instance.Add(GetAdded()));
				}

				if (ModifiedEntities.Count > 0)
				{
					businessResult.Merge(ServiceProviderHelper<IInputPlantedGrapeService>.Instance.Update(GetUpdated()));
				}

				// This tests e.Success as it arrived from the manager, before this handler sets it
				// below, so the change notification goes out only when the incoming save already
				// counted as successful.
				if (e.Success)
				{
					this.InstanceFor<UINotifier<PlantedGrapeDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.PlantedGrapeDataChangedNotifierDescription).Notify(eventArgs);
				}
			}

			// Success is set to false, and the map left as it is, only when the check fails and
			// the result has violations. A failed check without violations still ends with success
			// and a map refresh.
			if (CheckBusinessResult(businessResult) == false)
			{
				if (businessResult.HasViolations())
				{
					e.Success = false;
					return;
				}
			}
			e.Success = true;

			RefreshMapAfterSave();
		}

		/// <summary>
		/// If a walking rotation sheet exists but is not active, and the sheet module has a current
		/// item, that whole sheet is refreshed. Otherwise only the aspects and labels of added and
		/// modified map objects with non-empty ids are refreshed, and the legend is recomputed.
		/// </summary>
		private void RefreshMapAfterSave()
		{
			if (!IsSheetActive(SheetBusinessKindKind.WalkingRotationModule)
				&& SheetModule.CurrentItem != null
				&& SheetModule.FindSheet(SheetBusinessKindKind.WalkingRotationModule) != null)
			{
				var sheets = new List<Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet>();
				sheets.Add(SheetModule.FindSheet(SheetBusinessKindKind.WalkingRotationModule).LookupSheet);
				RefreshMap(sheets);
			}
			else
			{
				List<Guid> mapObjectIds = new List<Guid>();
				mapObjectIds.AddRange(AddedEntities.Where((item) => item.MapObjectId != Guid.Empty).Select((item) => { return item.MapObjectId; }));
				mapObjectIds.AddRange(ModifiedEntities.Where((item) => item.MapObjectId != Guid.Empty).Select((item) => { return item.MapObjectId; }));

				RefreshMapAspects(mapObjectIds);
				RefreshLabels(mapObjectIds);
				RefreshLegend();
			}
		}

		/// <summary>
		/// Computes the share of the original plan surface that this piece covers. Example: with
		/// Conversion 10000, a piece area of 25000 is 2.5 units; against an original plan surface
		/// of 10 that gives 0.25. The share stays 1 when the original plan surface or Conversion is
		/// not positive.
		/// </summary>
		protected override PlantedGrape GetCutEntity(Lanlavik.IC.Core.GeoObject mapObject, PlantedGrape cuttingEntity)
		{
			double coefProrata = 1;

			if (cuttingEntity.PlanSurface > 0)
			{
				if (SurfaceLookupUnit.Conversion > 0)
				{
					coefProrata = (mapObject.Geometry.Area() / (double)SurfaceLookupUnit.Conversion) / (double)cuttingEntity.PlanSurface.Value;
				}
			}

			PlantedGrape ipgView = GetCutEntity(cuttingEntity, coefProrata);

			if (SurfaceLookupUnit.Conversion > 0)
			{
				// The piece's plan surface comes directly from its own geometry rather than from
				// the scaled original.
				ipgView.PlanSurface = (decimal)mapObject.Geometry.Area() / SurfaceLookupUnit.Conversion;
			}
			ipgView.MapObjectId = mapObject.Id;

			return ipgView;
		}

		/// <summary>
		/// Deep-copies the original under a new id, scales Surface by the share, and splits the
		/// vine counts in proportion to the surfaces. Example: an original surface of 2.0 with 1000
		/// real and 40 dead feet, at share 0.25, gives 0.5, 250 and 10. Decimal Math.Round rounds
		/// halves to even, so 12.5 becomes 12.
		/// </summary>
		protected override PlantedGrape GetCutEntity(PlantedGrape cuttingEntity, double coefProrata)
		{
			PlantedGrape ipgView = Lanlavik.Data.CloneableManager.DeepCopy<PlantedGrape>(cuttingEntity);
			ipgView.Id = Guid.NewGuid();
			ipgView.Surface *= (decimal)coefProrata;

			if (ipgView.Surface > 0 && cuttingEntity.Surface > 0)
			{
				if (cuttingEntity.RealVineFeetNumber != null)
					ipgView.RealVineFeetNumber = (Int32)System.Math.Round(((decimal)(ipgView.Surface / cuttingEntity.Surface)) * (decimal)cuttingEntity.RealVineFeetNumber);
				if (cuttingEntity.DeadVineFeetNumber != null)
					ipgView.DeadVineFeetNumber = (Int32)System.Math.Round(((decimal)(ipgView.Surface / cuttingEntity.Surface)) * (decimal)cuttingEntity.DeadVineFeetNumber);
			}

			return ipgView;
		}
		#endregion

		/// <summary>Called by Class MergePlantedGrapeViewHelper to merge planted grape</summary>
		/// <returns>List of planted grape to merge</returns>
		public IEnumerable<PlantedGrapeView> MergingViews()
		{
			// Returns an empty sequence unless IsMerging is true and a merge selection is
			// currently held.
			return (IsMerging && _mergingViews != null) ? _mergingViews : Enumerable.Empty<PlantedGrapeView>();
		}

		public override void Merge()
		{
			// Merging needs at least two selected items; with fewer, or with no list, nothing
			// happens.
			if (CurrentItems == null || (CurrentItems.SelectedItems.Count <= 1))
				return;

			BusinessResult br = new BusinessResult();
			Guid geomId = Guid.Empty;

			Hourglass.StartWait();
			// Copied because CreateMergedPlantedGrape adds to and removes from CurrentItems while
			// it walks this list.
			_mergingViews = new List<PlantedGrapeView>(CurrentItems.SelectedItems);

			// In list mode the merge is refused if any selected item has a map object. In map mode
			// it is refused if the selection spans more than one plot. Otherwise the geometries
			// are united.
			if (!IsMapMode)
			{
				//for Box Mode check that at least one MultiSelectedItem has an MapObject
				if (_mergingViews.Any(selectedItem => (!GuidHelper.IsNullOrEmpty(selectedItem.MapObjectId))))
				{
					br.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Viti.Message.MergePlantedGrapeBoxModeError"));
				}
			}
			else if (_mergingViews.Select(item => item.PlotId).Distinct().Count() > 1)
			{
				br.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Viti.Message.MergePlantedGrapePlotError"));
			}
			else
			{
				// set currentObjectBusinessKindToAdd with the kind of the grapePlot to be displayed
				CurrentObjectBusinessKindToAdd = _mergingViews.First().ObjectBusinessKind;
				geomId = CheckMergeGeoConstraints(br);
			}

			// On any violation the wait cursor stops, the messages are shown, and the selection
			// copy is cleared before returning, so nothing is created or removed.
			if (br.HasViolations())
			{
				Hourglass.StopWait();
				CheckBusinessResult(br);
				_mergingViews = null;
				return;
			}

			PlantedGrapeView mergedPlantedGrape = CreateMergedPlantedGrape(_mergingViews, geomId);

			Hourglass.StopWait();
			CurrentItems.MoveCurrentTo(mergedPlantedGrape);
			// The modal opens while _mergingViews is still set, so MergingViews can return the
			// merged sources during the dialog, as long as IsMerging is true.
			OpenModale();
			_mergingViews = null;

			// The map is refreshed only when the union tool returned a geometry id.
			if (geomId != Guid.Empty)
			{
				RefreshMapAfterSave();
			}
		}

		private PlantedGrapeView CreateMergedPlantedGrape(List<PlantedGrapeView> selectedItemsBeforeMerge, Guid mergedPlantedGrapeGeometryId)
		{
			// Add new PlantedGrape
			PlantedGrapeView mergedPlantedGrape = CurrentItems.Add();

			// The merged view first gets the normal defaults and the united geometry id on both
			// the view and its entity; the values taken from the sources then overwrite those
			// defaults.
			PlantedGrapeRule.InitializeDefaultValues(mergedPlantedGrape.Entity, CurrentObjectBusinessKindToAdd);
			mergedPlantedGrape.MapObjectIdOnEntity = mergedPlantedGrape.MapObjectId = mergedPlantedGrapeGeometryId;

			string parcelName = string.Empty;
			decimal greaterSurface = 0;//Surface of greatest planted grape between selected items 
			PlantedGrapeView greatestPlantedGrapeView = null;
			foreach (PlantedGrapeView selectedPlantedGrape in selectedItemsBeforeMerge)
			{
				// Comments are joined in selection order with no separator between them.
				mergedPlantedGrape.Comment += selectedPlantedGrape.Comment;

                if (selectedPlantedGrape.Surface.HasValue)
                {
                    // The comparison is strictly greater, so on equal surfaces the first item
                    // reached is kept. Example: surfaces 3, 5 and 5 pick the first of the two 5s.
                    if (selectedPlantedGrape.Surface.Value > greaterSurface)
                    {
                        // set new name if the surface of current item is greater than greater surface
                        parcelName = selectedPlantedGrape.Name;
                        greaterSurface = selectedPlantedGrape.Surface.Value;
                        // set greater item
                        greatestPlantedGrapeView = selectedPlantedGrape;
                    }
				}
			}

			// When no item has a positive surface, the item whose name sorts first gives both the
			// name and the single-value fields.
			if (greaterSurface == 0)
            {
				// for Box mode, there are 0% cases, then set the name with the first name in order
				parcelName = selectedItemsBeforeMerge.OrderBy(item => item.Name).First().Name;
				// set greater item
				greatestPlantedGrapeView = selectedItemsBeforeMerge.OrderBy(item => item.Name).First();
			}

			mergedPlantedGrape.Name = parcelName;

			//set other fields in common for selected items before merge
			InitializeMergedPlantedGrape(mergedPlantedGrape, selectedItemsBeforeMerge, greatestPlantedGrapeView);

			// Remove all selected items but the generated one
			foreach (PlantedGrapeView selectedPlantedGrape in selectedItemsBeforeMerge)
			{
				// The source items are removed only after all their values have been copied into
				// the merged view.
				CurrentItems.Remove(selectedPlantedGrape);
			}

			return mergedPlantedGrape;
		}

		/// <param name="mergedPlantedGrape">The field <strong>PlantedGrape</strong> must have been initialized</param>
		private static void InitializeMergedPlantedGrape(PlantedGrapeView mergedPlantedGrape,
			List<PlantedGrapeView> selectedItemsBeforeMerge, PlantedGrapeView greatestPlantedGrapeView)
		{
			// Density and spacing values are copied only when all sources agree; otherwise the
			// merged view keeps its default for that field.
			if (selectedItemsBeforeMerge.Select(item => item.Density).AllEqual())
            {
				mergedPlantedGrape.Density = selectedItemsBeforeMerge.First().Density;
			}
			if (selectedItemsBeforeMerge.Select(item => item.GapBetweenRows).AllEqual())
            {
				mergedPlantedGrape.GapBetweenRows = selectedItemsBeforeMerge.First().GapBetweenRows;
			}
			if (selectedItemsBeforeMerge.Select(item => item.SpaceBetweenFeet).AllEqual())
            {
				mergedPlantedGrape.SpaceBetweenFeet = selectedItemsBeforeMerge.First().SpaceBetweenFeet;
			}
			if (selectedItemsBeforeMerge.Select(item => item.GrassingGapBetweenRows).AllEqual())
            {
				mergedPlantedGrape.GrassingGapBetweenRows = selectedItemsBeforeMerge.First().GrassingGapBetweenRows;
			}

			// Enumerable.Sum over nullable values skips nulls and returns 0 when every value is
			// null.
			mergedPlantedGrape.Surface = selectedItemsBeforeMerge.Sum(item => item.Surface);
			var planSurfaceSum = selectedItemsBeforeMerge.Sum(item => item.PlanSurface);
			// A zero plan surface total is stored as null rather than 0.
			mergedPlantedGrape.PlanSurface = planSurfaceSum == 0 ? null : planSurfaceSum;
			mergedPlantedGrape.RealVineFeetNumber = selectedItemsBeforeMerge.Sum(item => item.RealVineFeetNumber);
			mergedPlantedGrape.DeadVineFeetNumber = selectedItemsBeforeMerge.Sum(item => item.DeadVineFeetNumber);

			// Single-value fields such as dates, plot, references and protection kinds come from
			// the item chosen as greatest.
			mergedPlantedGrape.SowingDate = greatestPlantedGrapeView.SowingDate;
			mergedPlantedGrape.SnatchingDate = greatestPlantedGrapeView.SnatchingDate;
			mergedPlantedGrape.PlotId = greatestPlantedGrapeView.PlotId;
			mergedPlantedGrape.RootstockId = greatestPlantedGrapeView.RootstockId;
			mergedPlantedGrape.CutKind = greatestPlantedGrapeView.CutKind;
			mergedPlantedGrape.TrellisingKind = greatestPlantedGrapeView.TrellisingKind;
			mergedPlantedGrape.NamingId = greatestPlantedGrapeView.NamingId;
			mergedPlantedGrape.ClaimId = greatestPlantedGrapeView.ClaimId;
			mergedPlantedGrape.GrassingKindId = greatestPlantedGrapeView.GrassingKindId;
			mergedPlantedGrape.FrostProtectionKindId = greatestPlantedGrapeView.FrostProtectionKindId;
			mergedPlantedGrape.HailProtectionKindId = greatestPlantedGrapeView.HailProtectionKindId;
			mergedPlantedGrape.ManagementKind = greatestPlantedGrapeView.ManagementKind;
			mergedPlantedGrape.CloneData = greatestPlantedGrapeView.CloneData;
			mergedPlantedGrape.PFI = greatestPlantedGrapeView.PFI;
			mergedPlantedGrape.SexualConfusion = greatestPlantedGrapeView.SexualConfusion;
			mergedPlantedGrape.SituationId = greatestPlantedGrapeView.SituationId;
			mergedPlantedGrape.OvergraftingDate = greatestPlantedGrapeView.OvergraftingDate;
			mergedPlantedGrape.FirstSheetDate = greatestPlantedGrapeView.FirstSheetDate;

			// The dead percentage is set only when both totals are non-null and non-zero. Example:
			// 12 dead out of 480 real gives 12 / 480 * 100 = 2.5.
			if (mergedPlantedGrape.RealVineFeetNumber != null &&
				mergedPlantedGrape.RealVineFeetNumber != 0 &&
				mergedPlantedGrape.DeadVineFeetNumber != null &&
				mergedPlantedGrape.DeadVineFeetNumber != 0)
			{
				mergedPlantedGrape.PercentDeadVineFeetNumber = ((decimal)mergedPlantedGrape.DeadVineFeetNumber / (decimal)mergedPlantedGrape.RealVineFeetNumber) * 100;
			}

			InitializeMergedCuadernoPlantedGrape(mergedPlantedGrape, greatestPlantedGrapeView);
		}

		private static void InitializeMergedCuadernoPlantedGrape(PlantedGrapeView mergedView, PlantedGrapeView greatestView)
		{
			// Cuaderno values are copied only when both views have that data. The grass cover
			// activity ids are cleared and then replaced with those of the greatest view.
			if (mergedView.CuadernoPlantedGrape != null && greatestView.CuadernoPlantedGrape != null)
			{
				mergedView.CuadernoPlantedGrape.BeginEdit();
				mergedView.CuadernoPlantedGrape.CoverageWidth = greatestView.CuadernoPlantedGrape.CoverageWidth;
				mergedView.CuadernoPlantedGrape.FreeProjectionWidth = greatestView.CuadernoPlantedGrape.FreeProjectionWidth;
				mergedView.CuadernoPlantedGrape.CoveredDate = greatestView.CuadernoPlantedGrape.CoveredDate;
				mergedView.CuadernoPlantedGrape.InertCoveredDate = greatestView.CuadernoPlantedGrape.InertCoveredDate;

				// clear list
				if (mergedView.CuadernoPlantedGrape != null)
					mergedView.CuadernoPlantedGrape.GrassCoverActivityIds.Clear();

				if (greatestView.CuadernoPlantedGrape.GrassCoverActivityIds != null)
				{
					foreach (var id in greatestView.CuadernoPlantedGrape.GrassCoverActivityIds)
						mergedView.CuadernoPlantedGrape.GrassCoverActivityIds.Add(id);
				}

			}
		}

		private Guid CheckMergeGeoConstraints(BusinessResult br)
		{
			Guid geomId = default(Guid);

			// The union tool writes the geometry id through ref. When it does not set one, geomId
			// stays Guid.Empty, which Merge reads as no geometry to refresh.
			Lanlavik.IC.Core.Tools.ToolUnion.Results ret = ToolManager.Union.Execute(ref geomId);

			switch (ret)
			{
				// Heterogeneous geometries and tool errors both raise the same plot error message
				// that Merge uses for mixed plots.
				case Lanlavik.IC.Core.Tools.ToolUnion.Results.HeterogenousGeometries:
				case Lanlavik.IC.Core.Tools.ToolUnion.Results.Error:
					br.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Viti.Message.MergePlantedGrapePlotError"));
					break;
				case Lanlavik.IC.Core.Tools.ToolUnion.Results.None://Nothing already managed, framework will use Union from geoserver to merge geometries
					break;
			}

			return geomId;
		}

		private List<PlantedGrapeMapObject> GetAdded()
		{
			if (AddedEntities.Count == 0)
				return new List<PlantedGrapeMapObject>();

			// Map objects are keyed by id. When any exist, every added entity needs its map object
			// among them, or the dictionary indexer below throws KeyNotFoundException.
			Dictionary<Guid, PVMapObject> mapObjects = GetAddedMapObjects().ToDictionary(item => item.Id);

			List<PlantedGrapeMapObject> result;
			if (mapObjects.Any())
			{
				foreach (PVMapObject mapObject in mapObjects.Values)
				{
					mapObject.SheetId = MapCategorySheetView.SheetId;
				}

				// Each added entity and its map object take the first object business kind of the
				// current sheet's business kind, and each map object is stamped with the sheet id.
				ObjectBusinessKind objectBusinessKindPlot = MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds.First();

				result = AddedEntities
					.Select(item => new PlantedGrapeMapObject() { PlantedGrape = item, MapObject = mapObjects[item.MapObjectId] }).ToList();

				foreach (var plantedGrapeMapObject in result)
				{
					plantedGrapeMapObject.PlantedGrape.ObjectBusinessKindId = objectBusinessKindPlot.Id;
					plantedGrapeMapObject.MapObject.ObjectBusinessKindId = objectBusinessKindPlot.Id;
				}
			}
			else
			{
				// With no added map objects, the entities are sent without map objects and keep
				// their business kind.
				result = AddedEntities
				.Select(item => new PlantedGrapeMapObject() { PlantedGrape = item, MapObject = null }).ToList();
			}

			return result;
		}

		private List<PlantedGrapeMapObject> GetUpdated()
		{
			if (ModifiedEntities.Count == 0)
				return new List<PlantedGrapeMapObject>();

			// Updates accept entities whose map object did not change: TryGetValue leaves their
			// MapObject null and their plan surface untouched.
			Dictionary<Guid, PVMapObject> mapObjects = GetModifiedMapObjects().ToDictionary(item => item.Id);

			foreach (PVMapObject mapObject in mapObjects.Values)
			{
				mapObject.SheetId = MapCategorySheetView.SheetId;
			}

			List<PlantedGrapeMapObject> result = new List<PlantedGrapeMapObject>(ModifiedEntities.Count);

			foreach (PlantedGrape plantedGrape in ModifiedEntities)
			{
				PlantedGrapeMapObject plantedGrapeMapObject = new PlantedGrapeMapObject();
				plantedGrapeMapObject.PlantedGrape = plantedGrape;

				PVMapObject mapObject;
				mapObjects.TryGetValue(plantedGrape.MapObjectId, out mapObject);
				plantedGrapeMapObject.MapObject = mapObject;

				if (mapObject != null)
				{
					// The plan surface is recomputed from the map object's area divided by the
					// unit's Conversion, matching the way cut pieces get theirs.
					plantedGrape.PlanSurface = (decimal)mapObject.Area / SurfaceLookupUnit.Conversion;
				}
				result.Add(plantedGrapeMapObject);
			}

			return result;
		}

		#region Is map object idAvailable
		/// <summary>
		/// Starts true; InitializeLookups preloads object business kinds only while this is true.
		/// </summary>
		private bool _isMapObjectAvailable = true;

		/// <summary>
		/// Gets or sets the value indicating whether the map object is available
		/// </summary>
		public bool IsMapObjectAvailable
		{
			get { return _isMapObjectAvailable; }
			set { _isMapObjectAvailable = value; }
		}
		#endregion

		private static void ApplyCountryInfoLevelFilter(PlantedGrapeFilter filter)
		{
			// A null filter is left untouched. Otherwise ComplementOrdinary is always requested,
			// and Cuaderno data is added on top when the licence country is "ES".
			if (filter != null)
			{
				filter.PlantedGrapeInfoLevels = PlantedGrapeInfoLevels.ComplementOrdinary;
				if (Lanlavik.PV.Common.ClientContextHelper.ClientContext.InstalledLicence.Country == "ES")
				{
					filter.PlantedGrapeInfoLevels |= PlantedGrapeInfoLevels.CuadernoPlantedGrape;
				}
			}
		}

		#region Implement LoadData
		public bool LoadData(PlantedGrapeFilter filter)
		{
			ApplyCountryInfoLevelFilter(filter);

			BusinessResult<List<PlantedGrape>> Res = ServiceProviderHelper<IInputPlantedGrapeService>.Instance.Load(filter);

			// Entities are replaced only when the check passes. Moving to the first item then
			// triggers the lookup preloading, and InitializeLookups runs last. The return value is
			// the service result's IsSuccess.
			if (CheckBusinessResult(Res))
				CurrentEntities.LoadFrom(Res.Value);

			if (CurrentItems.Count != 0)
				CurrentItems.MoveCurrentToFirst();

			InitializeLookups();

			return Res.IsSuccess;
		}
		#endregion LoadData

		#region Legend
		/// <summary>
		/// Nothing is computed without a map engine or while the walking rotation sheet is
		/// inactive. The select-object theme uses the object-kind legend with surface totals. Any
		/// other theme builds its items with PlantedGrapeLegendMaker.
		/// </summary>
		public override void ComputeLegend()
		{
			if (MapEngine == null)
				return;

			if (!IsSheetActive(SheetBusinessKindKind.WalkingRotationModule))
				return;

			if (CurrentTheme.Theme == Theme.SelectObject)
			{
				UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, null);
				return;
			}

			PlantedGrapeLegendMaker pLM = new PlantedGrapeLegendMaker(this);

			pLM.MakeLegend();

			CheckBusinessResult(pLM.Result.BusinessResult);

			// Aspects are loaded before the items are built, because each item reads its surface
			// aspect through AspectDataProvider.AspectFromId.
			LoadAspects(pLM.Result.Items.Select(item => item.AspectId));

			List<LegendItem> items = (from item in pLM.Result.Items
									  select new LegendItem
									  {
										  MapLegendItem = new MapLegendItem
										  {
											  AspectId = item.AspectId,
											  ThemeValue = item.Label,
											  Surface = item.Surface,
											  Percentage = item.Percentage
										  },

										  Aspect = new Common.Map.Representation.Aspect { Id = item.AspectId, AspectSurface = AspectDataProvider.AspectFromId(item.AspectId, false).AspectSurface },
										  AspectRightType = pLM.Result.AspectRightType,
										  SurfaceFormat = SurfaceFormat
									  }).ToList();

			UpdateLegend(items, pLM.Result.LegendHeader, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String, null);
		}
		#endregion

		public void ResetSurfaceLookupUnit()
		{
			// Only the cached unit is cleared; _surfaceFormat keeps the value it was first given.
			_surfaceLookupUnit = null;
		}
	}


}
