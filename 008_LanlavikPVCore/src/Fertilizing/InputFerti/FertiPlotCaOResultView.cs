/*
 * Extends the CaO plot result view with two stored values, the recommended dose and the liming
 * kind. It also adds values derived from the inherited formula code and dose properties. The
 * stored values are read and written through the static property descriptors declared at the top,
 * each created with the matching property name. The derived members are computed on every read,
 * and their DependOn attributes name the properties they are computed from. Four members map
 * MainFormulaCode to a RightType, and one of these is passed into the needs calculation.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    using System;
    
    
    /// <summary>
    /// Description of FertiPlotCaOResultView.
    /// </summary>
    public class FertiPlotCaOResultView : Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotResultView<Lanlavik.PV.Common.Fertilizing.FertiPlotCaOResult>
    {
        /// <summary>
        /// Identifies <see cref="InputPropertyDescriptor{TBusinessEntity, TEntityView}.EntityInstance"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotCaOResult, FertiPlotCaOResultView> FertiPlotCaOResultViewInstance = new EntityInstanceProperty<FertiPlotCaOResult, FertiPlotCaOResultView>();
        
        /// <summary>
        /// Identifies <see cref="RecommendedDose"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotCaOResult, FertiPlotCaOResultView, System.Nullable<decimal>> RecommendedDoseProperty = new EntityValueProperty<FertiPlotCaOResult, FertiPlotCaOResultView, System.Nullable<decimal>>("RecommendedDose");
        
        /// <summary>
        /// Identifies <see cref="LimingKind"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotCaOResult, FertiPlotCaOResultView, System.Nullable<LimingKind>> LimingKindProperty = new EntityValueProperty<FertiPlotCaOResult, FertiPlotCaOResultView, System.Nullable<LimingKind>>("LimingKind");

        /// <summary>
        /// CaOFertilizingRule.CalcNeeds receives the entity being edited plus
        /// InclusiveDoseBeforeIntakeCropRightType rather than the raw formula code. The calculation
        /// therefore gets ReadOnly for an inclusive-dose main formula and NoAccess otherwise.
        /// </summary>
        [DependOn(nameof(MainFormulaCode))]
        [DependOn(nameof(DoseBeforeIntake))]
        [DependOn(nameof(InclusiveDoseBeforeIntakeCrop))]
        public decimal Needs
        {
            get {
                return CaOFertilizingRule.CalcNeeds(this.UpdatingEntity, InclusiveDoseBeforeIntakeCropRightType);
            }
        }

        [DependOn(nameof(OrganicIntakeDose))]
        [DependOn(nameof(MineralIntakeDose))]
        public decimal OrganicAndMineralIntakeDose
        {
            // A missing dose counts as zero: organic null and mineral 2.5 gives 2.5, and both null
            // gives 0, so this sum is never null.
            get {
                return OrganicIntakeDose.GetValueOrDefault() 
                     + MineralIntakeDose.GetValueOrDefault();
            }
        }

        /// <summary>
        /// ReadOnly when the main formula is an inclusive-dose formula, otherwise NoAccess; this is
        /// also the value handed to CalcNeeds in Needs.
        /// </summary>
        [DependOn(nameof(MainFormulaCode))]
        public RightType InclusiveDoseBeforeIntakeCropRightType
        {
            get
            {
                if (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                {
                    return RightType.ReadOnly;
                }
                return RightType.NoAccess;
            }
        }

        /// <summary>
        /// All for an inclusive-dose main formula and ReadOnly otherwise.
        /// InclusiveDoseBeforeIntakeCropInfoRightType below repeats the same rule, so a change to
        /// the condition here is not picked up there.
        /// </summary>
        [DependOn(nameof(MainFormulaCode))]
        public RightType ArvalisRightType
        {
            get
            {
                if (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                {
                    return RightType.All;
                }
                return RightType.ReadOnly;
            }
        }

        [DependOn(nameof(MainFormulaCode))]
        public RightType InclusiveDoseBeforeIntakeCropInfoRightType
        {
            get
            {
                if (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                {
                    return RightType.All;
                }
                return RightType.ReadOnly;
            }
        }

        [DependOn(nameof(MainFormulaCode))]
        public RightType RoundMessageRightType
        {
            get
            {
                // The null-or-empty check comes first because calling Equals on a null
                // MainFormulaCode would throw. A missing code therefore yields All, and only the
                // F_X_CaO code yields ReadOnly.
                if (!string.IsNullOrEmpty(MainFormulaCode)
                    && MainFormulaCode.Equals(FertiMainFormulaCode.F_X_CaO)
                   )
                {
                    return RightType.ReadOnly;
                }
                return RightType.All;
            }
        }

        /// <summary>
        /// Nullable like its descriptor's value type, so an unset dose reads as null instead of
        /// zero.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> RecommendedDose
        {
            get { return GetValue<System.Nullable<decimal>>(RecommendedDoseProperty); }
            set { SetValue<System.Nullable<decimal>>(RecommendedDoseProperty, value); }
        }

        /// <summary>
        /// Likewise nullable and stored through LimingKindProperty, the descriptor created with the
        /// name "LimingKind".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Lanlavik.PV.Common.Fertilizing.LimingKind> LimingKind
        {
            get { return GetValue<System.Nullable<Lanlavik.PV.Common.Fertilizing.LimingKind>>(LimingKindProperty); }
            set { SetValue<System.Nullable<Lanlavik.PV.Common.Fertilizing.LimingKind>>(LimingKindProperty, value); }
        }
    }
}
