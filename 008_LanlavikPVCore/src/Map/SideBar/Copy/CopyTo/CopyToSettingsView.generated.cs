namespace Lanlavik.PV.Core.Map.SideBar.Copy.CopyTo
{
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Windows;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Map.Copy;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.IC.Core.Geometries;
    
    
    /// <summary>
    /// Entity's view.Represents a view of CopyToSettings entity.
    /// </summary>
    [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class CopyToSettingsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Copy.CopyToSettings>
    {
        
        /// <summary>
        /// Gets Instance.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView> CopyToSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView>();
        
        /// <summary>
        /// Gets or sets a DestinationFarmId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid DestinationFarmId
        {
            get
            {
                return GetValue(DestinationFarmIdProperty);
            }
            set
            {
                SetValue(DestinationFarmIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationHarvestYearId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid DestinationHarvestYearId
        {
            get
            {
                return GetValue(DestinationHarvestYearIdProperty);
            }
            set
            {
                SetValue(DestinationHarvestYearIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets a collection of SourceFarmIds values.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> SourceFarmIds
        {
            get
            {
                return GetValue(SourceFarmIdsProperty);
            }
            set
            {
                SetValue(SourceFarmIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a SourceHarvestYearId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SourceHarvestYearId
        {
            get
            {
                return GetValue(SourceHarvestYearIdProperty);
            }
            set
            {
                SetValue(SourceHarvestYearIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationFarmGroupId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid DestinationFarmGroupId
        {
            get
            {
                return GetValue(DestinationFarmGroupIdProperty);
            }
            set
            {
                SetValue(DestinationFarmGroupIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets a collection of SourceFarmGroupIds values.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> SourceFarmGroupIds
        {
            get
            {
                return GetValue(SourceFarmGroupIdsProperty);
            }
            set
            {
                SetValue(SourceFarmGroupIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationSheetId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid DestinationSheetId
        {
            get
            {
                return GetValue(DestinationSheetIdProperty);
            }
            set
            {
                SetValue(DestinationSheetIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationSheetKindKind value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.SheetBusinessKindKind DestinationSheetKindKind
        {
            get
            {
                return GetValue(DestinationSheetKindKindProperty);
            }
            set
            {
                SetValue(DestinationSheetKindKindProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationSheetName value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DestinationSheetName
        {
            get
            {
                return GetValue(DestinationSheetNameProperty);
            }
            set
            {
                SetValue(DestinationSheetNameProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a SourceSheetId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SourceSheetId
        {
            get
            {
                return GetValue(SourceSheetIdProperty);
            }
            set
            {
                SetValue(SourceSheetIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a SourceSheetBusinessKindKind value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.SheetBusinessKindKind SourceSheetBusinessKindKind
        {
            get
            {
                return GetValue(SourceSheetBusinessKindKindProperty);
            }
            set
            {
                SetValue(SourceSheetBusinessKindKindProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a GenerateTrace value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> GenerateTrace
        {
            get
            {
                return GetValue(GenerateTraceProperty);
            }
            set
            {
                SetValue(GenerateTraceProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a IsDestinationSheetNeedToBeActivate value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsDestinationSheetNeedToBeActivate
        {
            get
            {
                return GetValue(IsDestinationSheetNeedToBeActivateProperty);
            }
            set
            {
                SetValue(IsDestinationSheetNeedToBeActivateProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationObjectBusinessKindId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid DestinationObjectBusinessKindId
        {
            get
            {
                return GetValue(DestinationObjectBusinessKindIdProperty);
            }
            set
            {
                SetValue(DestinationObjectBusinessKindIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a SourceGeometryType value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.IC.Core.Geometries.GeometryType SourceGeometryType
        {
            get
            {
                return GetValue(SourceGeometryTypeProperty);
            }
            set
            {
                SetValue(SourceGeometryTypeProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationConceptId value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> DestinationConceptId
        {
            get
            {
                return GetValue(DestinationConceptIdProperty);
            }
            set
            {
                SetValue(DestinationConceptIdProperty, value);
            }
        }
        
        /// <summary>
        /// Gets ExternalVarMappings.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ExternalVariableMappingView> ExternalVarMappings
        {
            get
            {
                return GetValue(ExternalVarMappingsProperty);
            }
        }
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> DestinationFarmIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("DestinationFarmId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> DestinationHarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("DestinationHarvestYearId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> SourceFarmIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("SourceFarmIds");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> SourceHarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("SourceHarvestYearId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> DestinationFarmGroupIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("DestinationFarmGroupId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> SourceFarmGroupIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("SourceFarmGroupIds");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> DestinationSheetIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("DestinationSheetId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.SheetBusinessKindKind> DestinationSheetKindKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.SheetBusinessKindKind>("DestinationSheetKindKind");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, string> DestinationSheetNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, string>("DestinationSheetName");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> SourceSheetIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("SourceSheetId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.SheetBusinessKindKind> SourceSheetBusinessKindKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.SheetBusinessKindKind>("SourceSheetBusinessKindKind");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<bool>> GenerateTraceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<bool>>("GenerateTrace");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<bool>> IsDestinationSheetNeedToBeActivateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<bool>>("IsDestinationSheetNeedToBeActivate");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid> DestinationObjectBusinessKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, System.Guid>("DestinationObjectBusinessKindId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.IC.Core.Geometries.GeometryType> SourceGeometryTypeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.IC.Core.Geometries.GeometryType>("SourceGeometryType");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<int>> DestinationConceptIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Nullable<int>>("DestinationConceptId");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView> ExternalVarMappingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView, Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView>("ExternalVarMappings");
    }
}
