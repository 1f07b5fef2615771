/*
 * Presents an Operation entity as an editable view and keeps its related fields consistent with
 * the national operation referential and the plot settings. Each field is a static property
 * descriptor read and written through GetValue/SetValue, and the static constructor attaches
 * change handlers to some of them. Picking a national operation, typing a name that matches one,
 * or changing the operation kind sets the other fields in turn: kind, surface kind, supply kinds,
 * unit, display flags and direct sowing. Several handlers assign properties that have handlers of
 * their own, so the order of assignments inside each handler decides what the later steps see.
 * Computed RightType properties enable or lock editors from the same data, from the settings and
 * from function rights, and validation is handed to OperationRule.
 */
namespace Lanlavik.PV.Core.List.Operation.InputOperation
{
	using System;
	using Lanlavik.Data;
	using Lanlavik.Rights;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.Windows.Lookups.Internal;
	using Lanlavik.Windows.Rights;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.List.Operation;
	using Lanlavik.PV.Common.Lookup;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Right;
	using Lanlavik.PV.Core.List.Unit;
	using Lanlavik.PV.Core.Parcels.Plot;
	using Lanlavik.Windows.Lookups;
	using Lanlavik.PV.Core.Settings;
	using System.Globalization;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.List.Unit;
	using System.Collections.Generic;
	using System.Linq;
	using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

	/// <summary>
	/// View model over Operation whose values live in the base entity view and are reached only
	/// through the static descriptors declared below.
	/// </summary>
	public class OperationView : EntityViewBase<Operation>
	{
		#region Declaration

		/// <summary>
		/// Instance-level descriptor, used in the static constructor to attach the whole-entity
		/// validation handler.
		/// </summary>
		public static readonly EntityInstanceProperty<Operation, OperationView> OperationViewInstance = new EntityInstanceProperty<Operation, OperationView>();

		/// <summary>
		/// Value descriptors are keyed by the entity member name given as the string, so a typo
		/// there breaks the binding, not compilation.
		/// </summary>
		public static readonly EntityValueProperty<Operation, OperationView, Guid> IdProperty = new EntityValueProperty<Operation, OperationView, Guid>("Id");
		public static readonly EntityValueProperty<Operation, OperationView, string> NameProperty = new EntityValueProperty<Operation, OperationView, string>("Name");
		public static readonly EntityValueProperty<Operation, OperationView, int> OperationKindIdProperty = new EntityValueProperty<Operation, OperationView, int>("OperationKindId");
		public static readonly EntityValueProperty<Operation, OperationView, Guid?> NationalIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("NationalId");

		/// <summary>
		/// List descriptors expose child collections as ListView wrappers, which is why these
		/// properties have no setters; the lists are replaced on the entity itself.
		/// </summary>
		public static readonly EntityListProperty<Operation, OperationView, OperationSupplyKind, OperationSupplyKindView> OperationSupplyKindsProperty = new EntityListProperty<Operation, OperationView, OperationSupplyKind, OperationSupplyKindView>("OperationSupplyKinds");

		public static readonly EntityListProperty<Operation, OperationView, OperationEquipment, OperationEquipmentView> OperationEquipmentsProperty = new EntityListProperty<Operation, OperationView, OperationEquipment, OperationEquipmentView>("OperationEquipments");

		public static readonly EntityListProperty<Operation, OperationView, OperationThird, OperationThirdView> OperationThirdsProperty = new EntityListProperty<Operation, OperationView, OperationThird, OperationThirdView>("OperationThirds");


		public static readonly EntityValueProperty<Operation, OperationView, Guid?> MotivationIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("MotivationId");

