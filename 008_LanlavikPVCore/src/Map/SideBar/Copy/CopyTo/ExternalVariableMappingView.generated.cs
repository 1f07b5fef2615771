namespace Lanlavik.PV.Core.Map.SideBar.Copy.CopyTo
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Map.Copy;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.IC.Core.Geometries;
    
    
    /// <summary>
    /// Entity's view.Represents a view of ExternalVariableMapping entity.
    /// </summary>
    [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class ExternalVariableMappingView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping>
    {
        
        /// <summary>
        /// Gets Instance.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView> ExternalVariableMappingViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView>();
        
        /// <summary>
        /// Gets or sets a InternalVarCode value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string InternalVarCode
        {
            get
            {
                return GetValue(InternalVarCodeProperty);
            }
            set
            {
                SetValue(InternalVarCodeProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a ExternalVarName value.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ExternalVarName
        {
            get
            {
                return GetValue(ExternalVarNameProperty);
            }
            set
            {
                SetValue(ExternalVarNameProperty, value);
            }
        }
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView, string> InternalVarCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView, string>("InternalVarCode");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView, string> ExternalVarNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping, ExternalVariableMappingView, string>("ExternalVarName");
    }
}
