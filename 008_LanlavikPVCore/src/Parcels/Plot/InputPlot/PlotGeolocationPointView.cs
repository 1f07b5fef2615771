/*
 * Presents a PlotGeolocationPoint entity as a view with two nullable decimal coordinates, X and Y.
 * Each coordinate is read and written through its own static descriptor via GetValue and SetValue.
 * The two values are independent: setting one leaves the other, possibly null, untouched, and
 * nothing in this class checks their range.
 */
using System;
using System.Xml.Serialization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	/// PlotGeolocationPointView
	/// </summary>
	// CodeGen is enabled
	public class PlotGeolocationPointView : EntityViewBase<PlotGeolocationPoint>
	{
		/// <summary>
		/// Descriptor for the view instance itself; it takes no name and has no wrapper property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlotGeolocationPoint, PlotGeolocationPointView> PlotGeolocationPointViewInstance = new EntityInstanceProperty<PlotGeolocationPoint, PlotGeolocationPointView>();
	
		/// <summary>
		/// Decimal rather than double keeps base-ten digits exact, so an entered 0.1 reads back as
		/// exactly 0.1.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotGeolocationPoint, PlotGeolocationPointView, System.Nullable<decimal>> XProperty = new EntityValueProperty<PlotGeolocationPoint, PlotGeolocationPointView, System.Nullable<decimal>>("X");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> X {
			get { return GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}
	
		/// <summary>
		/// Declared the same way as X. A point with only one coordinate set is allowed, because
		/// each value may be null on its own.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotGeolocationPoint, PlotGeolocationPointView, System.Nullable<decimal>> YProperty = new EntityValueProperty<PlotGeolocationPoint, PlotGeolocationPointView, System.Nullable<decimal>>("Y");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> Y {
			get { return GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}
	}
}
