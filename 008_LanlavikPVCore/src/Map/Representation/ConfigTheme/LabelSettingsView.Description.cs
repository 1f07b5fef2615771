using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelSettings"/>.
    /// </summary>
    public partial class LabelSettingsView
    {
        /// <summary>
        /// Le format d'affichage
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LabelAspectView LabelAspect
        {
            get { return this.GetValue(LabelAspectProperty); }
        }

        /// <summary>
        /// Les informations de variables
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public LabelDescriptionView LabelDescription
        {
            get { return this.GetValue(LabelDescriptionProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LabelSettings, LabelSettingsView> LabelSettingsViewInstance = new EntityInstanceProperty<LabelSettings, LabelSettingsView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LabelSettings, LabelSettingsView, Lanlavik.PV.Common.Map.Labels.LabelAspect, LabelAspectView> LabelAspectProperty = new EntityReferenceProperty<LabelSettings, LabelSettingsView, Lanlavik.PV.Common.Map.Labels.LabelAspect, LabelAspectView>("LabelAspect");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LabelSettings, LabelSettingsView, Lanlavik.PV.Common.Map.Labels.LabelDescription, LabelDescriptionView> LabelDescriptionProperty = new EntityReferenceProperty<LabelSettings, LabelSettingsView, Lanlavik.PV.Common.Map.Labels.LabelDescription, LabelDescriptionView>("LabelDescription");
    }
}
