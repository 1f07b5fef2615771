using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting {
    public class GroupPrintingSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.GroupPrintingSettings> {
        public GroupPrintingSettingsView() {
        }

        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView> GroupPrintingSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Printing.PrintingAssembly> PrintingAssemblyProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Printing.PrintingAssembly>("PrintingAssembly");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Printing.PrintingDestination> PrintingDestinationProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Printing.PrintingDestination>("PrintingDestination");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> PageNumberDisplayedProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("PageNumberDisplayed");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithFarmCodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithFarmCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithFarmSIRETProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithFarmSIRET");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithFarmPACIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithFarmPACId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithFarmNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithFarmName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithGroupPrintingNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithGroupPrintingName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithHarvestYearProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithHarvestYear");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithTimeStampProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithTimeStamp");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Guid> ThirdIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Guid>("ThirdId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Guid> CollapsedDocumentCategoryIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Guid>("CollapsedDocumentCategoryIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView> SFTPSettingsProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, Lanlavik.PV.Common.Settings.GroupPrintingSFTPSettings, GroupPrintingSFTPSettingsView>("SFTPSettings");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsExtranetPdfNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsExtranetPdfName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?> IsPdfNameWithCategoryDocCodeProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView, System.Int16?>("IsPdfNameWithCategoryDocCode");
        #endregion //Properties

        #region AssociatedProperty

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PrintingAssembly PrintingAssembly {
            get {
                return GetValue(PrintingAssemblyProperty);
            }
            set {
                SetValue(PrintingAssemblyProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PrintingDestination PrintingDestination {
            get {
                return GetValue(PrintingDestinationProperty);
            }
            set {
                SetValue(PrintingDestinationProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? PageNumberDisplayed {
            get {
                return GetValue(PageNumberDisplayedProperty);
            }
            set {
                SetValue(PageNumberDisplayedProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithFarmCode {
            get {
                return GetValue(IsPdfNameWithFarmCodeProperty);
            }
            set {
                SetValue(IsPdfNameWithFarmCodeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithFarmSIRET {
            get {
                return GetValue(IsPdfNameWithFarmSIRETProperty);
            }
            set {
                SetValue(IsPdfNameWithFarmSIRETProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithFarmPACId {
            get {
                return GetValue(IsPdfNameWithFarmPACIdProperty);
            }
            set {
                SetValue(IsPdfNameWithFarmPACIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithFarmName {
            get {
                return GetValue(IsPdfNameWithFarmNameProperty);
            }
            set {
                SetValue(IsPdfNameWithFarmNameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithGroupPrintingName {
            get {
                return GetValue(IsPdfNameWithGroupPrintingNameProperty);
            }
            set {
                SetValue(IsPdfNameWithGroupPrintingNameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithHarvestYear {
            get {
                return GetValue(IsPdfNameWithHarvestYearProperty);
            }
            set {
                SetValue(IsPdfNameWithHarvestYearProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithTimeStamp {
            get {
                return GetValue(IsPdfNameWithTimeStampProperty);
            }
            set {
                SetValue(IsPdfNameWithTimeStampProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId {
            get {
                return GetValue(ThirdIdProperty);
            }
            set {
                SetValue(ThirdIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> CollapsedDocumentCategoryIds {
            get {
                return GetValue(CollapsedDocumentCategoryIdsProperty);
            }
            set {
                SetValue(CollapsedDocumentCategoryIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public GroupPrintingSFTPSettingsView SFTPSettings {
            get {
                return GetValue(SFTPSettingsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsExtranetPdfName {
            get {
                return GetValue(IsExtranetPdfNameProperty);
            }
            set {
                SetValue(IsExtranetPdfNameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Int16? IsPdfNameWithCategoryDocCode {
            get {
                return GetValue(IsPdfNameWithCategoryDocCodeProperty);
            }
            set {
                SetValue(IsPdfNameWithCategoryDocCodeProperty, value);
            }
        }
        #endregion //AssociatedProperty
    }
}
