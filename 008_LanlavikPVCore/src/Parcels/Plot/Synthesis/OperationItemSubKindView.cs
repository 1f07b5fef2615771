using System;
using System.CodeDom.Compiler;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    public class OperationItemSubKindView : EntityViewBase<OperationItemSubKind>
    {
        public static readonly ViewBase<OperationItemSubKind>.ViewValueProperty<OperationItemSubKindView, OperationDisplayedDataKind> OperationDisplayedDataKindProperty = new ViewBase<OperationItemSubKind>.ViewValueProperty<OperationItemSubKindView, OperationDisplayedDataKind>("OperationDisplayedDataKind", OperationDisplayedDataKind.Duration);
        public OperationDisplayedDataKind OperationDisplayedDataKind
        {
            get
            {
                return GetValue<OperationDisplayedDataKind>(OperationItemSubKindView.OperationDisplayedDataKindProperty);
            }
            set
            {
                SetValue<OperationDisplayedDataKind>(OperationItemSubKindView.OperationDisplayedDataKindProperty, value);
            }
        }

        public static readonly ViewBase<OperationItemSubKind>.ViewValueProperty<OperationItemSubKindView, decimal> DividerProperty = new ViewBase<OperationItemSubKind>.ViewValueProperty<OperationItemSubKindView, decimal>("Divider", decimal.One);
        public decimal Divider
        {
            get
            {
                return GetValue<decimal>(OperationItemSubKindView.DividerProperty);
            }
            set
            {
                SetValue<decimal>(OperationItemSubKindView.DividerProperty, value);
            }
        }

        [DependOn("OperationDisplayedDataKind")]
        [DependOn("Divider")]
        public decimal Data
        {
            get
            {
                decimal v = decimal.Zero;

                if (this.Divider != decimal.Zero)
                {
                    v = (this.OperationDisplayedDataKind == OperationDisplayedDataKind.Cost) ? this.Cost.GetValueOrDefault() / this.Divider : this.Duration.GetValueOrDefault() / this.Divider;
                }
                return v;
            }
        }

        [DependOn("Data")]
        public string FormatedData
        {
            get
            {
                string v = String.Empty;
                if (this.OperationDisplayedDataKind == OperationDisplayedDataKind.Duration)
                {
                    v = OperationItemHelper.FormatDataToTime(this.Data);
                }
                else if (this.OperationDisplayedDataKind == OperationDisplayedDataKind.Cost)
                {
                    v = (Math.Round(this.Data, 2)).ToString(CultureInfo.CurrentCulture) + " " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol;
                }

                return v;
            }
        }

        public void UpdateData(OperationDisplayedDataKind odk, decimal divider)
        {
            this.Divider = divider;
            this.OperationDisplayedDataKind = odk;
        }

        public OperationItemSubKindView()
        {
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationItemSubKind, OperationItemSubKindView> OperationItemSubKindViewInstance = new EntityInstanceProperty<OperationItemSubKind, OperationItemSubKindView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Guid> SubOperationIdProperty = new EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Guid>("SubOperationId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SubOperationId
        {
            get { return GetValue<System.Guid>(OperationItemSubKindView.SubOperationIdProperty); }
            set { SetValue<System.Guid>(OperationItemSubKindView.SubOperationIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.String> SubOperationNameProperty = new EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.String>("SubOperationName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String SubOperationName
        {
            get { return GetValue<System.String>(OperationItemSubKindView.SubOperationNameProperty); }
            set { SetValue<System.String>(OperationItemSubKindView.SubOperationNameProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Nullable<System.Decimal>> CostProperty = new EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Nullable<System.Decimal>>("Cost");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> Cost
        {
            get { return GetValue<System.Nullable<System.Decimal>>(OperationItemSubKindView.CostProperty); }
            set { SetValue<System.Nullable<System.Decimal>>(OperationItemSubKindView.CostProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Nullable<System.Decimal>> DurationProperty = new EntityValueProperty<OperationItemSubKind, OperationItemSubKindView, System.Nullable<System.Decimal>>("Duration");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> Duration
        {
            get { return GetValue<System.Nullable<System.Decimal>>(OperationItemSubKindView.DurationProperty); }
            set { SetValue<System.Nullable<System.Decimal>>(OperationItemSubKindView.DurationProperty, value); }
        }
    }
}
