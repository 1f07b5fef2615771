using System.CodeDom.Compiler;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	/// <summary>
	/// Represents the visual representation of the OperationItem entity
	/// </summary>
	public class OperationItemView : EntityViewBase<OperationItem>
	{
        public readonly static ViewValueProperty<OperationItemView, object> CurrentOperationItemDetailProperty = new ViewValueProperty<OperationItemView, object>("CurrentOperationItemDetail");

        /// <summary>
        /// OperationItemHarvestYearView ou OperationItemCropView ou autres
        /// </summary>
		public object CurrentOperationItemDetail
		{
			get
			{
                return GetValue(CurrentOperationItemDetailProperty) ?? OperationItemHarvestYearN;
			}
			set
			{
				SetValue(CurrentOperationItemDetailProperty, value);
			}
		}

        public void UpdateData(OperationDisplayedDataKind odk,
                               AmountKind ak,
                               OperationGroupingKind ogk)
        {
            if (OperationItemHarvestYearN != null)
                OperationItemHarvestYearN.UpdateData(odk, ak, ogk);
            if (OperationItemHarvestYearNMinusOne != null)
                OperationItemHarvestYearNMinusOne.UpdateData(odk, ak, ogk);
            if (OperationItemHarvestYearNMinusTwo != null)
                OperationItemHarvestYearNMinusTwo.UpdateData(odk, ak, ogk);

            // CurrentOperationItemDetail
            UpdateCurrentOperationItemDetail();

            // update litle boxes
            if (_currentOperationDisplayedDataKind != odk || _currentAmountKind != ak)
                UpdateOperationItemLegends(odk, ak);

            // keep track of current operation displayed legend
            _currentOperationDisplayedDataKind = odk;
            _currentAmountKind = ak;
        }
        private OperationDisplayedDataKind _currentOperationDisplayedDataKind = OperationDisplayedDataKind.Time;
        private AmountKind _currentAmountKind;

        public void RefreshCurrentOperationItemDetail()
        {
            if (IsCurrentOperationItemDetailHarvestYear())
            {
                ((OperationItemHarvestYearView)CurrentOperationItemDetail).RefreshOperationItemKinds();
            }
            
            RaisePropertyChanged("CurrentOperationItemDetail");
        }

        public bool IsCurrentOperationItemDetailHarvestYear()
        {
            return CurrentOperationItemDetail is OperationItemHarvestYearView;
        }

        private void UpdateCurrentOperationItemDetail()
        {
            if (CurrentOperationItemDetail is OperationItemHarvestYearView)
            {
                ((OperationItemHarvestYearView)CurrentOperationItemDetail).UpdateOperationItemKinds();
            }
            else if (CurrentOperationItemDetail is OperationItemCropView)
            {
                ((OperationItemCropView)CurrentOperationItemDetail).UpdateOperationItemKinds();
            }
        }

        private void UpdateOperationItemLegends(OperationDisplayedDataKind odk, AmountKind ak)
        {
            foreach (OperationItemLegendView legend in OperationItemLegends)
            {
                legend.UpdateDataKind(odk, ak);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityInstanceProperty<OperationItem, OperationItemView> OperationItemViewInstance = new EntityInstanceProperty<OperationItem, OperationItemView>();
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView> OperationItemHarvestYearNProperty = new EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView>("OperationItemHarvestYearN");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OperationItemHarvestYearView OperationItemHarvestYearN
		{
			get
			{
                return GetValue(OperationItemHarvestYearNProperty);
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView> OperationItemHarvestYearNMinusOneProperty = new EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView>("OperationItemHarvestYearNMinusOne");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OperationItemHarvestYearView OperationItemHarvestYearNMinusOne
		{
			get
			{
                return GetValue(OperationItemHarvestYearNMinusOneProperty);
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView> OperationItemHarvestYearNMinusTwoProperty = new EntityReferenceProperty<OperationItem, OperationItemView, OperationItemHarvestYear, OperationItemHarvestYearView>("OperationItemHarvestYearNMinusTwo");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OperationItemHarvestYearView OperationItemHarvestYearNMinusTwo
		{
			get
			{
                return GetValue(OperationItemHarvestYearNMinusTwoProperty);
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityListProperty<OperationItem, OperationItemView, OperationItemLegend, OperationItemLegendView> OperationItemLegendsProperty = new EntityListProperty<OperationItem, OperationItemView, OperationItemLegend, OperationItemLegendView>("OperationItemLegends");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<OperationItemLegendView> OperationItemLegends
		{
			get
			{
                return GetValue(OperationItemLegendsProperty);
			}
		}
    }
}
