namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Entity view over the result of the K (K2O) element on a fertilizing plot (<see cref="FertiPlotKResult"/>).</summary>
    public class FertiPlotKResultView : FertiPlotResultView<FertiPlotKResult>
    {
        #region Descriptions
        /// <summary>Definition of the FertiPlotKResultViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotKResult, FertiPlotKResultView> FertiPlotKResultViewInstance = new EntityInstanceProperty<FertiPlotKResult, FertiPlotKResultView>();

        /// <summary>Definition of the <see cref="CropMajorFertiContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> CropMajorFertiContentProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("CropMajorFertiContent");

        /// <summary>Definition of the <see cref="EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> EMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("EMC");

        /// <summary>Definition of the <see cref="PreviousResiduesOffset" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> PreviousResiduesOffsetProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("PreviousResiduesOffset");

        /// <summary>Definition of the <see cref="MinTotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> MinTotalDoseProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("MinTotalDose");

        /// <summary>Definition of the <see cref="MaxTotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> MaxTotalDoseProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("MaxTotalDose");

        /// <summary>Definition of the <see cref="TotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> TotalDoseProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("TotalDose");

        /// <summary>Definition of the <see cref="PreviousPostponement" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> PreviousPostponementProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("PreviousPostponement");

        /// <summary>Definition of the <see cref="CropSkipThresoldContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> CropSkipThresoldContentProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("CropSkipThresoldContent");

        /// <summary>Definition of the <see cref="ReinforcementTreshContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> ReinforcementTreshContentProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("ReinforcementTreshContent");

        /// <summary>Definition of the <see cref="MainOffset" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> MainOffsetProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("MainOffset");

        /// <summary>Definition of the <see cref="CropRequirement" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> CropRequirementProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("CropRequirement");

        /// <summary>Definition of the <see cref="YearsWithoutK2OIntake" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> YearsWithoutK2OIntakeProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("YearsWithoutK2OIntake");

        /// <summary>Definition of the <see cref="LessThanReinfTreshContentEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> LessThanReinfTreshContentEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("LessThanReinfTreshContentEMC");

        /// <summary>Definition of the <see cref="BetwReinfAndImpassMinus10EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> BetwReinfAndImpassMinus10EMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("BetwReinfAndImpassMinus10EMC");

        /// <summary>Definition of the <see cref="BetwImpassMinus10AndImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> BetwImpassMinus10AndImpassEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("BetwImpassMinus10AndImpassEMC");

        /// <summary>Definition of the <see cref="BetwImpassAndImpassAnd10EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> BetwImpassAndImpassAnd10EMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("BetwImpassAndImpassAnd10EMC");

        /// <summary>Definition of the <see cref="BetwImpassAnd10And2xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> BetwImpassAnd10And2xImpassEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("BetwImpassAnd10And2xImpassEMC");

        /// <summary>Definition of the <see cref="Betw2xImpassAnd3xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> Betw2xImpassAnd3xImpassEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("Betw2xImpassAnd3xImpassEMC");

        /// <summary>Definition of the <see cref="GreaterMaxSoilContentEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> GreaterMaxSoilContentEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("GreaterMaxSoilContentEMC");

        /// <summary>Definition of the <see cref="Greater3xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> Greater3xImpassEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("Greater3xImpassEMC");

        /// <summary>Definition of the <see cref="NullEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?> NullEMCProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, decimal?>("NullEMC");

        /// <summary>Definition of the <see cref="IsCropNeedsKindFixed" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, bool?> IsCropNeedsKindFixedProperty = new EntityValueProperty<FertiPlotKResult, FertiPlotKResultView, bool?>("IsCropNeedsKindFixed");
        #endregion

        #region Properties
        /// <summary>Gets or sets the value of the CropMajorFertiContent property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropMajorFertiContent
        {
            get
            {
                return GetValue(CropMajorFertiContentProperty);
            }

            set
            {
                SetValue(CropMajorFertiContentProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the EMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EMC
        {
            get
            {
                return GetValue(EMCProperty);
            }

            set
            {
                SetValue(EMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the PreviousResiduesOffset property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousResiduesOffset
        {
            get
            {
                return GetValue(PreviousResiduesOffsetProperty);
            }

            set
            {
                SetValue(PreviousResiduesOffsetProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the MinTotalDose property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MinTotalDose
        {
            get
            {
                return GetValue(MinTotalDoseProperty);
            }

            set
            {
                SetValue(MinTotalDoseProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the MaxTotalDose property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxTotalDose
        {
            get
            {
                return GetValue(MaxTotalDoseProperty);
            }

            set
            {
                SetValue(MaxTotalDoseProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the TotalDose property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalDose
        {
            get
            {
                return GetValue(TotalDoseProperty);
            }

            set
            {
                SetValue(TotalDoseProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the PreviousPostponement property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousPostponement
        {
            get
            {
                return GetValue(PreviousPostponementProperty);
            }

            set
            {
                SetValue(PreviousPostponementProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the CropSkipThresoldContent property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropSkipThresoldContent
        {
            get
            {
                return GetValue(CropSkipThresoldContentProperty);
            }

            set
            {
                SetValue(CropSkipThresoldContentProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the ReinforcementTreshContent property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ReinforcementTreshContent
        {
            get
            {
                return GetValue(ReinforcementTreshContentProperty);
            }

            set
            {
                SetValue(ReinforcementTreshContentProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the MainOffset property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MainOffset
        {
            get
            {
                return GetValue(MainOffsetProperty);
            }

            set
            {
                SetValue(MainOffsetProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the CropRequirement property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropRequirement
        {
            get
            {
                return GetValue(CropRequirementProperty);
            }

            set
            {
                SetValue(CropRequirementProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the YearsWithoutK2OIntake property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? YearsWithoutK2OIntake
        {
            get
            {
                return GetValue(YearsWithoutK2OIntakeProperty);
            }

            set
            {
                SetValue(YearsWithoutK2OIntakeProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the LessThanReinfTreshContentEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? LessThanReinfTreshContentEMC
        {
            get
            {
                return GetValue(LessThanReinfTreshContentEMCProperty);
            }

            set
            {
                SetValue(LessThanReinfTreshContentEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the BetwReinfAndImpassMinus10EMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? BetwReinfAndImpassMinus10EMC
        {
            get
            {
                return GetValue(BetwReinfAndImpassMinus10EMCProperty);
            }

            set
            {
                SetValue(BetwReinfAndImpassMinus10EMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the BetwImpassMinus10AndImpassEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? BetwImpassMinus10AndImpassEMC
        {
            get
            {
                return GetValue(BetwImpassMinus10AndImpassEMCProperty);
            }

            set
            {
                SetValue(BetwImpassMinus10AndImpassEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the BetwImpassAndImpassAnd10EMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? BetwImpassAndImpassAnd10EMC
        {
            get
            {
                return GetValue(BetwImpassAndImpassAnd10EMCProperty);
            }

            set
            {
                SetValue(BetwImpassAndImpassAnd10EMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the BetwImpassAnd10And2xImpassEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? BetwImpassAnd10And2xImpassEMC
        {
            get
            {
                return GetValue(BetwImpassAnd10And2xImpassEMCProperty);
            }

            set
            {
                SetValue(BetwImpassAnd10And2xImpassEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Betw2xImpassAnd3xImpassEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Betw2xImpassAnd3xImpassEMC
        {
            get
            {
                return GetValue(Betw2xImpassAnd3xImpassEMCProperty);
            }

            set
            {
                SetValue(Betw2xImpassAnd3xImpassEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the GreaterMaxSoilContentEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? GreaterMaxSoilContentEMC
        {
            get
            {
                return GetValue(GreaterMaxSoilContentEMCProperty);
            }

            set
            {
                SetValue(GreaterMaxSoilContentEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Greater3xImpassEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Greater3xImpassEMC
        {
            get
            {
                return GetValue(Greater3xImpassEMCProperty);
            }

            set
            {
                SetValue(Greater3xImpassEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the NullEMC property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NullEMC
        {
            get
            {
                return GetValue(NullEMCProperty);
            }

            set
            {
                SetValue(NullEMCProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the IsCropNeedsKindFixed property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsCropNeedsKindFixed
        {
            get
            {
                return GetValue(IsCropNeedsKindFixedProperty);
            }

            set
            {
                SetValue(IsCropNeedsKindFixedProperty, value);
            }
        }
        #endregion

        /// <summary>Opens an edit of the result when none is open (the module edits it within the plot's edit).</summary>
        public void CustomBeginEdit()
        {
            if (!this.IsEditing)
            {
                BeginEdit();
            }
        }

        /// <summary>The right on the inclusive dose before the crop's intakes: read-write under a main formula of inclusive
        /// dose, none otherwise.</summary>
        [Lanlavik.Data.DependOn("MainFormulaCode")]
        public Lanlavik.Rights.RightType InclusiveDoseBeforeIntakeCropRightType
        {
            get
            {
                return Lanlavik.PV.Core.Fertilizing.FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode)
                    ? Lanlavik.Rights.RightType.IsReadWrite
                    : Lanlavik.Rights.RightType.None;
            }
        }
    }
}
