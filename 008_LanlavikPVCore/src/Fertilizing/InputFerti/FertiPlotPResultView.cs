namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Entity view over the result of the P (P2O5) element on a fertilizing plot (<see cref="FertiPlotPResult"/>).</summary>
    public class FertiPlotPResultView : FertiPlotResultView<FertiPlotPResult>
    {
        #region Descriptions
        /// <summary>Definition of the FertiPlotPResultViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotPResult, FertiPlotPResultView> FertiPlotPResultViewInstance = new EntityInstanceProperty<FertiPlotPResult, FertiPlotPResultView>();

        /// <summary>Definition of the <see cref="CropRequirement" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> CropRequirementProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("CropRequirement");

        /// <summary>Definition of the <see cref="YearsWithoutP2O5Intake" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> YearsWithoutP2O5IntakeProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("YearsWithoutP2O5Intake");

        /// <summary>Definition of the <see cref="LessThanReinfTreshContentEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> LessThanReinfTreshContentEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("LessThanReinfTreshContentEMC");

        /// <summary>Definition of the <see cref="BetwReinfAndImpassMinus10EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> BetwReinfAndImpassMinus10EMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("BetwReinfAndImpassMinus10EMC");

        /// <summary>Definition of the <see cref="BetwImpassMinus10AndImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> BetwImpassMinus10AndImpassEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("BetwImpassMinus10AndImpassEMC");

        /// <summary>Definition of the <see cref="BetwImpassAndImpassAnd10EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> BetwImpassAndImpassAnd10EMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("BetwImpassAndImpassAnd10EMC");

        /// <summary>Definition of the <see cref="BetwImpassAnd10And2xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> BetwImpassAnd10And2xImpassEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("BetwImpassAnd10And2xImpassEMC");

        /// <summary>Definition of the <see cref="Betw2xImpassAnd3xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> Betw2xImpassAnd3xImpassEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("Betw2xImpassAnd3xImpassEMC");

        /// <summary>Definition of the <see cref="GreaterMaxSoilContentEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> GreaterMaxSoilContentEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("GreaterMaxSoilContentEMC");

        /// <summary>Definition of the <see cref="Greater3xImpassEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> Greater3xImpassEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("Greater3xImpassEMC");

        /// <summary>Definition of the <see cref="NullEMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> NullEMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("NullEMC");

        /// <summary>Definition of the <see cref="CropMajorFertiContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> CropMajorFertiContentProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("CropMajorFertiContent");

        /// <summary>Definition of the <see cref="EMC" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> EMCProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("EMC");

        /// <summary>Definition of the <see cref="PreviousResiduesOffset" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> PreviousResiduesOffsetProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("PreviousResiduesOffset");

        /// <summary>Definition of the <see cref="MinTotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> MinTotalDoseProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("MinTotalDose");

        /// <summary>Definition of the <see cref="MaxTotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> MaxTotalDoseProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("MaxTotalDose");

        /// <summary>Definition of the <see cref="TotalDose" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> TotalDoseProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("TotalDose");

        /// <summary>Definition of the <see cref="PreviousPostponement" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> PreviousPostponementProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("PreviousPostponement");

        /// <summary>Definition of the <see cref="CropSkipThresoldContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> CropSkipThresoldContentProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("CropSkipThresoldContent");

        /// <summary>Definition of the <see cref="ReinforcementTreshContent" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> ReinforcementTreshContentProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("ReinforcementTreshContent");

        /// <summary>Definition of the <see cref="MainOffset" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> MainOffsetProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("MainOffset");

        /// <summary>Definition of the <see cref="IrrigationIntakes" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?> IrrigationIntakesProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, decimal?>("IrrigationIntakes");

        /// <summary>Definition of the <see cref="IsCropNeedsKindFixed" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, bool?> IsCropNeedsKindFixedProperty = new EntityValueProperty<FertiPlotPResult, FertiPlotPResultView, bool?>("IsCropNeedsKindFixed");
        #endregion

        #region Properties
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

        /// <summary>Gets or sets the value of the YearsWithoutP2O5Intake property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? YearsWithoutP2O5Intake
        {
            get
            {
                return GetValue(YearsWithoutP2O5IntakeProperty);
            }

            set
            {
                SetValue(YearsWithoutP2O5IntakeProperty, value);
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

        /// <summary>Gets or sets the value of the IrrigationIntakes property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? IrrigationIntakes
        {
            get
            {
                return GetValue(IrrigationIntakesProperty);
            }

            set
            {
                SetValue(IrrigationIntakesProperty, value);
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
