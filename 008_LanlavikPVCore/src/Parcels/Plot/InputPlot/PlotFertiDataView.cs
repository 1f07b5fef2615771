/*
 * Wraps a PlotFertiData entity in a view exposing eight values: six nullable decimals (planned
 * remains, a use coefficient and four nitrogen doses), a nullable Guid and a formula code string.
 * Each value pairs a public static descriptor, built with the same name string as its property,
 * with an instance property whose getter and setter only call GetValue and SetValue on that
 * descriptor. No Changing handlers are attached here, so unlike ManureDepositView, no value change
 * in this class clears a business result.
 */
using System;
using System.Xml.Serialization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	/// PlotFertiDataView
	/// </summary>
	// CodeGen is enabled
	public class PlotFertiDataView : EntityViewBase<PlotFertiData>
	{
		/// <summary>
		/// Descriptor for the view instance itself; it has no name string and no wrapper property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlotFertiData, PlotFertiDataView> PlotFertiDataViewInstance = new EntityInstanceProperty<PlotFertiData, PlotFertiDataView>();
	
		/// <summary>
		/// Nullable decimal, so an unset value stays distinct from zero: it reads back as null, not
		/// 0.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> PlannedRemainsProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("PlannedRemains");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PlannedRemains {
			get { return GetValue(PlannedRemainsProperty); }
			set { SetValue(PlannedRemainsProperty, value); }
		}
	
		/// <summary>
		/// The string "AppCoeffUse" is what ties this descriptor to its property. Keep the string
		/// and the property name the same when renaming, as every descriptor in this class does.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> AppCoeffUseProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("AppCoeffUse");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> AppCoeffUse {
			get { return GetValue(AppCoeffUseProperty); }
			set { SetValue(AppCoeffUseProperty, value); }
		}
	
		/// <summary>
		/// Declared separately from the theoretical dose below. No code in this class derives one
		/// value from the other or compares them.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> NDoseBeforeIntakeProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("NDoseBeforeIntake");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> NDoseBeforeIntake {
			get { return GetValue(NDoseBeforeIntakeProperty); }
			set { SetValue(NDoseBeforeIntakeProperty, value); }
		}
	
		/// <summary>
		/// An independent stored value; setting it does not update NDoseBeforeIntake, or the other
		/// way round.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> NTheoricDoseBeforeIntakeProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("NTheoricDoseBeforeIntake");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> NTheoricDoseBeforeIntake {
			get { return GetValue(NTheoricDoseBeforeIntakeProperty); }
			set { SetValue(NTheoricDoseBeforeIntakeProperty, value); }
		}
	
		/// <summary>
		/// A nullable Guid: null means no id has been set. The view does not check that the id
		/// refers to an existing record.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<Guid>> FertiPlotCropIdProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<Guid>>("FertiPlotCropId");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<Guid> FertiPlotCropId {
			get { return GetValue(FertiPlotCropIdProperty); }
			set { SetValue(FertiPlotCropIdProperty, value); }
		}
	
		/// <summary>
		/// The string type already allows null, so no Nullable wrapper is used, unlike the numeric
		/// and Guid values.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, string> MainFormulaCodeProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, string>("MainFormulaCode");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string MainFormulaCode {
			get { return GetValue(MainFormulaCodeProperty); }
			set { SetValue(MainFormulaCodeProperty, value); }
		}
	
		/// <summary>
		/// The organic and mineral realized doses are stored separately. This class has no property
		/// that adds them into a total.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> NRealizedOrganicIntakeDoseProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("NRealizedOrganicIntakeDose");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> NRealizedOrganicIntakeDose {
			get { return GetValue(NRealizedOrganicIntakeDoseProperty); }
			set { SetValue(NRealizedOrganicIntakeDoseProperty, value); }
		}
	
		/// <summary>
		/// Mineral counterpart of the organic realized dose above, with the same nullable decimal
		/// type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>> NRealizedMineralIntakeDoseProperty = new EntityValueProperty<PlotFertiData, PlotFertiDataView, System.Nullable<decimal>>("NRealizedMineralIntakeDose");
	
		/// <summary>
		/// The setter passes its value straight to SetValue. There is no rounding or range check
		/// here, so a negative or very large decimal arrives unchanged.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> NRealizedMineralIntakeDose {
			get { return GetValue(NRealizedMineralIntakeDoseProperty); }
			set { SetValue(NRealizedMineralIntakeDoseProperty, value); }
		}
	}
}
