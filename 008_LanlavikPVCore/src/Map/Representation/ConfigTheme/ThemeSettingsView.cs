using System.CodeDom.Compiler;
namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    public class ThemeSettingsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.ThemeSettings>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        #region Property Descriptions
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView> ThemeSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView, Lanlavik.PV.Common.Map.Labels.LabelSettings, LabelSettingsView> LabelSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView, Lanlavik.PV.Common.Map.Labels.LabelSettings, LabelSettingsView>("LabelSettings");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView, Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView> NumericLegendSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Map.Representation.ThemeSettings, ThemeSettingsView, Lanlavik.PV.Common.Map.Representation.NumericLegendSettings, NumericLegendSettingsView>("NumericLegendSettings");
        #endregion
        #region Properties
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LabelSettingsView LabelSettings
        {
            get
            {
                return this.GetValue(LabelSettingsProperty);
            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public NumericLegendSettingsView NumericLegendSettings
        {
            get
            {
                return this.GetValue(NumericLegendSettingsProperty);
            }
        }
        #endregion
        public ThemeSettingsView()
        {
        }
    }
}
