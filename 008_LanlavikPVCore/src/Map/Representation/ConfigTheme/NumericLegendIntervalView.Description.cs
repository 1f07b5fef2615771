using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="NumericLegendInterval"/>.
    /// </summary>
    public partial class NumericLegendIntervalView
    {
        /// <summary>
        /// L'aspect lié à l'intervalle avec toutes les caractéristiques d'affichage de l'aspect.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectView Aspect
        {
            get { return this.GetValue(AspectProperty); }
        }

        /// <summary>
        /// La valeur minimale de l'intervalle.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Min
        {
            get { return this.GetValue(MinProperty); }
            set { this.SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Au plus cet intervalle a cette valeur maximale.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Max
        {
            get { return this.GetValue(MaxProperty); }
            set { this.SetValue(MaxProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<NumericLegendInterval, NumericLegendIntervalView> NumericLegendIntervalViewInstance = new EntityInstanceProperty<NumericLegendInterval, NumericLegendIntervalView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<NumericLegendInterval, NumericLegendIntervalView, Lanlavik.PV.Common.Map.Representation.Aspect, AspectView> AspectProperty = new EntityReferenceProperty<NumericLegendInterval, NumericLegendIntervalView, Lanlavik.PV.Common.Map.Representation.Aspect, AspectView>("Aspect");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<NumericLegendInterval, NumericLegendIntervalView, decimal?> MinProperty = new EntityValueProperty<NumericLegendInterval, NumericLegendIntervalView, decimal?>("Min");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<NumericLegendInterval, NumericLegendIntervalView, decimal?> MaxProperty = new EntityValueProperty<NumericLegendInterval, NumericLegendIntervalView, decimal?>("Max");
    }
}
