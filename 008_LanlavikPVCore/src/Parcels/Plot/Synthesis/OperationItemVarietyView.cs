using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    public class OperationItemVarietyView : EntityViewBase<OperationItemVariety>
    {
        private OperationDisplayedDataKind _operationDisplayedDataKind;
        private string _amountKindUnit;
        private const int _maxLenghtForFormatedName = 25;

        private OperationItemCropView OperationItemCropView
        {
            get
            {
                return (OperationItemCropView)this.ParentView;
            }
        }

        public Guid HarvestYearId { get { return this.OperationItemCropView.HarvestYearId; } }

        public decimal SurfaceN { get; set; }

        public string CropName { get { return this.OperationItemCropView.CropName; } }

        public string OperationDetailTitle
        {
            get
            {
                string operationDetailTitle = String.Empty;
                if (((PlotSynthesisModule)this.Module).OperationDisplayedDataKind == OperationDisplayedDataKind.Cost)
                {
                    operationDetailTitle = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationCostDetailTitle");
                }
                else
                {
                    operationDetailTitle = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.OperationDurationDetailTitle");
                }

                operationDetailTitle = operationDetailTitle + "\n" + this.CropName + " - " + this.VarietyName + " - " + ((IObjectProvider)this.Module).InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                return operationDetailTitle;
            }
        }

        [DependOn("Data")]
        public string ToolTipTextColumn
        {
            get
            {
                if (this.Data == decimal.Zero)
                {
                    return null;
                }

                StringBuilder tooltip = new StringBuilder();
                string text = this.CropName + " - " + this.VarietyName + " - " + ((IObjectProvider)this.Module).InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture) + " - " + (this._operationDisplayedDataKind == OperationDisplayedDataKind.Duration ? OperationItemHelper.FormatDataToTime(this.Data) : (Math.Round(this.Data, 2)).ToString(CultureInfo.CurrentCulture) + " " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol) + " " + this._amountKindUnit;
                tooltip.AppendLine(text);
                tooltip.AppendLine();
                int offsetData = 0;

                if (EnumerableHelper.IsNotNullOrEmpty<OperationItemKindView>(this.OperationItemKinds))
                {
                    offsetData = (this.OperationItemKinds.Max(oik => oik.FormatedData) + " " + this._amountKindUnit).Length + 1;
                }
                string dataText = String.Empty;
                foreach (OperationItemKindView i in this.OperationItemKinds)
                {
                    if ((Math.Round(i.Data, 2)) != decimal.Zero)
                    {
                        dataText = OperationItemHelper.FillWithFigureSpaces(i.FormatedData + " " + this._amountKindUnit, offsetData) + "\t" + i.OperationName;
                        tooltip.AppendLine(dataText);
                    }
                }

                tooltip.AppendLine();
                string endOfTooltip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.ToolTipEndText");
                tooltip.AppendLine(endOfTooltip);

                return tooltip.ToString();
            }
        }

        public string FormatedName
        {
            get
            {
                string name = this.VarietyName;
                if (name.Length > _maxLenghtForFormatedName)
                {
                    name = this.VarietyName.Substring(0, _maxLenghtForFormatedName);
                }
                return String.Format(CultureInfo.InvariantCulture, "  N      N-1     N-2\n{0}", name);
            }
        }

        public decimal Data
        {
            get
            {
                return this.OperationItemKinds.Sum(oik => oik.Data);
            }
        }

        [DependOn("Data")]
        public string DataLabelText
        {
            get
            {
                string dataText = " ";
                if (this.Data > decimal.Zero)
                {
                    dataText = Math.Round(this.Data).ToString(CultureInfo.CurrentCulture) + " " + (this._operationDisplayedDataKind == OperationDisplayedDataKind.Duration ? "h" : PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol);
                }
                return dataText;
            }
        }

        public Brush SolidBrushColor
        {
            get
            {
                return OperationItemHelper.LightenColorBrush(this.Color.Value, 0.4);
            }
        }

        public Brush SolidBrushColorN
        {
            get
            {
                byte[] bgra = BitConverter.GetBytes(this.Color.Value);

                return new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, bgra[2], bgra[1], bgra[0]));
            }
        }

        public void UpdateData(OperationDisplayedDataKind odk, AmountKind ak, OperationGroupingKind ogk, decimal divider)
        {
            this.RaisePropertyChanged("OperationDetailTitle");
            decimal dynamicDivider = divider;
            if (ogk == OperationGroupingKind.Amount)
            {
                dynamicDivider = OperationItemHelper.ComputeDivider(ak, this.Surface.Value, this.Quantity.Value);
            }
            this._amountKindUnit = OperationItemHelper.GetAmountKindUnit(ak, (PlotSynthesisModule)this.Module);
            foreach (OperationItemKindView oik in this.OperationItemKinds)
            {
                oik.UpdateData(odk, dynamicDivider, this._amountKindUnit);
            }
            this._operationDisplayedDataKind = odk;
            this.RaisePropertyChanged("Data");
        }

        public OperationItemVarietyView()
        {
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationItemVariety, OperationItemVarietyView> OperationItemVarietyViewInstance = new EntityInstanceProperty<OperationItemVariety, OperationItemVarietyView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Guid> VarietyIdProperty = new EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Guid>("VarietyId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid VarietyId
        {
            get { return GetValue<System.Guid>(OperationItemVarietyView.VarietyIdProperty); }
            set { SetValue<System.Guid>(OperationItemVarietyView.VarietyIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.String> VarietyNameProperty = new EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.String>("VarietyName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String VarietyName
        {
            get { return GetValue<System.String>(OperationItemVarietyView.VarietyNameProperty); }
            set { SetValue<System.String>(OperationItemVarietyView.VarietyNameProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Int32>> ColorProperty = new EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Int32>>("Color");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> Color
        {
            get { return GetValue<System.Nullable<System.Int32>>(OperationItemVarietyView.ColorProperty); }
            set { SetValue<System.Nullable<System.Int32>>(OperationItemVarietyView.ColorProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Decimal>> SurfaceProperty = new EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Decimal>>("Surface");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> Surface
        {
            get { return GetValue<System.Nullable<System.Decimal>>(OperationItemVarietyView.SurfaceProperty); }
            set { SetValue<System.Nullable<System.Decimal>>(OperationItemVarietyView.SurfaceProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Decimal>> QuantityProperty = new EntityValueProperty<OperationItemVariety, OperationItemVarietyView, System.Nullable<System.Decimal>>("Quantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> Quantity
        {
            get { return GetValue<System.Nullable<System.Decimal>>(OperationItemVarietyView.QuantityProperty); }
            set { SetValue<System.Nullable<System.Decimal>>(OperationItemVarietyView.QuantityProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<OperationItemVariety, OperationItemVarietyView, OperationItemKind, OperationItemKindView> OperationItemKindsProperty = new EntityListProperty<OperationItemVariety, OperationItemVarietyView, OperationItemKind, OperationItemKindView>("OperationItemKinds");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<OperationItemKindView> OperationItemKinds
        {
            get { return GetValue<ListView<OperationItemKindView>>(OperationItemVarietyView.OperationItemKindsProperty); }
        }
    }
}
