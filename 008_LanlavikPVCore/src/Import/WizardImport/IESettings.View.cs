using System;
using System.CodeDom.Compiler;

using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    /// <summary>
    /// Description of IESettings.
    /// </summary>
    public partial class IESettingsView : SettingsBaseView<global::Lanlavik.PV.Common.Import.IESettings>
    {
        #region Entity member's wrapping

        public static readonly ViewValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Parcels.Islet.PVIsletKinds> IsIsletKindProperty = new ViewValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Parcels.Islet.PVIsletKinds>("IsIsletKind");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView> IESettingsViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.FileTransportParameters, FileTransportParametersView> FileTransportParametersProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.FileTransportParameters, FileTransportParametersView>("FileTransportParameters");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FileTransportParametersView FileTransportParameters
        {
            get
            {
                return GetValue(FileTransportParametersProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<int>> TransportKindIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<int>>("TransportKindId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> TransportKindId
        {
            get
            {
                return GetValue(TransportKindIdProperty);
            }
            set
            {
                SetValue(TransportKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<global::System.Guid>> RecipientThirdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<global::System.Guid>>("RecipientThird");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> RecipientThird
        {
            get
            {
                return GetValue(RecipientThirdProperty);
            }
            set
            {
                SetValue(RecipientThirdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.ChoiceConcept, ChoiceConceptView> IEChoiceDatasProperty = new EntityListProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.ChoiceConcept, ChoiceConceptView>("IEChoiceDatas");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ChoiceConceptView> IEChoiceDatas
        {
            get
            {
                return GetValue(IEChoiceDatasProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::System.Guid> ConceptSettingsIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::System.Guid>("ConceptSettingsId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ConceptSettingsId
        {
            get
            {
                return GetValue(ConceptSettingsIdProperty);
            }
            set
            {
                SetValue(ConceptSettingsIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<bool>> IsFileMissingErrorProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<bool>>("IsFileMissingError");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsFileMissingError
        {
            get
            {
                return GetValue(IsFileMissingErrorProperty);
            }
            set
            {
                SetValue(IsFileMissingErrorProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string> RecipientLogErrorProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string>("RecipientLogError");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RecipientLogError
        {
            get
            {
                return GetValue(RecipientLogErrorProperty);
            }
            set
            {
                SetValue(RecipientLogErrorProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string> RecipientLogSuccessProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string>("RecipientLogSuccess");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RecipientLogSuccess
        {
            get
            {
                return GetValue(RecipientLogSuccessProperty);
            }
            set
            {
                SetValue(RecipientLogSuccessProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.FTPTransportParameters, FTPTransportParametersView> FTPTransportParametersProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.FTPTransportParameters, FTPTransportParametersView>("FTPTransportParameters");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FTPTransportParametersView FTPTransportParameters
        {
            get
            {
                return GetValue(FTPTransportParametersProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView> SFTPTransportParametersProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView>("SFTPTransportParameters");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SFTPTransportParametersView SFTPTransportParameters
        {
            get
            {
                return GetValue(SFTPTransportParametersProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<global::System.Guid>> LaunchingThirdIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<global::System.Guid>>("LaunchingThirdId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> LaunchingThirdId
        {
            get
            {
                return GetValue(LaunchingThirdIdProperty);
            }
            set
            {
                SetValue(LaunchingThirdIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView> IntraPlotSettingProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView>("IntraPlotSetting");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IntraPlotSettingsView IntraPlotSetting
        {
            get
            {
                return GetValue(IntraPlotSettingProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.HTTPTransportParameters, HTTPTransportParametersView> HTTPTransportParametersProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, global::Lanlavik.PV.Common.Import.HTTPTransportParameters, HTTPTransportParametersView>("HTTPTransportParameters");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HTTPTransportParametersView HTTPTransportParameters
        {
            get
            {
                return GetValue(HTTPTransportParametersProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<bool>> IsIESettingsLoadNeededProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, System.Nullable<bool>>("IsIESettingsLoadNeeded");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsIESettingsLoadNeeded
        {
            get
            {
                return GetValue(IsIESettingsLoadNeededProperty);
            }
            set
            {
                SetValue(IsIESettingsLoadNeededProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string> TextComplementBodyProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Import.IESettings, IESettingsView, string>("TextComplementBody");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string TextComplementBody
        {
            get
            {
                return GetValue(TextComplementBodyProperty);
            }
            set
            {
                SetValue(TextComplementBodyProperty, value);
            }
        }

        #endregion
    }
}
