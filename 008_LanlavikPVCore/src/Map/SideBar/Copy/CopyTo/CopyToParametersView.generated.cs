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
    /// Entity's view.Represents a view of CopyToParameters entity.
    /// </summary>
    [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class CopyToParametersView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Copy.CopyToParameters>
    {
        
        /// <summary>
        /// Gets Instance.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView> CopyToParametersViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView>();
        
        /// <summary>
        /// Gets CopyToSettings.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CopyToSettingsView CopyToSettings
        {
            get
            {
                return GetValue(CopyToSettingsProperty);
            }
        }
        
        /// <summary>
        /// Gets or sets a DestinationSheetIds value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> DestinationSheetIds
        {
            get
            {
                return GetValue(DestinationSheetIdsProperty);
            }
            set
            {
                SetValue(DestinationSheetIdsProperty, value);
            }
        }
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView, Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView> CopyToSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView, Lanlavik.PV.Common.Map.Copy.CopyToSettings, CopyToSettingsView>("CopyToSettings");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView, System.Guid> DestinationSheetIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.Copy.CopyToParameters, CopyToParametersView, System.Guid>("DestinationSheetIds");
    }
}