		public static readonly EntityValueProperty<Operation, OperationView, Guid> SurfaceKindIdProperty = new EntityValueProperty<Operation, OperationView, Guid>("SurfaceKindId");
		public static readonly EntityValueProperty<Operation, OperationView, Guid?> BurryingModeIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("BurryingModeId");
		public static readonly EntityValueProperty<Operation, OperationView, Guid?> BurryingDelayIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("BurryingDelayId");
		public static readonly EntityValueProperty<Operation, OperationView, Guid?> SPEKindIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("SPEKindId");
		public static readonly EntityValueProperty<Operation, OperationView, Guid?> ZNTKindIdProperty = new EntityValueProperty<Operation, OperationView, Guid?>("ZNTKindId");
		/// <summary>
		/// The short display and visibility flags below are compared against (short) casts of Enum*
		/// values, such as the Active and Inactive members, rather than used as booleans.
		/// </summary>
		public static readonly EntityValueProperty<Operation, OperationView, short> IsVisibleProperty = new EntityValueProperty<Operation, OperationView, short>("IsVisible");
		public static readonly EntityValueProperty<Operation, OperationView, int> OrderProperty = new EntityValueProperty<Operation, OperationView, int>("Order");
		public static readonly EntityValueProperty<Operation, OperationView, short> DisplayTargetProperty = new EntityValueProperty<Operation, OperationView, short>("DisplayTarget");
		public static readonly EntityValueProperty<Operation, OperationView, short> DisplayDrenchVolumeProperty = new EntityValueProperty<Operation, OperationView, short>("DisplayDrenchVolume");
		public static readonly EntityValueProperty<Operation, OperationView, short> DisplayPMGProperty = new EntityValueProperty<Operation, OperationView, short>("DisplayPMG");
		public static readonly EntityValueProperty<Operation, OperationView, short> IsHarvestVisibleProperty = new EntityValueProperty<Operation, OperationView, short>("IsHarvestVisible");
		public static readonly EntityValueProperty<Operation, OperationView, string> CodeProperty = new EntityValueProperty<Operation, OperationView, string>("Code");
		public static readonly EntityValueProperty<Operation, OperationView, string> CodeEventKindProperty = new EntityValueProperty<Operation, OperationView, string>("CodeEventKind");
		public static readonly EntityValueProperty<Operation, OperationView, short> IsFertilizerQuantityVisibleProperty = new EntityValueProperty<Operation, OperationView, short>("IsFertilizerQuantityVisible");
		public static readonly EntityValueProperty<Operation, OperationView, Guid> PMGandDensityUnitIdProperty = new EntityValueProperty<Operation, OperationView, Guid>("PMGandDensityUnitId");
		/// <summary>
		/// Null means no drench volume; it is reset to 0 or null whenever DisplayDrenchVolume
		/// changes.
		/// </summary>
		public static readonly EntityValueProperty<Operation, OperationView, decimal?> DrenchVolumeProperty = new EntityValueProperty<Operation, OperationView, decimal?>("DrenchVolume");
		public static readonly EntityValueProperty<Operation, OperationView, short> DisplayBatchNumberProperty = new EntityValueProperty<Operation, OperationView, short>("DisplayBatchNumber");
		public static readonly EntityValueProperty<Operation, OperationView, bool> IsDepreciableProperty = new EntityValueProperty<Operation, OperationView, bool>("IsDepreciable");
		public static readonly EntityValueProperty<Operation, OperationView, Int16?> WaterOriginIdProperty = new EntityValueProperty<Operation, OperationView, Int16?>("WaterOriginId");
		public static readonly EntityValueProperty<Operation, OperationView, Int16?> RenewableEnergyIdProperty = new EntityValueProperty<Operation, OperationView, Int16?>("RenewableEnergyId");
		public static readonly EntityValueProperty<Operation, OperationView, bool> DirectSowingProperty = new EntityValueProperty<Operation, OperationView, bool>("DirectSowing");
		public static readonly EntityValueProperty<Operation, OperationView, bool> IsPostTreatmentProperty = new EntityValueProperty<Operation, OperationView, bool>("IsPostTreatment");

		#endregion

		#region Properties

		public Guid Id
		{
			get
			{
				return this.GetValue(OperationView.IdProperty);
			}
			set
			{
				this.SetValue(OperationView.IdProperty, value);
			}
		}

		public string Name
		{
			get
			{
				return this.GetValue(OperationView.NameProperty);
			}
			set
			{
				this.SetValue(OperationView.NameProperty, value);
			}
		}

		public int OperationKindId
		{
			get
			{
				return this.GetValue(OperationView.OperationKindIdProperty);
			}
			set
			{
				this.SetValue(OperationView.OperationKindIdProperty, value);
			}
		}

		public Guid? NationalId
		{
			get
			{
				return this.GetValue(OperationView.NationalIdProperty);
			}
			set
			{
				this.SetValue(OperationView.NationalIdProperty, value);
			}
		}

		public ListView<OperationSupplyKindView> OperationSupplyKinds
		{
			get
			{
				return this.GetValue(OperationView.OperationSupplyKindsProperty);
			}
		}

		public ListView<OperationEquipmentView> OperationEquipments
		{
			get
			{
				return this.GetValue(OperationView.OperationEquipmentsProperty);
			}
		}

		public ListView<OperationThirdView> OperationThirds
		{
			get
			{
				return this.GetValue(OperationView.OperationThirdsProperty);
			}
		}

		public Guid? MotivationId
		{
			get
			{
				return this.GetValue(OperationView.MotivationIdProperty);
			}
			set
			{
				this.SetValue(OperationView.MotivationIdProperty, value);
			}
		}

		public Guid SurfaceKindId
		{
			get
			{
				return this.GetValue(OperationView.SurfaceKindIdProperty);
			}
			set
			{
				this.SetValue(OperationView.SurfaceKindIdProperty, value);
			}
		}

		public Guid? BurryingModeId
		{
			get
			{
				return this.GetValue(OperationView.BurryingModeIdProperty);
			}
			set
			{
				this.SetValue(OperationView.BurryingModeIdProperty, value);
			}
		}

		public Guid? BurryingDelayId
		{
			get
			{
				return this.GetValue(OperationView.BurryingDelayIdProperty);
			}
			set
			{
				this.SetValue(OperationView.BurryingDelayIdProperty, value);
			}
		}

		public Guid? SPEKindId
		{
			get
			{
				return this.GetValue(OperationView.SPEKindIdProperty);
			}
			set
			{
				this.SetValue(OperationView.SPEKindIdProperty, value);
			}
		}

		public Guid? ZNTKindId
		{
			get
			{
				return this.GetValue(OperationView.ZNTKindIdProperty);
			}
			set
			{
				this.SetValue(OperationView.ZNTKindIdProperty, value);
			}
		}

		public short IsVisible
		{
			get
			{
				return this.GetValue(OperationView.IsVisibleProperty);
			}
			set
			{
				this.SetValue(OperationView.IsVisibleProperty, value);
			}
		}

