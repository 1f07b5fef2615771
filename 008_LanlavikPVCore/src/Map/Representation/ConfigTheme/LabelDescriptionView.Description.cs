using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelDescription"/>.
    /// </summary>
    public partial class LabelDescriptionView
    {
        /// <summary>
        /// Le mode de concatenation de la liste des variables.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ConcatMode ConcatMode
        {
            get { return this.GetValue(ConcatModeProperty); }
            set { this.SetValue(ConcatModeProperty, value); }
        }

        /// <summary>
        /// Liste des variables choisies par l'utilisateur à afficher dans un label.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<LabelVariableView> Variables
        {
            get { return this.GetValue(VariablesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LabelDescription, LabelDescriptionView> LabelDescriptionViewInstance = new EntityInstanceProperty<LabelDescription, LabelDescriptionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelDescription, LabelDescriptionView, Lanlavik.PV.Common.Map.Labels.ConcatMode> ConcatModeProperty = new EntityValueProperty<LabelDescription, LabelDescriptionView, Lanlavik.PV.Common.Map.Labels.ConcatMode>("ConcatMode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<LabelDescription, LabelDescriptionView, LabelVariable, LabelVariableView> VariablesProperty = new EntityListProperty<LabelDescription, LabelDescriptionView, LabelVariable, LabelVariableView>("Variables");
    }
}
