using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public class FertiPlotSResultView : FertiPlotResultView<FertiPlotSResult>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotSResult, FertiPlotSResultView> FertiPlotSResultViewInstance = new EntityInstanceProperty<FertiPlotSResult, FertiPlotSResultView>();
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> PreviousPostponementProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("PreviousPostponement");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> PreviousPostponement
        {
            get {
                return this.GetValue(PreviousPostponementProperty);
            }
            set {
                this.SetValue(PreviousPostponementProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> TotalDoseProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("TotalDose");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> TotalDose
        {
            get {
                return this.GetValue(TotalDoseProperty);
            }
            set {
                this.SetValue(TotalDoseProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> CropRequirementProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("CropRequirement");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> CropRequirement
        {
            get {
                return this.GetValue(CropRequirementProperty);
            }
            set {
                this.SetValue(CropRequirementProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> LessThanReinfTreshContentEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("LessThanReinfTreshContentEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> LessThanReinfTreshContentEMC
        {
            get {
                return this.GetValue(LessThanReinfTreshContentEMCProperty);
            }
            set {
                this.SetValue(LessThanReinfTreshContentEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> BetwReinfAndImpassMinus10EMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("BetwReinfAndImpassMinus10EMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> BetwReinfAndImpassMinus10EMC
        {
            get {
                return this.GetValue(BetwReinfAndImpassMinus10EMCProperty);
            }
            set {
                this.SetValue(BetwReinfAndImpassMinus10EMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> BetwImpassMinus10AndImpassEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("BetwImpassMinus10AndImpassEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> BetwImpassMinus10AndImpassEMC
        {
            get {
                return this.GetValue(BetwImpassMinus10AndImpassEMCProperty);
            }
            set {
                this.SetValue(BetwImpassMinus10AndImpassEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> BetwImpassAndImpassAnd10EMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("BetwImpassAndImpassAnd10EMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> BetwImpassAndImpassAnd10EMC
        {
            get {
                return this.GetValue(BetwImpassAndImpassAnd10EMCProperty);
            }
            set {
                this.SetValue(BetwImpassAndImpassAnd10EMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> BetwImpassAnd10And2xImpassEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("BetwImpassAnd10And2xImpassEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> BetwImpassAnd10And2xImpassEMC
        {
            get {
                return this.GetValue(BetwImpassAnd10And2xImpassEMCProperty);
            }
            set {
                this.SetValue(BetwImpassAnd10And2xImpassEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> Betw2xImpassAnd3xImpassEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("Betw2xImpassAnd3xImpassEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> Betw2xImpassAnd3xImpassEMC
        {
            get {
                return this.GetValue(Betw2xImpassAnd3xImpassEMCProperty);
            }
            set {
                this.SetValue(Betw2xImpassAnd3xImpassEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> GreaterMaxSoilContentEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("GreaterMaxSoilContentEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> GreaterMaxSoilContentEMC
        {
            get {
                return this.GetValue(GreaterMaxSoilContentEMCProperty);
            }
            set {
                this.SetValue(GreaterMaxSoilContentEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> Greater3xImpassEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("Greater3xImpassEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> Greater3xImpassEMC
        {
            get {
                return this.GetValue(Greater3xImpassEMCProperty);
            }
            set {
                this.SetValue(Greater3xImpassEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> NullEMCProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("NullEMC");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> NullEMC
        {
            get {
                return this.GetValue(NullEMCProperty);
            }
            set {
                this.SetValue(NullEMCProperty, value);
            }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>> TheoricDoseBeforeIntakeProperty = new EntityValueProperty<FertiPlotSResult, FertiPlotSResultView, Nullable<Decimal>>("TheoricDoseBeforeIntake");
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> TheoricDoseBeforeIntake
        {
            get {
                return this.GetValue(TheoricDoseBeforeIntakeProperty);
            }
            set {
                this.SetValue(TheoricDoseBeforeIntakeProperty, value);
            }
        }
        
        /// <summary>Gets the arvalis right type.</summary>
        /// <value>The arvalis right type.</value>
        [DependOn("MainFormulaCode")]
        public RightType ArvalisRightType
        {
            get
            {
                return (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                           ? RightType.Visualization
                           : RightType.Hidden;
            }
        }
        
        /// <summary>Gets the inclusive dose before intake crop right type.</summary>
        /// <value>The inclusive dose before intake crop right type.</value>
        [DependOn("MainFormulaCode")]
        public RightType InclusiveDoseBeforeIntakeCropRightType
        {
            get
            {
                return (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                           ? RightType.Hidden
                           : RightType.ReadOnly;
            }
        }
        
        /// <summary>Gets the inclusive dose before intake crop information right type.</summary>
        /// <value>The inclusive dose before intake crop information right type.</value>
        [DependOn("MainFormulaCode")]
        public RightType InclusiveDoseBeforeIntakeCropInfoRightType
        {
            get
            {
                return (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                           ? RightType.Visualization
                           : RightType.Hidden;
            }
        }
        
        /// <summary>Gets the needs in FertiPlotS result.</summary>
        /// <value>The needs.</value>
        [DependOn("MainFormulaCode")]
        [DependOn("TotalDose")]
        [DependOn("InclusiveDoseBeforeIntakeCrop")]
        public Decimal Needs
        {
            get
            {
                var vNeeds = default(Decimal);
            
                if(InclusiveDoseBeforeIntakeCrop.HasValue)
                    vNeeds += InclusiveDoseBeforeIntakeCrop.Value;
            
                return Math.Round(Math.RoundKind.Round, vNeeds, 0);
            }
        }
        
        /// <summary>Gets the supplies.</summary>
        /// <returns>The supplies.</returns>
        [DependOn("PreviousPostponement")]
        public Decimal Supplies
        {
            get { return PreviousPostponement ?? 0; }
        }
        
        /// <summary>Gets the organic and mineral intake dose.</summary>
        /// <returns>Returns the organic and mineral intake dose.</returns>
        [DependOn("OrganicIntakeDose")]
        [DependOn("MineralIntakeDose")]
        public Decimal OrganicAndMineralIntakeDose
        {
            get { return (OrganicIntakeDose ?? 0) + (MineralIntakeDose ?? 0); }
        }
        public FertiPlotSResultView()
        {
        }
    }
}