		public int Order
		{
			get
			{
				return this.GetValue(OperationView.OrderProperty);
			}
			set
			{
				this.SetValue(OperationView.OrderProperty, value);
			}
		}

		public short DisplayTarget
		{
			get
			{
				return this.GetValue(OperationView.DisplayTargetProperty);
			}
			set
			{
				this.SetValue(OperationView.DisplayTargetProperty, value);
			}
		}

		public short DisplayDrenchVolume
		{
			get
			{
				return this.GetValue(OperationView.DisplayDrenchVolumeProperty);
			}
			set
			{
				this.SetValue(OperationView.DisplayDrenchVolumeProperty, value);
			}
		}

		public short DisplayPMG
		{
			get
			{
				return this.GetValue(OperationView.DisplayPMGProperty);
			}
			set
			{
				this.SetValue(OperationView.DisplayPMGProperty, value);
			}
		}

		public short IsHarvestVisible
		{
			get
			{
				return this.GetValue(OperationView.IsHarvestVisibleProperty);
			}
			set
			{
				this.SetValue(OperationView.IsHarvestVisibleProperty, value);
			}
		}

		public string Code
		{
			get
			{
				return this.GetValue(OperationView.CodeProperty);
			}
			set
			{
				this.SetValue(OperationView.CodeProperty, value);
			}
		}

		public string CodeEventKind
		{
			get
			{
				return this.GetValue(OperationView.CodeEventKindProperty);
			}
			set
			{
				this.SetValue(OperationView.CodeEventKindProperty, value);
			}
		}

		public short IsFertilizerQuantityVisible
		{
			get
			{
				return this.GetValue(OperationView.IsFertilizerQuantityVisibleProperty);
			}
			set
			{
				this.SetValue(OperationView.IsFertilizerQuantityVisibleProperty, value);
			}
		}

		public Guid PMGandDensityUnitId
		{
			get
			{
				return this.GetValue(OperationView.PMGandDensityUnitIdProperty);
			}
			set
			{
				this.SetValue(OperationView.PMGandDensityUnitIdProperty, value);
			}
		}

		public decimal? DrenchVolume
		{
			get
			{
				return this.GetValue(OperationView.DrenchVolumeProperty);
			}
			set
			{
				this.SetValue(OperationView.DrenchVolumeProperty, value);
			}
		}

		public short DisplayBatchNumber
		{
			get
			{
				return this.GetValue(OperationView.DisplayBatchNumberProperty);
			}
			set
			{
				this.SetValue(OperationView.DisplayBatchNumberProperty, value);
			}
		}

		public bool IsDepreciable
		{
			get
			{
				return this.GetValue(OperationView.IsDepreciableProperty);
			}
			set
			{
				this.SetValue(OperationView.IsDepreciableProperty, value);
			}
		}

		public Int16? WaterOriginId
		{
			get
			{
				return this.GetValue(OperationView.WaterOriginIdProperty);
			}
			set
			{
				this.SetValue(OperationView.WaterOriginIdProperty, value);
			}
		}

		public Int16? RenewableEnergyId
		{
			get
			{
				return this.GetValue(OperationView.RenewableEnergyIdProperty);
			}
			set
			{
				this.SetValue(OperationView.RenewableEnergyIdProperty, value);
			}
		}

		public bool DirectSowing
		{
			get
			{
				return this.GetValue(OperationView.DirectSowingProperty);
			}
			set
			{
				this.SetValue(OperationView.DirectSowingProperty, value);
			}
		}

		public bool IsPostTreatment
		{
			get
			{
				return this.GetValue(OperationView.IsPostTreatmentProperty);
			}
			set
			{
				this.SetValue(OperationView.IsPostTreatmentProperty, value);
			}
		}

		#endregion

		/// <summary>
		/// A post-treatment national operation always locks the drench volume; otherwise it is
		/// editable only while DisplayDrenchVolume is Active.
		/// </summary>
		[DependOn("DisplayDrenchVolume")]
		public RightType DrenchVolumeOverrideRightType
		{
			get
			{
				// NationalLookup queries the provider on each read and returns null when there is
				// no national id or no module.
				LookupOperation nationalLookup = this.NationalLookup;
				if (nationalLookup != null && nationalLookup.IsPostTreatment)
				{
					return RightType.ReadOnly;
				}
				if (this.DisplayDrenchVolume == (short)EnumDisplayDrenchVolume.Active)
				{
					return RightType.Modification;
				}

				return RightType.ReadOnly;
			}
		}

		/// <summary>
		/// Locks the post-treatment flag when the selected national operation is itself a
		/// post-treatment, and allows editing in every other case, including when no national id is
		/// set.
		/// </summary>
		[DependOn("NationalId")]
		public RightType IsPostTreatmentOverrideRightType
		{
			get
			{
				LookupOperation lookupOperation = null;
				if (this.NationalId.HasValue)
				{
					// The referential entry is fetched again on every read instead of being cached
					// on the view.
					lookupOperation = this.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(this.NationalId.Value);
				}
				if (lookupOperation != null && lookupOperation.IsPostTreatment)
				{
					return RightType.ReadOnly;
				}

				return RightType.Modification;
			}
		}

