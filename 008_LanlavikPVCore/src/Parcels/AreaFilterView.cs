using System;
using System.CodeDom.Compiler;
using System.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Parcels
{
	#region AreaFilterView
	public class AreaFilterView : EntityViewBase<Lanlavik.PV.Common.Parcels.AreaFilter>
	{
		#region Attributes
		private Unit _unit;
		#endregion

		#region Encapsulation
		public Unit Unit
		{
			get { return _unit; }
			set
			{
				if (_unit == value) return;
				_unit = value;
				UpdateComparisonArea();
			}
		}
		#endregion
		#region EntityView definition

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<AreaFilterView> AreaFilterViewInstance = new EntityInstanceProperty<AreaFilterView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AreaFilterView, decimal> MinProperty = new EntityValueProperty<AreaFilterView, decimal>("Min");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal Min
		{
			get
			{
				return this.GetValue<decimal>(MinProperty);
			}
			set
			{
				this.SetValue<decimal>(MinProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<AreaFilterView, decimal> MaxProperty = new EntityValueProperty<AreaFilterView, decimal>("Max");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal Max
		{
			get
			{
				return this.GetValue<decimal>(MaxProperty);
			}
			set
			{
				this.SetValue<decimal>(MaxProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, Nullable<decimal>> AreaProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, Nullable<decimal>>("Area", ViewPropertyOptions.Unmapped);

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Area
		{
			get
			{
				return this.GetValue<Nullable<decimal>>(AreaProperty);
			}
			set
			{
				this.SetValue<Nullable<decimal>>(AreaProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, AreaComparison> ComparisonProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, AreaComparison>("Comparison");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public AreaComparison Comparison
		{
			get
			{
				return this.GetValue<AreaComparison>(ComparisonProperty);
			}
			set
			{
				this.SetValue<AreaComparison>(ComparisonProperty, value);
			}
		}
		static AreaFilterView()
		{
			AreaFilterViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView>>(AreaFilterViewInstance_Initialized);
			AreaProperty.MinValue = ((decimal)(0));
			AreaProperty.MaxLength = ((short)(10));
			AreaProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, Nullable<decimal>>>(AreaProperty_Changed);
			ComparisonProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, AreaComparison>>(ComparisonProperty_Changed);
		}

		private static void AreaFilterViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView> e)
		{
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.Refresh) return;
			e.EntityView.UpdateComparisonArea();
		}

		#endregion

		#region UpdateArea

		private void UpdateComparisonArea()
		{
			if (Entity.Max >= 0) {
				Area = Unit == null ? Entity.Max : Entity.Max / Unit.Conversion;
				Comparison = AreaComparison.LessThan;
			}
			if (Entity.Min >= 0) {
				Area = Unit == null ? Entity.Min : Entity.Min / Unit.Conversion;
				Comparison = AreaComparison.GreaterThan;
			}
			if (Area == default(decimal)) {
				Area = null;
			}
		}

		private void UpdateMinMax()
		{
			if (Area == null) {
				Min = -1;
				Max = -1;
				return;
			}
			switch (Comparison) {
				case AreaComparison.LessThan: {
						Min = -1;
						Max = Unit == null ? Area.Value : Area.Value * Unit.Conversion;
						break;
					}
				case AreaComparison.GreaterThan: {
						Min = Unit == null ? Area.Value : Area.Value * Unit.Conversion;
						Max = -1;
						break;
					}
			}
		}
		private static void AreaProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, Nullable<decimal>> e)
		{
			e.EntityView.BeginEdit();
			e.EntityView.UpdateMinMax();
		}
		private static void ComparisonProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.AreaFilter, AreaFilterView, AreaComparison> e)
		{
			e.EntityView.BeginEdit();
			e.EntityView.UpdateMinMax();
		}
		#endregion

		#region Methods

		public void Reset()
		{
			Comparison = AreaComparison.LessThan;
			Area = null;
		}
		#endregion
	}
	#endregion
}
