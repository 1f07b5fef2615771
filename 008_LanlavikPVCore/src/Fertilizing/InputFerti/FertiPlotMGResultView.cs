using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Vue des données du résultat de calcul par parcelle
    /// </summary>
    public class FertiPlotMGResultView : FertiPlotResultView<FertiPlotMGResult>
    {
        /// <summary>
        /// Type de droit pour les fournitures
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType SuppliesRightType
        {
            get
            {
                return FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode)
                           ? RightType.ReadOnly
                           : RightType.Write;
            }
        }

        /// <summary>
        /// Type de droit pour Arvalis
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType ArvalisRightType
        {
            get
            {
                return FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode)
                           ? RightType.ReadOnly
                           : RightType.Write;
            }
        }

        /// <summary>
        /// Type de droit pour la dose inclusive du bilan
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType InclusiveDoseBeforeIntakeCropRightType
        {
            get
            {
                return FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode)
                           ? RightType.Write
                           : RightType.Compute;
            }
        }

        /// <summary>
        /// Type de droit pour les informations de la dose inclusie
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType InclusiveDoseBeforeIntakeCropInfoRightType
        {
            get
            {
                return FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode)
                           ? RightType.ReadOnly
                           : RightType.Write;
            }
        }

        /// <summary>
        /// Besoins
        /// </summary>
        [DependOn("MainFormulaCode")]
        [DependOn("TotalDose")]
        [DependOn("InclusiveDoseBeforeIntakeCrop")]
        public decimal Needs
        {
            get
            {
                decimal needs = 0;

                // Si c'est fixé ET que calcul normal : on prend en compte la dose fixée
                if (TotalDose != null && MainFormulaCode == FertiMainFormulaCode.F_X_MG)
                {
                    needs += TotalDose.Value;
                }

                    // Sinon si on est sur le principe inclusif.
                else if (InclusiveDoseBeforeIntakeCrop != null && InclusiveDoseBeforeIntakeCropRightType == RightType.Write)
                {
                    needs += InclusiveDoseBeforeIntakeCrop.Value;
                }

                return Math.Round(Math.RoundKind.Default, needs, 0);
            }
        }

        /// <summary>
        /// Fournitures
        /// </summary>
        [DependOn("PreviousPostponement")]
        public decimal Supplies { get { return PreviousPostponement ?? 0; } }

        /// <summary>
        /// Apport utilisable
        /// </summary>
        [DependOn("OrganicIntakeDose")]
        [DependOn("MineralIntakeDose")]
        public decimal OrganicAndMineralIntakeDose
        {
            get
            {
                return (OrganicIntakeDose ?? 0) + (MineralIntakeDose ?? 0);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropMajorFertiContent
        {
            get { return GetValue<decimal?>(CropMajorFertiContentProperty); }
            set { SetValue<decimal?>(CropMajorFertiContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MainOffset
        {
            get { return GetValue<decimal?>(MainOffsetProperty); }
            set { SetValue<decimal?>(MainOffsetProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EMC
        {
            get { return GetValue<decimal?>(EMCProperty); }
            set { SetValue<decimal?>(EMCProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousResiduesOffset
        {
            get { return GetValue<decimal?>(PreviousResiduesOffsetProperty); }
            set { SetValue<decimal?>(PreviousResiduesOffsetProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MinTotalDose
        {
            get { return GetValue<decimal?>(MinTotalDoseProperty); }
            set { SetValue<decimal?>(MinTotalDoseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxTotalDose
        {
            get { return GetValue<decimal?>(MaxTotalDoseProperty); }
            set { SetValue<decimal?>(MaxTotalDoseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousPostponement
        {
            get { return GetValue<decimal?>(PreviousPostponementProperty); }
            set { SetValue<decimal?>(PreviousPostponementProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalDose
        {
            get { return GetValue<decimal?>(TotalDoseProperty); }
            set { SetValue<decimal?>(TotalDoseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropRequirement
        {
            get { return GetValue<decimal?>(CropRequirementProperty); }
            set { SetValue<decimal?>(CropRequirementProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ReinforcementTreshContentReq1
        {
            get { return GetValue<decimal?>(ReinforcementTreshContentReq1Property); }
            set { SetValue<decimal?>(ReinforcementTreshContentReq1Property, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ReinforcementTreshContentReq2
        {
            get { return GetValue<decimal?>(ReinforcementTreshContentReq2Property); }
            set { SetValue<decimal?>(ReinforcementTreshContentReq2Property, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SkipThresholdRequirement1
        {
            get { return GetValue<decimal?>(SkipThresholdRequirement1Property); }
            set { SetValue<decimal?>(SkipThresholdRequirement1Property, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SkipThresholdRequirement2
        {
            get { return GetValue<decimal?>(SkipThresholdRequirement2Property); }
            set { SetValue<decimal?>(SkipThresholdRequirement2Property, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TheoricDoseBeforeIntake
        {
            get { return GetValue<decimal?>(TheoricDoseBeforeIntakeProperty); }
            set { SetValue<decimal?>(TheoricDoseBeforeIntakeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotMGResult, FertiPlotMGResultView> FertiPlotMGResultViewInstance =
            new EntityInstanceProperty<FertiPlotMGResult, FertiPlotMGResultView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> CropMajorFertiContentProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("CropMajorFertiContent");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> MainOffsetProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("MainOffset");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> EMCProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("EMC");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> PreviousResiduesOffsetProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("PreviousResiduesOffset");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> MinTotalDoseProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("MinTotalDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> MaxTotalDoseProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("MaxTotalDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> PreviousPostponementProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("PreviousPostponement");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> TotalDoseProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("TotalDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> CropRequirementProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("CropRequirement");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> ReinforcementTreshContentReq1Property =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("ReinforcementTreshContentReq1");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> ReinforcementTreshContentReq2Property =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("ReinforcementTreshContentReq2");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> SkipThresholdRequirement1Property =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("SkipThresholdRequirement1");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> SkipThresholdRequirement2Property =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("SkipThresholdRequirement2");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?> TheoricDoseBeforeIntakeProperty =
            new EntityValueProperty<FertiPlotMGResult, FertiPlotMGResultView, decimal?>("TheoricDoseBeforeIntake");
    }
}