		/// <summary>
		/// Decides whether the direct sowing control is shown and editable; when the box is hidden,
		/// OperationKindIdProperty_Changed also clears DirectSowing.
		/// </summary>
		[DependOn("OperationKindId")]
		[DependOn("NationalId")]
		public RightType SiembraDirectaRightType
		{
			get
			{
				// When function "303" has no rights, the control is hidden whatever the operation.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
				{
					return RightType.None;
				}
				// The kind's string value from EnumHelperPV is parsed to an int to compare with
				// OperationKindId; the fixed Guid is a specific national operation id.
				if (this.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.FertilizingMaterialSpreading))
					|| this.NationalId == new Guid("1DAB3263-B6D0-4B3C-BDBD-3377E9AFFA97"))
				{
					return RightType.Modification;
				}

				return RightType.None;
			}
		}

		/// <summary>
		/// Same test as SiembraDirectaRightType, but a cell that does not qualify stays visible as
		/// read-only instead of hidden.
		/// </summary>
		[DependOn("OperationKindId")]
		[DependOn("NationalId")]
		public RightType SiembraDirectaCellOverrideRightType
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
				{
					return RightType.None;
				}
				if (this.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.FertilizingMaterialSpreading))
					|| this.NationalId == new Guid("1DAB3263-B6D0-4B3C-BDBD-3377E9AFFA97"))
				{
					return RightType.Modification;
				}

				return RightType.ReadOnly;
			}
		}

		/// <summary>
		/// Wires the change handlers once per type; the lambdas route each event to the instance in
		/// e.EntityView, so inside those handlers this and e.EntityView are the same view.
		/// </summary>
		static OperationView()
		{
			OperationView.OperationViewInstance.Validating += OperationViewInstance_Validating;
			OperationView.OperationKindIdProperty.Changed += (sender, e) => e.EntityView.OperationKindIdProperty_Changed(sender, e);
			OperationView.NameProperty.Changed += (sender, e) => e.EntityView.NameProperty_Changed(sender, e);
			OperationView.NationalIdProperty.Changed += (sender, e) => e.EntityView.NationalIdProperty_Changed(sender, e);
			OperationView.DisplayPMGProperty.Changed += (sender, e) => e.EntityView.DisplayPMGProperty_Changed(sender, e);
			// This handler is static because it only touches e.EntityView.
			OperationView.DisplayDrenchVolumeProperty.Changed += DisplayDrenchVolumeProperty_Changed;

			// Every surface-kind lookup opened from an operation view is narrowed by the static
			// Initialize overload further down.
			UILookupModuleBase<LookupSurfaceModule, LookupSurface, EntityViewBase<LookupSurface>, Guid, LookupSurfaceFilter, EntityViewBase<LookupSurfaceFilter>>.LookupEvents[OperationView.SurfaceKindIdProperty].Initialize += OperationView_Initialize;
		}

		/// <summary>
		/// Each new instance adds its own handler to the shared national-id lookup event, so the
		/// lookup filter is built from that instance's OperationKindId.
		/// </summary>
		public OperationView()
		{
			#region Constructeurs generes

			UILookupModuleBase<LookupOperationModule, LookupOperation, LookupOperationView, Guid, LookupOperationFilter, EntityViewBase<LookupOperationFilter>>.LookupEvents[OperationView.NationalIdProperty].Initialize += this.OperationView_Initialize;

			#endregion

			// MinValue is set on the static descriptor, so this lower bound of 0 applies to every
			// OperationView.
			OperationView.DrenchVolumeProperty.MinValue = 0;
		}

		/// <summary>
		/// Keeps DrenchVolume in step with its display flag: switching to Active starts the volume
		/// at 0, and any other value clears it to null.
		/// </summary>
		private static void DisplayDrenchVolumeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Operation, OperationView, short> e)
		{
			if (e.CurrentValue == (short)EnumDisplayDrenchVolume.Active)
			{
				e.EntityView.DrenchVolume = 0;
			}
			else
			{
				e.EntityView.DrenchVolume = null;
			}
		}


		/// <summary>
		/// When PMG display is switched on and no unit is chosen yet, the unit defaults to the key
		/// of the KG unit code.
		/// </summary>
		private void DisplayPMGProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Operation, OperationView, short> e)
		{
			// An existing unit is never overwritten here; IsNullOrEmpty treats Guid.Empty as
			// unset.
			if (this.PMGandDensityUnitId.IsNullOrEmpty() && this.DisplayPMG == (short)EnumDisplayPMG.Active)
			{
				BusinessResult businessResult;
				// CodeToKey reports failures through the out result, which CheckBusinessResult
				// then surfaces.
				this.PMGandDensityUnitId = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(EnumHelperPV.StringValueOf(UnitCodes.KG), out businessResult);
				this.CheckBusinessResult(businessResult);
			}
		}

		/// <summary>
		/// Copies defaults from the chosen national operation into the view; the WaterOriginId and
		/// RenewableEnergyId resets at the end run on every change, including a change to null.
		/// </summary>
		private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Operation, OperationView, Guid?> e)
		{
			if (e.CurrentValue.HasValue)
			{
				// If the id does not resolve to a referential entry, nothing is copied but the two
				// resets below still happen.
				LookupOperation lookupOperation = e.EntityView.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(e.CurrentValue.Value);

				if (lookupOperation != null)
				{
					// A name the user has already entered is kept; only an empty name is filled
					// from the referential.
					if (string.IsNullOrEmpty(e.EntityView.Name))
					{
						e.EntityView.Name = lookupOperation.Name;
					}

					// Assigning the kind goes through OperationKindIdProperty_Changed when the
					// value changes. NationalId already holds the new value there, so the kinds
					// match and the national id is kept, but the display flags, unit and SPE/ZNT
					// ids are set again by that handler.
					e.EntityView.OperationKindId = lookupOperation.OperationKindId;

					// GetSurfaceKindId may replace the referential surface kind with the plot kind
					// when the settings do not manage that SPE or ZNT kind.
					BusinessResult<Guid> retValGetSurfaceKindId = this.GetSurfaceKindId(lookupOperation);
					this.CheckBusinessResult(retValGetSurfaceKindId);
					e.EntityView.SurfaceKindId = retValGetSurfaceKindId.Value;

					#region Produit et types d'engrais associes
					// Supply kinds are copied into a new collection of item clones, so later edits
					// on the view never change the cached referential entry.
					if (lookupOperation.OperationSupplyKinds != null)
					{
						OperationSupplyKindCollection operationSupplyKindCollection = new OperationSupplyKindCollection();
						operationSupplyKindCollection.AddRange(lookupOperation.OperationSupplyKinds.Select(item => item.Clone()));
						e.EntityView.Entity.OperationSupplyKinds = operationSupplyKindCollection;

						// The entity's list was replaced directly rather than through SetValue, so
						// bindings are notified by hand.
						e.EntityView.RaisePropertyChanged("OperationSupplyKinds");
					}
					#endregion

					// This runs after the kind handler above, so a unit defined on the referential
					// entry takes the final word over the KG default.
					if (!lookupOperation.PMGandDensityUnitId.IsNullOrEmpty())
					{
						this.PMGandDensityUnitId = lookupOperation.PMGandDensityUnitId;
					}

					e.EntityView.IsDepreciable = lookupOperation.IsDepreciable;

					// Direct sowing is switched on only for this one national id and switched off
					// for every other resolved one.
					if (e.CurrentValue == new Guid("60648718-3C48-4E3F-9331-4E0B0598CAE5"))
					{
						e.EntityView.DirectSowing = true;
					}
					else
					{
						e.EntityView.DirectSowing = false;
					}

					// Placed after the kind change because that handler may have set
					// DisplayDrenchVolume to Active; this forces it back to Inactive and clears
					// the volume for post-treatments.
					if (lookupOperation.IsPostTreatment == true)
					{
						e.EntityView.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Inactive;
						e.EntityView.DrenchVolume = null;
					}
				}
			}

			this.WaterOriginId = null;
			this.RenewableEnergyId = null;
		}

		/// <summary>
		/// While no national operation is linked, tries to find one whose name matches the typed
		/// text and, if one is found, links it.
		/// </summary>
		private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Operation, OperationView, string> e)
		{
			// Once a national id is set the name is free text and triggers no lookup.
			if (e.EntityView.NationalId.IsNullOrEmpty())
			{
				if (!string.IsNullOrEmpty(e.CurrentValue))
				{
					LookupOperationDataProvider dataProvider = e.EntityView.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description);

					// The typed name becomes the filter value; the provider decides how it is
					// matched and returns null when nothing matches.
					LookupOperationFilter lookupOperationFilter = new LookupOperationFilter();
					lookupOperationFilter.LoadingLevel = LoadingLevel.Medium;
					lookupOperationFilter.FilterValue = e.CurrentValue;

					LookupOperation lookupOperation = dataProvider.GetEntity(lookupOperationFilter);

					if (lookupOperation != null)
					{
						e.EntityView.OperationKindId = lookupOperation.OperationKindId;
						// The kind is set before the national id, so while the kind handler runs
						// NationalId is still empty and cannot be cleared. Setting NationalId then
						// runs NationalIdProperty_Changed, which leaves the now non-empty name
						// alone.
						e.EntityView.NationalId = lookupOperation.Id;

						BusinessResult<Guid> retValGetSurfaceKindId = this.GetSurfaceKindId(lookupOperation);
						this.CheckBusinessResult(retValGetSurfaceKindId);
						e.EntityView.SurfaceKindId = retValGetSurfaceKindId.Value;

						#region Produit et types d'engrais associes
						// The deep copy is assigned as is, replacing the cloned list that
						// NationalIdProperty_Changed has just put on the entity.
						LookupOperation lookupOperationClone = new LookupOperation();
						CloneableManager.DeepCopy(lookupOperation, lookupOperationClone);

						if (lookupOperationClone.OperationSupplyKinds != null)
						{
							e.EntityView.Entity.OperationSupplyKinds = lookupOperationClone.OperationSupplyKinds;

							e.EntityView.RaisePropertyChanged("OperationSupplyKinds");
						}
						#endregion
					}
				}

				// Runs whether or not a match was found: a fertilizing-material-spreading
				// operation without a unit defaults to KG.
				if (e.EntityView.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.FertilizingMaterialSpreading), CultureInfo.InvariantCulture)
					&& this.PMGandDensityUnitId.IsNullOrEmpty())
				{
					BusinessResult businessResult;
					this.PMGandDensityUnitId = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(EnumHelperPV.StringValueOf(UnitCodes.KG), out businessResult);
					this.CheckBusinessResult(businessResult);
				}
			}
		}

		/// <summary>
		/// Retourne le lookup operation courant de la vue
		/// </summary>
		public LookupOperation NationalLookup
		{
			// Returns the referential entry for the current NationalId, fetched from the provider
			// on each read.
			get
			{
				// The Module check keeps this property usable before the view is attached to a
				// module.
				if (this.NationalId.IsNullOrEmpty() || this.Module == null)
				{
					return null;
				}

				return this.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(this.NationalId.Value);
			}
		}

		/// <summary>
		/// Resets everything that depends on the operation kind: it drops a national id whose kind
		/// no longer matches, picks the unit, preselects the surface and SPE/ZNT kinds, sets the
		/// display flags and clears direct sowing when it is no longer allowed.
		/// </summary>
		private void OperationKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Operation, OperationView, int> e)
		{
			LookupOperation lookupOperation = null;
			BusinessResult retVal = new BusinessResult();

			// A non-null NationalId is resolved so its kind and unit can be compared with the new
			// kind.
			if (this.NationalId != null)
			{
				lookupOperation = this.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(this.NationalId.Value);
			}
			if (lookupOperation != null)
			{
				// For example, if the referential entry has the Harvest kind and the user picks
				// Work, the link is removed, which in turn runs NationalIdProperty_Changed with
				// null and clears water origin and renewable energy.
				if (e.CurrentValue != lookupOperation.OperationKindId)
				{
					this.NationalId = null;
				}
			}

			// Work operations never carry a PMG/density unit, so it is cleared to Guid.Empty.
			if (e.CurrentValue == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Work), CultureInfo.InvariantCulture))
			{
				this.PMGandDensityUnitId = Guid.Empty;
			}
			else if (lookupOperation == null || lookupOperation.PMGandDensityUnitId.IsNullOrEmpty())
			{
				// With no referential unit to use, only fertilizing material spreading gets the KG
				// default, and only when no unit is set yet.
				if (e.CurrentValue == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.FertilizingMaterialSpreading), CultureInfo.InvariantCulture)
					&& this.PMGandDensityUnitId.IsNullOrEmpty())
				{
					BusinessResult businessResult;
					this.PMGandDensityUnitId = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(EnumHelperPV.StringValueOf(UnitCodes.KG), out businessResult);
					retVal.Merge(businessResult);
				}
			}
			else
			{
				// A unit defined on the still-linked referential operation wins over whatever the
				// view held.
				this.PMGandDensityUnitId = lookupOperation.PMGandDensityUnitId;
			}

			// Fertilization and draft operations preselect the Plot surface kind and use it as the
			// SPE kind as well; every other kind clears both SPE and ZNT.
			if (e.CurrentValue == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Fertilization), CultureInfo.InvariantCulture))
			{
				// The provider's cache is cleared before querying so the list is reloaded with
				// this filter.
				this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).Clear();

				LookupSurfaceDataProvider dataProvider = this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);

				LookupSurfaceFilter lookupSurfaceFilter = new LookupSurfaceFilter { SurfaceKinds = SurfaceKinds.AgriculturalArea | SurfaceKinds.Plot };
				lookupSurfaceFilter.LoadingLevel = LoadingLevel.Medium;

				// The query asks for agricultural areas and plots, keeps only the Plot kind and
				// takes the first one; First throws InvalidOperationException if none is returned.
				LookupSurface lookupSurface = dataProvider.GetEntities(lookupSurfaceFilter, out retVal)
					.Cast<LookupSurface>()
					.Where(item => item.SurfaceKind == SurfaceKinds.Plot)
					.First();
				this.SurfaceKindId = lookupSurface.Id;

				this.SPEKindId = this.SurfaceKindId;
				this.ZNTKindId = null;
			}
			else if (e.CurrentValue == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.DraftOperation), CultureInfo.InvariantCulture))
			{
				this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).Clear();

				LookupSurfaceDataProvider dataProvider = this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);

				// Same as the fertilization branch, but the query asks for areas instead of
				// agricultural areas.
				LookupSurfaceFilter lookupSurfaceFilter = new LookupSurfaceFilter { SurfaceKinds = SurfaceKinds.Area | SurfaceKinds.Plot };
				lookupSurfaceFilter.LoadingLevel = LoadingLevel.Medium;

				LookupSurface lookupSurface = dataProvider.GetEntities(lookupSurfaceFilter, out retVal)
					.Cast<LookupSurface>()
					.Where(item => item.SurfaceKind == SurfaceKinds.Plot)
					.First();

				this.SurfaceKindId = lookupSurface.Id;

				this.SPEKindId = this.SurfaceKindId;
				this.ZNTKindId = null;
			}
			else
			{
				this.SPEKindId = null;
				this.ZNTKindId = null;
			}

			// The int kind is mapped back to OperationKinds through its invariant string form.
			// Kinds without a case, such as DraftOperation, keep their current display flags.
			switch ((OperationKinds)EnumHelperPV.EnumValueOf<OperationKinds>(e.CurrentValue.ToString(CultureInfo.InvariantCulture)))
			{
				case OperationKinds.Work:
					this.DisplayTarget = (short)EnumDisplayTargetOp.Inactive;
					this.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Inactive;
					this.DisplayPMG = (short)EnumDisplayPMG.Inactive;
					this.IsHarvestVisible = (short)EnumIsHarvestVisible.Inactive;
					this.IsFertilizerQuantityVisible = (short)EnumIsFertilizerQuantityVisible.Inactive;
					this.DisplayBatchNumber = (short)EnumDisplayBatchNumber.Inactive;
					break;
				case OperationKinds.FertilizingMaterialSpreading:
					this.DisplayTarget = (short)EnumDisplayTargetOp.Active;
					this.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Inactive;
					this.DisplayPMG = (short)EnumDisplayPMG.Active;
					this.IsHarvestVisible = (short)EnumIsHarvestVisible.Inactive;
					this.IsFertilizerQuantityVisible = (short)EnumIsFertilizerQuantityVisible.Inactive;
					this.DisplayBatchNumber = (short)EnumDisplayBatchNumber.Active;
					break;
				case OperationKinds.Fertilization:
					this.DisplayTarget = (short)EnumDisplayTargetOp.Inactive;
					this.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Inactive;
					this.DisplayPMG = (short)EnumDisplayPMG.Inactive;
					this.IsHarvestVisible = (short)EnumIsHarvestVisible.Inactive;
					this.IsFertilizerQuantityVisible = (short)EnumIsFertilizerQuantityVisible.Active;
					this.DisplayBatchNumber = (short)EnumDisplayBatchNumber.Inactive;
					break;
				case OperationKinds.Application:
					this.DisplayTarget = (short)EnumDisplayTargetOp.Active;
					// Application is the only kind that shows drench volume, so
					// DisplayDrenchVolumeProperty_Changed then starts DrenchVolume at 0.
					this.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Active;
					this.DisplayPMG = (short)EnumDisplayPMG.Inactive;
					this.IsHarvestVisible = (short)EnumIsHarvestVisible.Inactive;
					this.IsFertilizerQuantityVisible = (short)EnumIsFertilizerQuantityVisible.Inactive;
					this.DisplayBatchNumber = (short)EnumDisplayBatchNumber.Active;
					break;
				case OperationKinds.Harvest:
					this.DisplayTarget = (short)EnumDisplayTargetOp.Inactive;
					this.DisplayDrenchVolume = (short)EnumDisplayDrenchVolume.Inactive;
					this.DisplayPMG = (short)EnumDisplayPMG.Inactive;
					this.IsHarvestVisible = (short)EnumIsHarvestVisible.Active;
					this.IsFertilizerQuantityVisible = (short)EnumIsFertilizerQuantityVisible.Inactive;
					this.DisplayBatchNumber = (short)EnumDisplayBatchNumber.Inactive;
					break;
			}

			// SiembraDirectaRightType is evaluated after NationalId may have been cleared above,
			// so the check uses the final kind and national id.
			if (this.SiembraDirectaRightType != RightType.Modification && e.EntityView.DirectSowing)
			{
				// On ne peut pas activer la case si le type ne précise pas semis direct
				e.EntityView.DirectSowing = false;
			}

			// retVal was last filled by whichever provider call above wrote to it, and any
			// violation is reported only after all fields have been set.
			this.CheckBusinessResult(retVal);
		}

		/// <summary>
		/// Plot settings are fetched from SettingsManager on each read.
		/// </summary>
		public PlotSettings PlotSettings
		{
			get
			{
				return SettingsManager.GetSettings<PlotSettings>();
			}
		}

		/// <summary>
		/// Opens the surface kind editor only in two cases; every other kind hides it.
		/// </summary>
		[DependOn("OperationKindId")]
		public RightType SurfaceKindOverrideRightType
		{
			get
			{
				// Application, when ZNT is managed in the plot settings and function "95" grants
				// some right.
				if (this.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Application), CultureInfo.InvariantCulture)
					&& PlotSettings.IsZNTManaged == (short)BooleanNumber.Yes
					&& !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "95"))
				{
					return RightType.Modification;
				}
				// Fertilization, when SPE is managed in the plot settings; no function right is
				// checked for this case.
				if (this.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Fertilization), CultureInfo.InvariantCulture)
					&& PlotSettings.IsSPEManaged == (short)BooleanNumber.Yes)
				{
					return RightType.Modification;
				}

				return RightType.None;
			}
		}

		/// <summary>
		/// Rights for the burying fields: hidden for laboratory customers, otherwise taken from the
		/// "C_LinkedConcept_37" function when it exists, and editable when it does not.
		/// </summary>
		public RightType BurryingOverrideRightType
		{
			get
			{
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Laboratory)
				{
					return RightType.None;
				}
				if (FunctionManager.Instance.GetFunction("C_LinkedConcept_37") != null)
				{
					return FunctionManager.Instance.GetFunction("C_LinkedConcept_37").RightType;
				}

				return RightType.Modification;
			}
		}

		/// <summary>
		/// Inverse of IsHarvestVisible, true only when that flag equals Inactive, for bindings that
		/// need the negated value.
		/// </summary>
		[DependOn("IsHarvestVisible")]
		public bool IsHarvestNoVisible
		{
			get
			{
				return this.IsHarvestVisible == (short)EnumIsHarvestVisible.Inactive;
			}
		}

		/// <summary>
		/// Builds the filter for the national operation lookup: it always restricts to Measure data
		/// and, when OperationKindId is zero or less, also sets the OperationKinds filter from that
		/// value.
		/// </summary>
		private void OperationView_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
		{
			e.Params.DataKinds = DataKinds.Measure;
			if (this.OperationKindId <= 0)
			{
				e.Params.OperationKinds = EnumHelperPV.EnumValueOf<OperationKinds>(this.OperationKindId.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Lors du filtrage des zones pour la saisie d'une O.F
		/// </summary>
		private static void OperationView_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSurfaceFilter> e)
		{
			// Seuls les plots ou zones agricoles ou tournières
			// et perimetre de pulvérisation
			e.Params.SurfaceKinds = SurfaceKinds.Plot | SurfaceKinds.AgriculturalArea | SurfaceKinds.Area;
		}

		/// <summary>
		/// On montre les erreurs de validation
		/// </summary>
		private static void OperationViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Operation, OperationView> e)
		{
			// A separate result is used so that only results with violations are merged into the
			// event's result.
			BusinessResult businessResult = new BusinessResult();

			// Validates the entity being edited, not the saved one, so the current edits are what
			// get checked.
			new OperationRule().CheckOperation(e.EntityView.UpdatingEntity, businessResult);

			if (businessResult.HasViolations())
			{
				e.BusinessResult.Merge(businessResult);
			}
		}

		/// <summary>
		/// Text colour for the national operation column, chosen from the entry's referential and
		/// visibility flags.
		/// </summary>
		[DependOn("NationalId")]
		public string ReferentialForeground
		{
			get
			{
				LookupOperation lookupOperation = null;
				if (this.NationalId.HasValue)
				{
					lookupOperation = this.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(this.NationalId.Value);
				}
				if (lookupOperation != null)
				{
					return PVLookupHelper.GetForeground(lookupOperation.IsReferential, lookupOperation.IsVisible);
				}

				// Used when no national id is set or the id does not resolve to an entry.
				return "Black";
			}
		}

		/// <summary>
		/// Retourne l'id kind de la surface selon la condition :
		///  Si dont le réglage n'est pas actif, retourner l'identifiant de la parcelle.
		///  Exceptions :
		///  Si pour kind SPE de solide, liquid ou autre, et reglage SPE non managé : retourner ident de la zone
		///  Si pour kind ZNT, et reglage ZNT non managé : retourner ident de la zone
		/// </summary>
		private BusinessResult<Guid> GetSurfaceKindId(LookupOperation lookupOperation)
		{
			// Starts with Guid.Empty, so a caller assigning Value still gets a Guid when the
			// branch below finds no plot.
			BusinessResult<Guid> retVal = new BusinessResult<Guid>();
			retVal.Value = Guid.Empty;

			// PlotSettings can be null here; then the referential surface kind is returned
			// unchanged.
			PlotSettings plotSettings = SettingsManager.GetSettings<PlotSettings>();

			LookupSurface lookupSurfaceKind = this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntity(lookupOperation.SurfaceKindId);
			// Falls back to the plot kind when the referential surface kind needs a setting that
			// is switched off. For example, a Solid SPE code with IsSPEManureManaged set to No, or
			// a WindProtection surface with IsZNTManaged set to No, gives the plot id; a Liquid
			// code with its setting Yes keeps lookupOperation.SurfaceKindId.
			if (plotSettings != null && lookupSurfaceKind != null &&
				(
				(lookupSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Solid) && plotSettings.IsSPEManureManaged == (short)BooleanNumber.No) ||
				(lookupSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Liquid) && plotSettings.IsSPELiquidManureManaged == (short)BooleanNumber.No) ||
				(lookupSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Other) && plotSettings.IsSPEOtherManaged == (short)BooleanNumber.No) ||
				(lookupSurfaceKind.SurfaceKind == SurfaceKinds.WindProtection && plotSettings.IsZNTManaged == (short)BooleanNumber.No)
				))
			{
				LookupSurfaceDataProvider dataProvider = this.Module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description);

				LookupSurfaceFilter lookupSurfaceFilter = new LookupSurfaceFilter { SurfaceKinds = SurfaceKinds.AgriculturalArea | SurfaceKinds.Plot };
				lookupSurfaceFilter.LoadingLevel = LoadingLevel.Medium;

				BusinessResult roTemp;
				// Errors from loading the surface list are merged into the returned result, and
				// callers pass it to CheckBusinessResult.
				List<LookupSurface> lookupSurfaceKinds = dataProvider.GetEntities(lookupSurfaceFilter, out roTemp).ToList();
				retVal.Merge(roTemp);
				// First throws InvalidOperationException when the list holds no Plot kind.
				LookupSurface lookupSurface = lookupSurfaceKinds
					.Cast<LookupSurface>()
					.Where(item => item.SurfaceKind == SurfaceKinds.Plot)
					.First();

				if (lookupSurface != null)
				{
					retVal.Value = lookupSurface.Id;
				}
			}
			else
			{
				// Here the surface kind comes straight from the referential entry, including when
				// no surface matches lookupOperation.SurfaceKindId.
				retVal.Value = lookupOperation.SurfaceKindId;
			}

			return retVal;
		}
	}
}
