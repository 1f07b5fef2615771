using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelAspect"/>.
    /// </summary>
    public partial class LabelAspectView
    {
        /// <summary>
        /// Le type et le format de la police
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Map.LabelFont FontName
        {
            get { return this.GetValue(FontNameProperty); }
            set { this.SetValue(FontNameProperty, value); }
        }

        /// <summary>
        /// La taille de la police
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? FontSize
        {
            get { return this.GetValue(FontSizeProperty); }
            set { this.SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// La couleur de la police
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Drawing.Color FontColor
        {
            get { return this.GetValue(FontColorProperty); }
            set { this.SetValue(FontColorProperty, value); }
        }

        /// <summary>
        /// La police est-elle en gras ?
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsBold
        {
            get { return this.GetValue(IsBoldProperty); }
            set { this.SetValue(IsBoldProperty, value); }
        }

        /// <summary>
        /// L'opacité (valeur de 0 à 1)
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public double? Opacity
        {
            get { return this.GetValue(OpacityProperty); }
            set { this.SetValue(OpacityProperty, value); }
        }

        /// <summary>
        /// La couleur d'arrière plan
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Drawing.Color BackGroundColor
        {
            get { return this.GetValue(BackGroundColorProperty); }
            set { this.SetValue(BackGroundColorProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LabelAspect, LabelAspectView> LabelAspectViewInstance = new EntityInstanceProperty<LabelAspect, LabelAspectView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, Lanlavik.PV.Common.Map.LabelFont> FontNameProperty = new EntityValueProperty<LabelAspect, LabelAspectView, Lanlavik.PV.Common.Map.LabelFont>("FontName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, int?> FontSizeProperty = new EntityValueProperty<LabelAspect, LabelAspectView, int?>("FontSize");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, System.Drawing.Color> FontColorProperty = new EntityValueProperty<LabelAspect, LabelAspectView, System.Drawing.Color>("FontColor");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, bool?> IsBoldProperty = new EntityValueProperty<LabelAspect, LabelAspectView, bool?>("IsBold");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, double?> OpacityProperty = new EntityValueProperty<LabelAspect, LabelAspectView, double?>("Opacity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelAspect, LabelAspectView, System.Drawing.Color> BackGroundColorProperty = new EntityValueProperty<LabelAspect, LabelAspectView, System.Drawing.Color>("BackGroundColor");
    }
}
