using System;
using System.CodeDom.Compiler;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// Represents the visual representation of the HarvestCockpit entity
    /// </summary>
    public class HarvestCockpitView : EntityViewBase<HarvestCockpit>
	{
        public readonly static ViewValueProperty<HarvestCockpitView, Guid?> YieldUnitIdProperty = new ViewValueProperty<HarvestCockpitView, Guid?>("YieldUnitId");
        
		public Guid? YieldUnitId
		{
            get { return GetValue(YieldUnitIdProperty); }
            set { SetValue(YieldUnitIdProperty, value); }
        }

		public String GetYieldUnitSymbol()
		{
            if (YieldUnitId != null)
            {
                LookupUnitDataProvider unitDataProvider = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                LookupUnit ernestUnit = unitDataProvider.GetEntity(YieldUnitId.Value);
                return ernestUnit.Symbol;
            }
            return String.Empty;
		}
        
        public decimal ConvertToYieldUnit(decimal value)
        {
            if (YieldUnitId != null)
            {
                LookupUnitDataProvider unitDataProvider = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                LookupUnit ernestUnit = unitDataProvider.GetEntity(YieldUnitId.Value);
                value /= ernestUnit.Conversion;
            }
            return value;
        }

        public decimal ConvertDenomToYieldUnit(decimal value)
        {
            if (YieldUnitId != null)
            {
                LookupUnitDataProvider unitDataProvider = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                LookupUnit ernestUnit = unitDataProvider.GetEntity(YieldUnitId.Value);
                value *= ernestUnit.Conversion;
            }
            return value;
        }

        [DependOn("YieldUnitId")]
		public String YieldSymbolParenthesis
		{
			get
			{
				return String.Format(CultureInfo.InvariantCulture, "({0})", GetYieldUnitSymbol());
			}
		}
		
		public readonly static ViewValueProperty<HarvestCockpitView, Boolean> ShowErrorProperty = new ViewValueProperty<HarvestCockpitView, Boolean>("ShowError");
        
		public Boolean ShowError
		{
            get { return GetValue(ShowErrorProperty); }
            set { SetValue(ShowErrorProperty, value); }
        }
		
		public readonly static ViewValueProperty<HarvestCockpitView, String> ErrorMessageProperty = new ViewValueProperty<HarvestCockpitView, String>("ErrorMessage");
        
		public String ErrorMessage
		{
            get { return GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
		
		public readonly static ViewValueProperty<HarvestCockpitView, Visibility> DisplayDetailProperty = new ViewValueProperty<HarvestCockpitView, Visibility>("DisplayDetail");
        
		public Visibility DisplayDetail
		{
            get { return GetValue(DisplayDetailProperty); }
            set { SetValue(DisplayDetailProperty, value); }
        }

		[DependOn("HarvestCockpitItems.IsEmpty")]
        [DependOn("CurrentHarvestCockpitItem")]
        public Visibility DisplayClickInformation
        {
            get 
            {
                // Variable "click sur toutes les cellules"
                // Si des HarvestCockpitItem sont présents et CurrentHarvestCockpitItem pas setté, alors affichage de l'information
                if (HarvestCockpitItems != null && HarvestCockpitItems.Count > 0 && CurrentHarvestCockpitItem == null) 
                    return Visibility.Visible; 
                else
                    return Visibility.Collapsed;
            }
        }
        
        public void UpdateDisplayClickInformation()
        {
            RaisePropertyChanged("DisplayClickInformation");
        }
        
        public readonly static ViewValueProperty<HarvestCockpitView, Object> CurrentHarvestCockpitItemProperty = new ViewValueProperty<HarvestCockpitView, Object>("CurrentHarvestCockpitItem");
        
		public Object CurrentHarvestCockpitItem
		{
            get { return GetValue(CurrentHarvestCockpitItemProperty); }
            set { SetValue(CurrentHarvestCockpitItemProperty, value); }
        }
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityInstanceProperty<HarvestCockpit, HarvestCockpitView> HarvestCockpitViewInstance = new EntityInstanceProperty<HarvestCockpit, HarvestCockpitView>();
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityListProperty<HarvestCockpit, HarvestCockpitView, HarvestCockpitItem, HarvestCockpitItemView> HarvestCockpitItemsProperty = new EntityListProperty<HarvestCockpit, HarvestCockpitView, HarvestCockpitItem, HarvestCockpitItemView>("HarvestCockpitItems");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<HarvestCockpitItemView> HarvestCockpitItems
		{
			get
			{
                return GetValue(HarvestCockpitItemsProperty);
			}
		}
    }
}
