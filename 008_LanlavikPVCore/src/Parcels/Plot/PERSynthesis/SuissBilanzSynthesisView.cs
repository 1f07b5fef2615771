/*
 * Wraps a SuissBilanzSynthesis entity for data binding. Each static descriptor names one entity
 * value, and the matching instance property reads or writes it through the base class's GetValue
 * and SetValue instead of a field. Values come as nullable decimals, unnamed decimal pairs, a
 * nullable flag and a label, and Items exposes the child item views as a read-only list. Two
 * derived properties are built on top: TemporaryMeadowIndicatorText formats yield against
 * objective, and TemporaryMeadowIndicatorBackgroundColor picks red or green from the yield, its
 * objective, its minimum and IsMeadowYieldPositive. Neither has a descriptor, and both are
 * recomputed from the stored values on every read.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows.Controls;


namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// View for form SuissBilanzSynthesisView entities
    /// </summary>
    public class SuissBilanzSynthesisView : EntityViewBase<SuissBilanzSynthesis>
    {
        /// <summary>
        /// Convenience property - Instance of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView> SuissBilanzSynthesisViewInstance = new EntityInstanceProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView>();
        /// <summary>
        /// Convenience property - Items of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView> ItemsProperty = new EntityListProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, SuissBilanzSynthesisItem, SuissBilanzSynthesisItemView>("Items");
        /// <summary>
        /// Convenience property - To ratio (not rounded value) of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> ToRatioProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("ToRatio");
        /// <summary>
        /// Convenience property - Total fodder consumption of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> TotalFodderConsumptionProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("TotalFodderConsumption");
        /// <summary>
        /// Convenience property - Internal transfer of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> InternalTransferProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("InternalTransfer");
        /// <summary>
        /// Convenience property - N stock manure (without slurry) of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> NStockManureWithoutSlurryProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("NStockManureWithoutSlurry");
        /// <summary>
        /// Convenience property - Nutrient element of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)> NutrientElementProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)>("NutrientElement");
        /// <summary>
        /// Convenience property - Total effluent of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)> TotalEffluentProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)>("TotalEffluent");
        /// <summary>
        /// Convenience property - Total norm crop needs of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)> TotalNormCropNeedsProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)>("TotalNormCropNeeds");
        /// <summary>
        /// Convenience property - Total fertilizer of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)> TotalFertilizerProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)>("TotalFertilizer");
        /// <summary>
        /// Convenience property - Total methanation of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)> TotalMethanationProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, (decimal, decimal)>("TotalMethanation");
        /// <summary>
        /// Convenience property - Low Emission Spreading of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> LowEmissionSpreadingProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("LowEmissionSpreading");
        /// <summary>
        /// Convenience property - N percent of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> NPercentProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("NPercent");
        /// <summary>
        /// Convenience property - P percent of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> PPercentProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("PPercent");
        /// <summary>
        /// Convenience property - Temporary meadow yield of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> TemporaryMeadowYieldProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("TemporaryMeadowYield");
        /// <summary>
        /// Convenience property - Temporary meadow yield objective  of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> TemporaryMeadowYieldObjectiveProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("TemporaryMeadowYieldObjective");
        /// <summary>
        /// Convenience property - Temporary meadow minimum objective of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?> TemporaryMeadowMinimumObjectiveProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, decimal?>("TemporaryMeadowMinimumObjective");
        /// <summary>
        /// Convenience property - Is the meadow yield the positive balanced value? of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, bool?> IsMeadowYieldPositiveProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, bool?>("IsMeadowYieldPositive");
        /// <summary>
        /// Convenience property - Balanced meadow yield text of SuissBilanzSynthesisView
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, string> BalancedMeadowYieldLabelProperty = new EntityValueProperty<SuissBilanzSynthesis, SuissBilanzSynthesisView, string>("BalancedMeadowYieldLabel");

        /// <summary>
        /// Temporary meadow indicator text by current culture (compose TemporaryMeadowYield / TemporaryMeadowYieldObjective)
        /// </summary>
        public string TemporaryMeadowIndicatorText => string.Format(CultureInfo.CurrentCulture, "{0:#####0.00} / {1:#####0.00} {2}", TemporaryMeadowYield ?? 0, TemporaryMeadowYieldObjective ?? 0, ApplicationResources.Instance.GetString("Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.TemporaryMeadowUnitSymbol"));

        /// <summary>
        /// Temporary meadow indicator background color
        /// </summary>
        public Brush TemporaryMeadowIndicatorBackgroundColor => GetTemporaryMeadowIndicatorBackgroundColor();

        /// <summary>
        /// Items of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<SuissBilanzSynthesisItemView> Items
        {
            // Items has no setter, so the list cannot be replaced through this view; it is fetched
            // through ItemsProperty on every read.
            get
            {
                // The list type is written out in full as Lanlavik.Windows.Data.ListView because
                // System.Windows.Controls, also imported here, declares its own ListView, and the
                // short name would not compile as ambiguous.
                return this.GetValue<Lanlavik.Windows.Data.ListView<SuissBilanzSynthesisItemView>>(ItemsProperty);
            }
        }
        /// <summary>
        /// To ratio (not rounded value) of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ToRatio
        {
            // The value comes back exactly as stored, without rounding, so any rounding for
            // display has to be done where it is shown.
            get
            {
                return this.GetValue<decimal?>(ToRatioProperty);
            }
            // Null is accepted and passed to the descriptor unchanged, keeping "no value" distinct
            // from zero.
            set
            {
                this.SetValue<decimal?>(ToRatioProperty, value);
            }
        }
        /// <summary>
        /// Total fodder consumption of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalFodderConsumption
        {
            // As with the other decimal? properties, null here means no value, which the nullable
            // type keeps separate from a stored zero.
            get
            {
                return this.GetValue<decimal?>(TotalFodderConsumptionProperty);
            }
            set
            {
                this.SetValue<decimal?>(TotalFodderConsumptionProperty, value);
            }
        }
        /// <summary>
        /// Internal transfer of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? InternalTransfer
        {
            get
            {
                return this.GetValue<decimal?>(InternalTransferProperty);
            }
            set
            {
                this.SetValue<decimal?>(InternalTransferProperty, value);
            }
        }
        /// <summary>
        /// N stock manure (without slurry) of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NStockManureWithoutSlurry
        {
            get
            {
                return this.GetValue<decimal?>(NStockManureWithoutSlurryProperty);
            }
            set
            {
                this.SetValue<decimal?>(NStockManureWithoutSlurryProperty, value);
            }
        }
        /// <summary>
        /// Nutrient element of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public (decimal, decimal) NutrientElement
        {
            // The pair's elements are unnamed, so readers reach them as Item1 and Item2 and must
            // agree with whoever wrote the pair on which element is which.
            get
            {
                return this.GetValue<(decimal, decimal)>(NutrientElementProperty);
            }
            // A value tuple returned by a property cannot have one element assigned in place, so
            // changing either number means building a new pair and setting it here whole.
            set
            {
                this.SetValue<(decimal, decimal)>(NutrientElementProperty, value);
            }
        }
        /// <summary>
        /// Total effluent of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public (decimal, decimal) TotalEffluent
        {
            // This has the same unnamed decimal-pair shape as NutrientElement, so the same
            // element-order agreement between writer and reader applies.
            get
            {
                return this.GetValue<(decimal, decimal)>(TotalEffluentProperty);
            }
            set
            {
                this.SetValue<(decimal, decimal)>(TotalEffluentProperty, value);
            }
        }
        /// <summary>
        /// Total norm crop needs of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public (decimal, decimal) TotalNormCropNeeds
        {
            get
            {
                return this.GetValue<(decimal, decimal)>(TotalNormCropNeedsProperty);
            }
            set
            {
                this.SetValue<(decimal, decimal)>(TotalNormCropNeedsProperty, value);
            }
        }
        /// <summary>
        /// Total fertilizer of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public (decimal, decimal) TotalFertilizer
        {
            get
            {
                return this.GetValue<(decimal, decimal)>(TotalFertilizerProperty);
            }
            set
            {
                this.SetValue<(decimal, decimal)>(TotalFertilizerProperty, value);
            }
        }
        /// <summary>
        /// Total methanation of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public (decimal, decimal) TotalMethanation
        {
            get
            {
                return this.GetValue<(decimal, decimal)>(TotalMethanationProperty);
            }
            set
            {
                this.SetValue<(decimal, decimal)>(TotalMethanationProperty, value);
            }
        }
        /// <summary>
        /// Low Emission Spreading of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? LowEmissionSpreading
        {
            get
            {
                return this.GetValue<decimal?>(LowEmissionSpreadingProperty);
            }
            set
            {
                this.SetValue<decimal?>(LowEmissionSpreadingProperty, value);
            }
        }
        /// <summary>
        /// N percent of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NPercent
        {
            // The setter passes any decimal through unchanged, so nothing here enforces a scale or
            // a range for this percentage.
            get
            {
                return this.GetValue<decimal?>(NPercentProperty);
            }
            set
            {
                this.SetValue<decimal?>(NPercentProperty, value);
            }
        }
        /// <summary>
        /// P percent of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PPercent
        {
            get
            {
                return this.GetValue<decimal?>(PPercentProperty);
            }
            set
            {
                this.SetValue<decimal?>(PPercentProperty, value);
            }
        }
        /// <summary>
        /// Temporary meadow yield of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TemporaryMeadowYield
        {
            // TemporaryMeadowYield feeds both derived indicator properties. When it is null, the
            // text shows 0.00 for it, but the background turns red.
            get
            {
                return this.GetValue<decimal?>(TemporaryMeadowYieldProperty);
            }
            // Neither derived property caches its result, so a new yield shows up in
            // TemporaryMeadowIndicatorText and TemporaryMeadowIndicatorBackgroundColor on their
            // next read.
            set
            {
                this.SetValue<decimal?>(TemporaryMeadowYieldProperty, value);
            }
        }
        /// <summary>
        /// Temporary meadow yield objective  of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TemporaryMeadowYieldObjective
        {
            // This value is both the inclusive upper bound of the green range and the right-hand
            // number in the indicator text.
            get
            {
                return this.GetValue<decimal?>(TemporaryMeadowYieldObjectiveProperty);
            }
            // A null objective appears as 0.00 in the text, and through the lifted comparison in
            // the colour check it forces the background to red.
            set
            {
                this.SetValue<decimal?>(TemporaryMeadowYieldObjectiveProperty, value);
            }
        }
        /// <summary>
        /// Temporary meadow minimum objective of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TemporaryMeadowMinimumObjective
        {
            // This is the inclusive lower bound of the green range. It appears in no text and is
            // read only by the colour check.
            get
            {
                return this.GetValue<decimal?>(TemporaryMeadowMinimumObjectiveProperty);
            }
            // If the minimum is set above the objective, no yield can pass both bounds, so the
            // background stays red whatever the yield is.
            set
            {
                this.SetValue<decimal?>(TemporaryMeadowMinimumObjectiveProperty, value);
            }
        }
        /// <summary>
        /// Is the meadow yield the positive balanced value? of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsMeadowYieldPositive
        {
            // The flag has three states. True forces the red background before any range check,
            // while false and null both fall through to the range check.
            get
            {
                return this.GetValue<bool?>(IsMeadowYieldPositiveProperty);
            }
            set
            {
                this.SetValue<bool?>(IsMeadowYieldPositiveProperty, value);
            }
        }
        /// <summary>
        /// Balanced meadow yield text of the view
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string BalancedMeadowYieldLabel
        {
            // The label is stored text only; neither derived indicator property reads it.
            get
            {
                return this.GetValue<string>(BalancedMeadowYieldLabelProperty);
            }
            set
            {
                this.SetValue<string>(BalancedMeadowYieldLabelProperty, value);
            }
        }

        /// <summary>
        /// Gets the temporary meadow indicator background color
        /// </summary>
        private Brush GetTemporaryMeadowIndicatorBackgroundColor()
        {
            // The null test comes first so that the cast to bool cannot throw on a null flag; only
            // an explicit true takes this branch.
            if ((IsMeadowYieldPositive != null) && (bool)IsMeadowYieldPositive)
            {
                // This branch overrides the range check below: with the flag true, a yield lying
                // inside its bounds still shows red.
                return new SolidColorBrush(Colors.DarkRed);
            }

            // Lifted comparisons on decimal? return false when either side is null, so the
            // negations send any missing yield, objective or minimum to red. Example: yield 8,
            // minimum 5, objective 10 gives 8 <= 10 and 8 >= 5, both true, so neither negation
            // holds and control reaches green. Yield 12 fails the first test and yield 3 fails the
            // second, and both give red.
            if (!(TemporaryMeadowYield <= TemporaryMeadowYieldObjective) || !(TemporaryMeadowYield >= TemporaryMeadowMinimumObjective))
            {
                // Both bounds are inclusive: a yield exactly equal to the objective or to the
                // minimum passes both tests and does not reach this line.
                return new SolidColorBrush(Colors.DarkRed);
            }

            // Control reaches green only when the flag is not true, all three values are present
            // and minimum <= yield <= objective. Every call creates a new brush instance, on the
            // green path and on both red paths.
            return new SolidColorBrush(Colors.DarkGreen);
        }
    }
}
