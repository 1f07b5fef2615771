namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using Lanlavik;
	using Lanlavik.ComponentModel;
	using Lanlavik.Data;
	using Lanlavik.Rights;
	using Lanlavik.Windows;
	using Lanlavik.Windows.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Map.Config.Sheet;
	using Lanlavik.PV.Common.Parcel;
	using Lanlavik.PV.Common.Parcels;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Core.List.Unit;
	using Lanlavik.PV.Core.Map.Spreading;
	using Lanlavik.PV.Core.Map.UIMapForm;
	using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
	using Lanlavik.PV.Core.Settings;
	using Lanlavik.PV.Common.List.Unit;
	using Lanlavik.Windows.Data.Internal;
	using Lanlavik.Windows.Data.PropertyDescription;
	
	/// <summary>
	/// View for PlantedGrape entity.
	/// </summary>
	public class PlantedGrapeView : EntityViewBase<PlantedGrape>, IMapObjectView
	{		
		/// <summary>
		/// Gets or sets the PercentDeadVineFeetNumber.
		/// </summary>
		public static readonly ViewValueProperty<PlantedGrapeView, decimal> PercentDeadVineFeetNumberProperty =
			new ViewValueProperty<PlantedGrapeView, decimal>("PercentDeadVineFeetNumber");
			
		/// <summary>
		/// Gets or sets the SowingYear.
		/// </summary>
		public static readonly ViewValueProperty<PlantedGrapeView, string> SowingYearProperty =
			new ViewValueProperty<PlantedGrapeView, string>("SowingYear");
		
		/// <summary>
		/// Gets or sets the TheoreticalVineFeetNumber.
		/// </summary>
		public static readonly ViewValueProperty<PlantedGrapeView, int> TheoreticalVineFeetNumberProperty =
			new ViewValueProperty<PlantedGrapeView, int>("TheoreticalVineFeetNumber");
		
		/// <summary>
		/// Gets or sets the OriginalPlantedGrapeInfoLabelContent.
		/// </summary>
		public static readonly ViewValueProperty<PlantedGrapeView, string> OriginalPlantedGrapeInfoLabelContentProperty =
			new ViewValueProperty<PlantedGrapeView, string>("OriginalPlantedGrapeInfoLabelContent");
		
		/// <summary>
		/// Gets or sets the GrassingSurface.
		/// </summary>
		public static readonly ViewValueProperty<PlantedGrapeView, double> GrassingSurfaceProperty =
			new ViewValueProperty<PlantedGrapeView, double>("GrassingSurface");
		
		/// <summary>
		/// Cached cadastral surface unit, filled on first read of SurfaceLookupUnit.
		/// </summary>
		private Lanlavik.PV.Common.List.Unit.LookupUnit _surfaceLookupUnit;

		/// <summary>
		/// Cached unit provider, created on first read of LookupUnitDataProvider.
		/// </summary>
		private Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider _lookupUnitDataProvider;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PlantedGrapeView"/> class.
		/// </summary>
		public PlantedGrapeView()
		{
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, int?>)DeadVineFeetNumberProperty).Changed +=
				DeadVineFeetNumberProperty_Changed;
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, decimal>)PercentDeadVineFeetNumberProperty).Changed +=
				PercentDeadVineFeetNumberProperty_Changed; 
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, decimal>)PercentDeadVineFeetNumberProperty).Changing +=
				PercentDeadVineFeetNumberProperty_Changing; 
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, int?>)RealVineFeetNumberProperty).Changed +=
				RealVineFeetNumberProperty_Changed;

			// Validation adds the plant-level business rules. Initialisation derives the dead-vine
			// percentage, which the entity does not hold.
			PlantedGrapeViewInstance.Validating += PlantedGrapeViewInstance_Validating;
			PlantedGrapeViewInstance.Initialized += PlantedGrapeViewInstance_Initialized;			
			((UpdatablePropertyDescriptor<PlantedGrape, PlantedGrapeView, int?>)GrassingKindIdProperty).Changed +=
				GrassingKindIdProperty_Changed;
		}
		
		/// <summary>
		/// Six characters matches the 999999 cap applied in TheoreticalVineFeetNumber.
		/// </summary>
		static PlantedGrapeView()
		{
			((ValuePropertyDescriptor<PlantedGrape, PlantedGrapeView, int>)TheoreticalVineFeetNumberProperty).MaxLength = 6;
		}
		
		#endregion
		
		/// <summary>
		/// Rejects a proposed percentage outside 0 to 100 before it is stored. Setting CancelValue
		/// keeps the previous value, and the violation level marks the view as not savable. This
		/// guard only covers the percentage; the dead and real counts are not range-checked here.
		/// </summary>
		private void PercentDeadVineFeetNumberProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlantedGrape, PlantedGrapeView, decimal> e)
		{
			ConsistencyRule.CheckNumberRange(e.ProposedValue, 0, 100, e.EntityView, "PercentDeadVineFeetNumber", e.BusinessResult, BusinessViolationLevel.ViewMustNotSaved);
			if (e.BusinessResult.HasViolations())
			{
				e.CancelValue = true;
			}
		}

		/// <summary>
		/// Recomputes the dead-vine percentage from the stored counts whenever the instance is
		/// initialised. The percentage lives only on the view, so it has to be derived again each
		/// time. The CanDelete trigger is skipped because no percentage is needed for that check.
		/// </summary>
		private void PlantedGrapeViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<PlantedGrape, PlantedGrapeView> e)
		{
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.CanDelete) return;
				
			// The percentage defaults to 0 whenever either count is missing or zero, which also
			// avoids dividing by zero. For example, 150 dead out of 1200 real gives 12.5.
			this.PercentDeadVineFeetNumber = 0;
				
			if( RealVineFeetNumber != null
				&& RealVineFeetNumber != 0
				&& DeadVineFeetNumber != null
				&& DeadVineFeetNumber != 0 )
			{
				this.PercentDeadVineFeetNumber = ((decimal)DeadVineFeetNumber.Value / (decimal)RealVineFeetNumber.Value) * 100;
			}
		}

		private void PercentDeadVineFeetNumberProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlantedGrape, PlantedGrapeView, decimal> e)
		{
			// Only user input drives the back-conversion. A DeadVineFeetNumber written by code
			// does not pass this guard here, and the matching guard in
			// DeadVineFeetNumberProperty_Changed keeps the two handlers from rewriting each other
			// in a loop.
			if (e.PropertyChangeTrigger != PropertyChangeTrigger.UserInput) return;

			// The dead count is reset and then possibly recomputed inside one edit. If the real
			// count is missing or zero, or the percentage is zero, the dead count is left at 0.
			BeginEdit();
			this.DeadVineFeetNumber = 0;
			if (RealVineFeetNumber != null)
			{
				if (RealVineFeetNumber.Value != 0 && this.PercentDeadVineFeetNumber != 0)
				{
					// The dead count is rebuilt from the real count and the typed percentage,
					// rounding halves away from zero. For example, 1200 vines at 12.5 % gives 150,
					// and 1205 vines at 10 % gives 120.5, which becomes 121. Because of this
					// rounding, the percentage recomputed from the stored count can differ
					// slightly from what the user typed.
					this.DeadVineFeetNumber = (int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.AwayFromZero, (RealVineFeetNumber.Value * this.PercentDeadVineFeetNumber / 100), 0);
				}
			}
			EndEdit();
		}

		/// <summary>
		/// A new real count keeps the dead count as it is and recomputes the percentage from it.
		/// Only user input does this, so code-driven changes to the real count leave the stored
		/// percentage untouched.
		/// </summary>
		private void RealVineFeetNumberProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlantedGrape, PlantedGrapeView, int?> e)
		{
			if (e.PropertyChangeTrigger != PropertyChangeTrigger.UserInput) return;
				
			// The percentage falls back to 0 when either count is missing or zero. For example,
			// 150 dead with the real count changed from 1200 to 1500 moves the percentage from
			// 12.5 to 10.
			this.PercentDeadVineFeetNumber = 0;
				
			if( RealVineFeetNumber != null
				&& RealVineFeetNumber != 0
				&& DeadVineFeetNumber != null
				&& DeadVineFeetNumber != 0 )
			{
				this.PercentDeadVineFeetNumber = ((decimal)DeadVineFeetNumber.Value / (decimal)RealVineFeetNumber.Value) * 100;
			}
		}

		/// <summary>
		/// Plant-level business rules run on the entity being edited. Their result is merged only
		/// when it holds violations, so a clean check adds nothing to the validation result.
		/// </summary>
		private void PlantedGrapeViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PlantedGrape, PlantedGrapeView> e)
		{
			BusinessResult businessResult = PlantedGrapeRule.CheckPlantedGrape(e.EntityView.UpdatingEntity);
			if (businessResult.HasViolations())
			{
				e.BusinessResult.Merge(businessResult);
			}
		}
		
		///<summary>
		/// Gets or sets the PercentDeadVineFeetNumber.
		/// </summary>
		public decimal PercentDeadVineFeetNumber
		{
			get
			{
				return GetValue<decimal>(PercentDeadVineFeetNumberProperty);
			}
			set
			{
				SetValue(PercentDeadVineFeetNumberProperty, value);
			}
		}

		/// <summary>
		/// A user-typed dead count updates the percentage but never changes the real count.
		/// </summary>
		private void DeadVineFeetNumberProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlantedGrape, PlantedGrapeView, int?> e)
		{
			if (e.PropertyChangeTrigger != PropertyChangeTrigger.UserInput) return;
				
			// Same rule as on initialisation: the percentage is 0 unless both counts are non-zero.
			// For example, 300 dead out of 1200 real gives 25.
			this.PercentDeadVineFeetNumber = 0;
			if( RealVineFeetNumber != null 
				&& RealVineFeetNumber != 0 
				&& DeadVineFeetNumber != null
				&& DeadVineFeetNumber != 0 )
			{
				this.PercentDeadVineFeetNumber = ((decimal)DeadVineFeetNumber.Value / (decimal)RealVineFeetNumber.Value) * 100;
			}
		}
		
		/// <summary>
		/// Grassing kind 1 clears the gap between grassed rows. This keeps the stored value
		/// consistent with GrassingGapBetweenRowsRightType, which denies editing that field for
		/// kind 1. The handler reacts to every change trigger, not only user input.
		/// </summary>
		private void GrassingKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlantedGrape, PlantedGrapeView, int?> e)
		{
			if (e.CurrentValue == 1)
			{
				e.EntityView.GrassingGapBetweenRows = null;
			}
		}
		
		
		/// <summary>
		/// Gets or sets a value indicating whether the object is visible in the master list.
		/// </summary>
		/// <value>Always <c>true</c>.</value>
		public bool IsVisibleInMaster
		{
			// Always visible in the master list. Assignments are accepted and ignored.
			get { return true; }
			set { }
		}

		/// <summary>
		/// Gets the sowing year of the planted grape
		/// </summary>
		[DependOn("SowingDate")]
		public string SowingYear
		{
			get
			{
				if (this.SowingDate.HasValue)
				{
					// The year is formatted with the current culture and is empty when there is no
					// sowing date. PlantingYear follows the same rule.
					return this.SowingDate.Value.Year.ToString(CultureInfo.CurrentCulture);
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Return the planting date of composition rule without it time
		/// </summary>
		public string SowingDateWithoutTime
		{
			get
			{
				if (this.SowingDate.HasValue)
				{
					// Short date in the current culture, with no time part. It is empty when there
					// is no sowing date.
					return this.SowingDate.Value.ToShortDateString();
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Nombre théorique de pieds d'une plantation.  
		/// Calculé en fonction de la densité et de la surface de la plantation
		/// </summary>
		[DependOn("Density")]
		[DependOn("Surface")]
		public int TheoreticalVineFeetNumber
		{
			// Vine count is density times the surface converted to hectares, with the fractional
			// part truncated. For example, density 4000 on 2.5 ha gives 10000, and 4000 on 0.0003
			// ha gives 1.2, which becomes 1. The result is 0 when density or surface is missing,
			// or when the unit conversion yields nothing.
			get
			{
				if (this.Density != null && this.Surface != null)
				{
					// Surface is stored in the cadastral surface unit from the unit settings. It
					// must be converted to hectares first, otherwise the product is off by the
					// unit factor.
					decimal? convertedSurface = UnitHelper.ConvertBetweenUnits(this.SurfaceLookupUnit, this.GetHectareSurfaceUnit(), this.Surface.Value); // surface est exprimée en hectares
					if (convertedSurface != null)
					{
						decimal result = (this.Density.Value * convertedSurface.Value);
						// Capped at 999999 so the value fits the six-character MaxLength set in
						// the static constructor. Without the cap, a large density on a large
						// surface would display a number longer than the field allows.
						if (result >= 1000000)
							return  999999; //limite de 999 999 ceps pour une parcelle
						return (int)result;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Get label tof legend
		/// </summary>
		public string OriginalPlantedGrapeInfoLabelContent
		{
			// The plot is first looked up by key. If that finds nothing, it is loaded by id with
			// only its name, which is all this label needs.
			get
			{
				LookupPlot plot = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(this.PlotId);
				if (plot == null)
				{
					LookupPlotFilter filter = new LookupPlotFilter();
					filter.LoadingLevel = LoadingLevel.NameOnly;
					filter.IdsToLoad = new HashSet<Guid> { this.PlotId };
					plot = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter).Value.FirstOrDefault();
				}

				StringBuilder value = new StringBuilder();
				// Without a plot name the whole label is empty, even when variety and sowing date
				// are known. Otherwise the label reads "plot - variety - year", and each missing
				// part is left out along with its separator.
				if (plot != null && !plot.Name.IsNullOrEmpty())
				{
					value.AppendFormat(CultureInfo.CurrentCulture, "{0}", plot.Name);
				}
				else
				{
					return string.Empty;
				}

				if (!this.VarietyName.IsNullOrEmpty())
				{
					value.AppendFormat(CultureInfo.CurrentCulture, " - {0}", this.VarietyName);
				}

				if (this.SowingDate.HasValue)
				{
					value.AppendFormat(CultureInfo.CurrentCulture, " - {0}", this.SowingDate.Value.Year.ToString(CultureInfo.CurrentCulture));
				}

				return value.ToString();
			}
		}
		
		/// <summary>
		/// Get or set the value indicating whether the object is a trace
		/// </summary>
		public bool IsTrace
		{
			get
			{
				// Always false. The setter accepts and ignores values so the view still satisfies
				// the map object contract.
				return false; // A planté n'est pas un objet trace     
			}

			set
			{
			}
		}

		/// <summary>
		/// Take the map object identifier on entity.
		/// </summary>
		public Guid MapObjectIdOnEntity
		{
			get
			{
				// Reads and writes the underlying entity directly rather than going through the
				// MapObjectId view property.
				return this.Entity.MapObjectId;
			}
			set
			{
				this.Entity.MapObjectId = value;
			}
		}

		/// <summary>
		/// Return the image title for PlantedGrapeView
		/// </summary>
		[DependOn("Name")]
		[DependOn("VarietyName")]
		[DependOn("SowingDate")]
		public string TitleImage
		{
			get
			{
				// Built from the planting's own name rather than the plot name. Missing parts are
				// skipped, for example "Name - Variety - 2015" or just "Name".
				string result = Name;

				if (!string.IsNullOrEmpty(VarietyName))
				{
					result = result + " - " + VarietyName;
				}

				if (SowingDate != null)
				{
					result = result + " - " + SowingDate.Value.Year.ToString();
				}

				return result;
			}
		}
			
		/// <summary>
		/// Get the status bar label for the current object.
		/// </summary>
		[DependOn("Name")]
		[DependOn("VarietyName")]
		[DependOn("SowingDate")]
		public string StatusBarLabel
		{
			get
			{
				string result;
				if (this.SowingDate != null)
				{
					// Unlike TitleImage, the variety slot is always written. A missing variety
					// therefore leaves an empty segment between the separators, while a missing
					// sowing date drops the year segment.
					result = string.Format(CultureInfo.CurrentCulture, "{0} - {1} - {2}", this.Name, this.VarietyName, this.SowingDate.Value.Year);					
				}
				else
				{
					result = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", this.Name, this.VarietyName);	
				}
				
				return result;
			}
		}

		/// <summary>
		/// Get the surface of the current object for legend
		/// </summary>
		public decimal SurfaceForLegend
		{
			get
			{
				// The legend shows the drawn plan surface, not the entered surface. It shows 0
				// when nothing has been drawn.
				if (this.PlanSurface != null)
				{
					return this.PlanSurface.Value;
				}
				else
				{
					return 0.0m;
				}
			}
		}
		
		/// <summary>
		/// Get the object business kind of the pland grape.
		/// </summary>
		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				ObjectBusinessKind objectKind = null;
				// Returns null when the kind id is not in the provider's content.
				this.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content.TryGetValue(this.ObjectBusinessKindId, out objectKind);
				return objectKind;
			}
		}
		
		/// <summary>
		/// Get the object business kind of the planted grape.
		/// </summary>
		[DependOn("ObjectBusinessKindId")]
		public string LabelObjectKind
		{
			get
			{
				ObjectBusinessKind objectKind = null;
				this.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content.TryGetValue(this.ObjectBusinessKindId, out objectKind);
				// An unknown kind id shows as an empty label rather than failing.
				if (objectKind == null)
				{
					return string.Empty;
				}
				return objectKind.Name;
			}
		}
		
		/// <summary>
		/// Indicates whether the shape is temporary cancellable or no when the shape is temporary selected.
		/// </summary>
		public bool IsCancelableSelected { get; set; }
		
		/// <summary>
		/// Gets the year of the planting date.
		/// </summary>
		[DependOn("SowingDate")]
		public string PlantingYear
		{
			get
			{
				if (this.SowingDate.HasValue)
				{
					return this.SowingDate.Value.Year.ToString(CultureInfo.CurrentCulture);
				}
				else
				{
					return string.Empty;
				}
			}
		}		
		/// <summary>
		/// Gets the RightType for GrassingGapBetweenRows.
		/// </summary>
		[DependOn("GrassingKindId")]
		public RightType GrassingGapBetweenRowsRightType
		{
			get
			{
				// Kind 1 makes the grassed-row gap read-only. GrassingKindIdProperty_Changed
				// clears the value at the same moment, so no stale gap remains behind a locked
				// field.
				return this.GrassingKindId != 1 ? RightType.Normal : RightType.DenyEdit;
			}
		}

		/// <summary>
		/// Set the length.
		/// </summary>
		/// <param name="length">The value of the length, can be null if undefined.</param>
		/// <param name="updateMode">The update mode</param>
		public void SetLength(double? length, UpdateInputMode updateMode)
		{
		}

		/// <summary>
		/// Set the surface.
		/// </summary>
		/// <param name="surface">The value of the surface, can be null if undefined.</param>
		/// <param name="updateMode">The update mode</param>
		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
			// An edit is opened here only if none is running, and it is not closed by this method.
			// Committing or cancelling the change is left to the caller.
			if (!this.IsEditing)
			{
				this.BeginEdit();
			}

			//set surface 
			if (updateMode == UpdateInputMode.UpdateAlways
				|| (updateMode == UpdateInputMode.UpdateIfEqual
					&& this.PlanSurface.HasValue
					&& this.IsPlanSurfaceEqualSurface()))
			{
				// The entered surface is overwritten by the drawn one in two cases: with
				// UpdateAlways, or with UpdateIfEqual when it still matched the previous plan
				// surface. In the second case the user has not diverged from the map. A surface
				// the user typed differently is kept in UpdateIfEqual mode.
				this.Surface = surface.HasValue ? (decimal)surface.GetValueOrDefault() : (decimal?)null;
			}

			//set plan surface 
			this.PlanSurface = surface.HasValue ? (decimal)surface.GetValueOrDefault() : (decimal?)null;
		}
			
		/// <summary>
		/// Compares the two surfaces after rounding both to the cadastral unit's decimal count.
		/// Internal digits left over from calculations therefore do not count as a user edit. For
		/// example, with 2 decimals, 1.2341 and 1.2338 both round to 1.23 and are treated as equal.
		/// decimal.Round rounds exact halves to the even digit.
		/// </summary>
		private bool IsPlanSurfaceEqualSurface()
		{
			//ticket 28174.
			//	pour rester consistant avec la méthode SetSurface qui met à jour Planted Grape.Surface (mise à zéro des décimal au milieu)
			//	la comparaison doit se baser sur les valeurs arrondie, pour ne pas considérer une différence sur les valeurs interne (calcul interne).
			int cadastralDecimal = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Cadastral).DecimalNumber; 
			return this.Surface.HasValue && decimal.Round(this.Surface.Value, cadastralDecimal) == decimal.Round(this.PlanSurface.Value, cadastralDecimal);
		}

		/// <summary>
		/// Gets the length.
		/// </summary>
		/// <value>The length.</value>
		public decimal Length
		{
			get
			{
				// Always 0; SetLength does nothing for this object, so no length is ever stored.
				return 0;
			}
		}

		/// <summary>
		/// Get the grassing surface.
		/// </summary>
		/// <value>The grassing surface.</value>
		[DependOn("Surface")]
		[DependOn("GrassingGapBetweenRows")]
		[DependOn("GapBetweenRows")]
		[DependOn("GrassingKindId")]
		public decimal GrassingSurface
		{
			get
			{				
				// Recomputed by the rule from the entity being edited. The DependOn list must name
				// every input the rule reads, or the displayed value will not refresh when that
				// input changes.
				return PlantedGrapeRule.CalculateGrassingSurface(this.UpdatingEntity);
			}
		}
		
		/// <summary>
		/// Gets the unit settings.
		/// </summary>
		/// <value>The unit settings</value>
		public static UnitSettings UnitSettings
		{
			get
			{
				return SettingsManager.GetSettings<UnitSettings>();
			}
		}

		/// <summary>
		/// Gets the surface lookup unit
		/// </summary>
		private Lanlavik.PV.Common.List.Unit.LookupUnit SurfaceLookupUnit
		{
			get
			{
				// The unit is resolved once per instance and then cached. A later change to the
				// cadastral unit in the settings is not seen by an existing view. The unit stays
				// null while no unit settings are available, and the lookup is retried on the next
				// read.
				if (this._surfaceLookupUnit == null && UnitSettings != null)
				{
					Guid surfaceUnitId = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Cadastral).UnitId;
					this._surfaceLookupUnit = this.LookupUnitDataProvider.GetEntity(surfaceUnitId);
				}

				return this._surfaceLookupUnit;
			}
		}

		/// <summary>
		/// Gets the lookup unit data provider.
		/// </summary>
		/// <value>The lookup unit data provider.</value>
		public LookupUnitDataProvider LookupUnitDataProvider
		{
			get
			{
				// Created on first use and reused for the lifetime of the view.
				if (this._lookupUnitDataProvider == null)
				{
					this._lookupUnitDataProvider = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
				}

				return this._lookupUnitDataProvider;
			}
		}

		/// <summary>
		/// Retourne le unit hectare surface
		/// </summary>
		/// <returns>unit hectare surface</returns>
		private Lanlavik.PV.Common.List.Unit.LookupUnit GetHectareSurfaceUnit()
		{
			BusinessResult businessResult;
			// The hectare unit is found by its code. CheckBusinessResult surfaces a failed lookup
			// instead of carrying on with an unresolved id.
			Guid hectareSurfaceUnitId = this.LookupUnitDataProvider.CodeToKey(UnitCodes.Hectare.StringValueOf(), out businessResult);
			this.CheckBusinessResult(businessResult);			
			return this.LookupUnitDataProvider.GetEntity(hectareSurfaceUnitId);
		}
	#region Entity Trace Accessors
		/// <summary>
		/// Constant that represents the PlantedGrapeView instance.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlantedGrape, PlantedGrapeView> PlantedGrapeViewInstance =
			new EntityInstanceProperty<PlantedGrape, PlantedGrapeView>(); 
	
		/// <summary>
		/// Constant that represents the Id property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid> IdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid>("Id");
	
		/// <summary>
		/// Constant that represents the Name property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, string> NameProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, string>("Name");
	
		/// <summary>
		/// Constant that represents the VarietyName property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, string> VarietyNameProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, string>("VarietyName");
	
		/// <summary>
		/// Constant that represents the VarietyId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?> VarietyIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?>("VarietyId");
	
		/// <summary>
		/// Constant that represents the ClaimId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?> ClaimIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?>("ClaimId");
	
		/// <summary>
		/// Constant that represents the CutKind property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> CutKindProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("CutKind");
	
		/// <summary>
		/// Constant that represents the RootstockId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?> RootstockIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?>("RootstockId");
	
		/// <summary>
		/// Constant that represents the NamingId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?> NamingIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid?>("NamingId");
	
		/// <summary>
		/// Constant that represents the TrellisingKind property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> TrellisingKindProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("TrellisingKind");
	
		/// <summary>
		/// Constant that represents the PlotId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid> PlotIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid>("PlotId");
	
		/// <summary>
		/// Constant that represents the Surface property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, decimal?> SurfaceProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, decimal?>("Surface");
		
		/// <summary>
		/// Constant that represents the PlanSurface property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, decimal?> PlanSurfaceProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, decimal?>("PlanSurface");
	
		/// <summary>
		/// Constant that represents the SowingDate property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?> SowingDateProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?>("SowingDate");
	
		/// <summary>
		/// Constant that represents the SnatchingDate property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?> SnatchingDateProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?>("SnatchingDate");
	
		/// <summary>
		/// Constant that represents the Comment property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, string> CommentProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, string>("Comment");
	
		/// <summary>
		/// Constant that represents the Density property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> DensityProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("Density");
	
		/// <summary>
		/// Constant that represents the RealVineFeetNumber property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> RealVineFeetNumberProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("RealVineFeetNumber");

		/// <summary>
		/// Constant that represents the DeadVineFeetNumber property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> DeadVineFeetNumberProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("DeadVineFeetNumber");
	
		/// <summary>
		/// Constant that represents the SpaceBetweenFeet property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> SpaceBetweenFeetProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("SpaceBetweenFeet");
	
		/// <summary>
		/// Constant that represents the GapBetweenRows property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> GapBetweenRowsProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("GapBetweenRows");
	
		/// <summary>
		/// Constant that represents the MapObjectId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid> MapObjectIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid>("MapObjectId");
	
		/// <summary>
		/// Constant that represents the ObjectBusinessKindId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid> ObjectBusinessKindIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Guid>("ObjectBusinessKindId");
	
		/// <summary>
		/// Constant that represents the MapEditer property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?> MapEditerProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?>("MapEditer");
	
		/// <summary>
		/// Constant that represents the GrassingKindId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> GrassingKindIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("GrassingKindId");
	
		/// <summary>
		/// Constant that represents the GrassingGapBetweenRows property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, int?> GrassingGapBetweenRowsProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, int?>("GrassingGapBetweenRows");
	
		/// <summary>
		/// Constant that represents the FrostProtectionKindId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, FrostProtectionKind> FrostProtectionKindIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, FrostProtectionKind>("FrostProtectionKindId");
	
		/// <summary>
		/// Constant that represents the HailProtectionKindId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, HailProtectionKind> HailProtectionKindIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, HailProtectionKind>("HailProtectionKindId");
	
		/// <summary>
		/// Constant that represents the ManagementKind property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, string> ManagementKindProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, string>("ManagementKind");
	
		/// <summary>
		/// Constant that represents the CloneData property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, string> CloneDataProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, string>("CloneData");
	
		/// <summary>
		/// Constant that represents the PFI property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?> PFIProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?>("PFI");
	
		/// <summary>
		/// Constant that represents the SexualConfusion property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?> SexualConfusionProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, bool?>("SexualConfusion");
	
		/// <summary>
		/// Constant that represents the SituationId property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, Situation?> SituationIdProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, Situation?>("SituationId");
	
		/// <summary>
		/// Constant that represents the OvergraftingDate property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?> OvergraftingDateProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?>("OvergraftingDate");
	
		/// <summary>
		/// Constant that represents the FirstSheetDate property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?> FirstSheetDateProperty =
			new EntityValueProperty<PlantedGrape, PlantedGrapeView, DateTime?>("FirstSheetDate");
	
		/// <summary>
		/// Constant that represents the CuadernoPlantedGrape property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<PlantedGrape, PlantedGrapeView, CuadernoPlantedGrape, CuadernoPlantedGrapeView> CuadernoPlantedGrapeProperty =
			new EntityReferenceProperty<PlantedGrape, PlantedGrapeView, CuadernoPlantedGrape, CuadernoPlantedGrapeView>("CuadernoPlantedGrape");
	
		#region Accessors
		/// <summary>
		/// Gets or sets the Id property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return GetValue<Guid>(IdProperty);
			}

			set
			{
				SetValue<Guid>(IdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the Name property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return GetValue<string>(NameProperty);
			}

			set
			{
				SetValue<string>(NameProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the VarietyName property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string VarietyName
		{
			get
			{
				return GetValue<string>(VarietyNameProperty);
			}

			set
			{
				SetValue<string>(VarietyNameProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the VarietyId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? VarietyId
		{
			get
			{
				return GetValue<Guid?>(VarietyIdProperty);
			}

			set
			{
				SetValue<Guid?>(VarietyIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the ClaimId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? ClaimId
		{
			get
			{
				return GetValue<Guid?>(ClaimIdProperty);
			}

			set
			{
				SetValue<Guid?>(ClaimIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the CutKind property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? CutKind
		{
			get
			{
				return GetValue<int?>(CutKindProperty);
			}

			set
			{
				SetValue<int?>(CutKindProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the RootstockId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? RootstockId
		{
			get
			{
				return GetValue<Guid?>(RootstockIdProperty);
			}

			set
			{
				SetValue<Guid?>(RootstockIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the NamingId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? NamingId
		{
			get
			{
				return GetValue<Guid?>(NamingIdProperty);
			}

			set
			{
				SetValue<Guid?>(NamingIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the TrellisingKind property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? TrellisingKind
		{
			get
			{
				return GetValue<int?>(TrellisingKindProperty);
			}

			set
			{
				SetValue<int?>(TrellisingKindProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the PlotId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid PlotId
		{
			get
			{
				return GetValue<Guid>(PlotIdProperty);
			}

			set
			{
				SetValue<Guid>(PlotIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the Surface property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? Surface
		{
			get
			{
				return GetValue<decimal?>(SurfaceProperty);
			}

			set
			{
				SetValue<decimal?>(SurfaceProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the PlanSurface property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? PlanSurface
		{
			get
			{
				return GetValue<decimal?>(PlanSurfaceProperty);
			}

			set
			{
				SetValue<decimal?>(PlanSurfaceProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the SowingDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? SowingDate
		{
			get
			{
				return GetValue<DateTime?>(SowingDateProperty);
			}

			set
			{
				SetValue<DateTime?>(SowingDateProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the SnatchingDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? SnatchingDate
		{
			get
			{
				return GetValue<DateTime?>(SnatchingDateProperty);
			}

			set
			{
				SetValue<DateTime?>(SnatchingDateProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the Comment property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get
			{
				return GetValue<string>(CommentProperty);
			}

			set
			{
				SetValue<string>(CommentProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the Density property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? Density
		{
			get
			{
				return GetValue<int?>(DensityProperty);
			}

			set
			{
				SetValue<int?>(DensityProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the RealVineFeetNumber property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? RealVineFeetNumber
		{
			get
			{
				return GetValue<int?>(RealVineFeetNumberProperty);
			}

			set
			{
				SetValue<int?>(RealVineFeetNumberProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the DeadVineFeetNumber property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? DeadVineFeetNumber
		{
			get
			{
				return GetValue<int?>(DeadVineFeetNumberProperty);
			}

			set
			{
				SetValue<int?>(DeadVineFeetNumberProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the SpaceBetweenFeet property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? SpaceBetweenFeet
		{
			get
			{
				return GetValue<int?>(SpaceBetweenFeetProperty);
			}

			set
			{
				SetValue<int?>(SpaceBetweenFeetProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the GapBetweenRows property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? GapBetweenRows
		{
			get
			{
				return GetValue<int?>(GapBetweenRowsProperty);
			}

			set
			{
				SetValue<int?>(GapBetweenRowsProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the MapObjectId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid MapObjectId
		{
			get
			{
				return GetValue<Guid>(MapObjectIdProperty);
			}

			set
			{
				SetValue<Guid>(MapObjectIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the ObjectBusinessKindId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ObjectBusinessKindId
		{
			get
			{
				return GetValue<Guid>(ObjectBusinessKindIdProperty);
			}

			set
			{
				SetValue<Guid>(ObjectBusinessKindIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the MapEditer property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? MapEditer
		{
			get
			{
				return GetValue<bool?>(MapEditerProperty);
			}

			set
			{
				SetValue<bool?>(MapEditerProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the GrassingKindId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? GrassingKindId
		{
			get
			{
				return GetValue<int?>(GrassingKindIdProperty);
			}

			set
			{
				SetValue<int?>(GrassingKindIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the GrassingGapBetweenRows property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? GrassingGapBetweenRows
		{
			get
			{
				return GetValue<int?>(GrassingGapBetweenRowsProperty);
			}

			set
			{
				SetValue<int?>(GrassingGapBetweenRowsProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the FrostProtectionKindId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public FrostProtectionKind FrostProtectionKindId
		{
			get
			{
				return GetValue<FrostProtectionKind>(FrostProtectionKindIdProperty);
			}

			set
			{
				SetValue<FrostProtectionKind>(FrostProtectionKindIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the HailProtectionKindId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public HailProtectionKind HailProtectionKindId
		{
			get
			{
				return GetValue<HailProtectionKind>(HailProtectionKindIdProperty);
			}

			set
			{
				SetValue<HailProtectionKind>(HailProtectionKindIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the ManagementKind property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ManagementKind
		{
			get
			{
				return GetValue<string>(ManagementKindProperty);
			}

			set
			{
				SetValue<string>(ManagementKindProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the CloneData property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CloneData
		{
			get
			{
				return GetValue<string>(CloneDataProperty);
			}

			set
			{
				SetValue<string>(CloneDataProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the PFI property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? PFI
		{
			get
			{
				return GetValue<bool?>(PFIProperty);
			}

			set
			{
				SetValue<bool?>(PFIProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the SexualConfusion property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? SexualConfusion
		{
			get
			{
				return GetValue<bool?>(SexualConfusionProperty);
			}

			set
			{
				SetValue<bool?>(SexualConfusionProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the SituationId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Situation? SituationId
		{
			get
			{
				return GetValue<Situation?>(SituationIdProperty);
			}

			set
			{
				SetValue<Situation?>(SituationIdProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the OvergraftingDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? OvergraftingDate
		{
			get
			{
				return GetValue<DateTime?>(OvergraftingDateProperty);
			}

			set
			{
				SetValue<DateTime?>(OvergraftingDateProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets or sets the FirstSheetDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? FirstSheetDate
		{
			get
			{
				return GetValue<DateTime?>(FirstSheetDateProperty);
			}

			set
			{
				SetValue<DateTime?>(FirstSheetDateProperty, value);
			}
		} 
	
		/// <summary>
		/// Gets a value indicating whether the CuadernoPlantedGrape is set.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CuadernoPlantedGrapeView CuadernoPlantedGrape
		{
			get
			{
				return GetValue<CuadernoPlantedGrapeView>(CuadernoPlantedGrapeProperty);
			}
		}
		#endregion
	#endregion
	}
}
