using Lanlavik.PV.Common.Export;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Export.WizardExport
{
    public class ExportFilterDatasView : EntityViewBase<ExportFilterDatas>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExportFilterDatas, ExportFilterDatasView> ExportFilterDatasViewInstance;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, DateTime?> StartingDateProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, DateTime?> EndingDateProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, bool?> IsDiferentialProperty;

        static ExportFilterDatasView()
        {
            ExportFilterDatasViewInstance = new EntityInstanceProperty<ExportFilterDatas, ExportFilterDatasView>();
            StartingDateProperty = new EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, DateTime?>("StartingDate");
            EndingDateProperty = new EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, DateTime?>("EndingDate");
            IsDiferentialProperty = new EntityValueProperty<ExportFilterDatas, ExportFilterDatasView, bool?>("IsDiferential");
        }

        public ExportFilterDatasView()
        { }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? StartingDate
        {
            get { return base.GetValue<DateTime?>(StartingDateProperty); }
            set { base.SetValue<DateTime?>(StartingDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? EndingDate
        {
            get { return base.GetValue<DateTime?>(EndingDateProperty); }
            set { base.SetValue<DateTime?>(EndingDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsDiferential
        {
            get { return base.GetValue<bool?>(IsDiferentialProperty); }
            set { base.SetValue<bool?>(IsDiferentialProperty, value); }
        }
    }

}
