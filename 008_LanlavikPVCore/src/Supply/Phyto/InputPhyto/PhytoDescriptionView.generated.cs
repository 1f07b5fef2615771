using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    public partial class PhytoDescriptionView : EntityViewBase<PhytoDescription>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PhytoDescription, PhytoDescriptionView> PhytoDescriptionViewInstance =
            new EntityInstanceProperty<PhytoDescription, PhytoDescriptionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, short?> IsAvailableForSeedTreatmentProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, short?>("IsAvailableForSeedTreatment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, short?> IsAvailableForBioTreatmentProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, short?>("IsAvailableForBioTreatment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, DateTime?> LastDateForUseProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, DateTime?>("LastDateForUse");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?> OutdoorReentryDelayProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?>("OutdoorReentryDelay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?> IndoorReentryDelayProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?>("IndoorReentryDelay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, string> UrlProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, string>("Url");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, bool?> IsParallelImportProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, bool?>("IsParallelImport");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, bool?> IsCommonNameProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, bool?>("IsCommonName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?> DelayAfterApplicationProperty =
            new EntityValueProperty<PhytoDescription, PhytoDescriptionView, int?>("DelayAfterApplication");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsAvailableForSeedTreatment
        {
            get { return GetValue<short?>(IsAvailableForSeedTreatmentProperty); }
            set { SetValue<short?>(IsAvailableForSeedTreatmentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsAvailableForBioTreatment
        {
            get { return GetValue<short?>(IsAvailableForBioTreatmentProperty); }
            set { SetValue<short?>(IsAvailableForBioTreatmentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? LastDateForUse
        {
            get { return GetValue<DateTime?>(LastDateForUseProperty); }
            set { SetValue<DateTime?>(LastDateForUseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OutdoorReentryDelay
        {
            get { return GetValue<int?>(OutdoorReentryDelayProperty); }
            set { SetValue<int?>(OutdoorReentryDelayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? IndoorReentryDelay
        {
            get { return GetValue<int?>(IndoorReentryDelayProperty); }
            set { SetValue<int?>(IndoorReentryDelayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Url
        {
            get { return GetValue<string>(UrlProperty); }
            set { SetValue<string>(UrlProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsParallelImport
        {
            get { return GetValue<bool?>(IsParallelImportProperty); }
            set { SetValue<bool?>(IsParallelImportProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsCommonName
        {
            get { return GetValue<bool?>(IsCommonNameProperty); }
            set { SetValue<bool?>(IsCommonNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DelayAfterApplication
        {
            get { return GetValue<int?>(DelayAfterApplicationProperty); }
            set { SetValue<int?>(DelayAfterApplicationProperty, value); }
        }
    }
}
