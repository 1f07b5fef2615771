/*
 * Computes a RightType value for each field and tab of the fertilizing plot form, plus a few
 * display strings, as read-only properties of the partial FertiPlotDescriptionView. Most getters
 * compare the main formula code or method code of the N, P, K, MG, CaO and S result objects
 * against fixed FertiMainFormulaCode or FertiMethodCode values and return E or H depending on the
 * match. Others read the residue flags or the soil-analysis data source kind. Several properties
 * build on each other: SoilAnalysisInfoRightType combines two of them, and several soil-analysis
 * sections pass AnalysisEstimatedRightType through. Lookup providers turn crop, species and
 * soil-analysis ids into names or codes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public partial class FertiPlotDescriptionView : EntityViewBase<Lanlavik.PV.Common.Fertilizing.FertiPlotDescription>
    {
        /// <summary>
        /// Yields E only when IsResiduesEstimated is true and H otherwise. The analyzed variant
        /// below uses the same shape with IsResiduesAnalyzed.
        /// </summary>
        [DependOn("RemainsDataSourceKind")]
        public RightType EstimatedRemainsRightType
        {
            get
            {
                if (IsResiduesEstimated)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("RemainsDataSourceKind")]
        public RightType AnalyzedRemainsRightType
        {
            get
            {
                if (IsResiduesAnalyzed)
                    return RightType.E;
                return RightType.H;
            }
        }

        /// <summary>
        /// Inverted compared with its neighbours: only the formula F_X_GBRET_FORFAITAIRE yields H,
        /// and every other N main formula code yields E.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CalculatedRemainsDataSourceRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE)
                    return RightType.H;
                return RightType.E;
            }
        }

        /// <summary>
        /// Walks from the plot's crop to its botanical species and yields E only when every step
        /// resolves and the species code is in the fixed list. Any missing link short-circuits to
        /// H.
        /// </summary>
        [DependOn("CropId")]
        public RightType AnalyzedRemainsWarningRightType
        {
            get
            {
                // A null or empty CropId, or any UnknownMethodCause other than None, ends the
                // check before any lookup is made.
                if (Lanlavik.GuidHelper.IsNullOrEmpty(CropId) || UnknownMethodCause != UnknownMethodCause.None)
                    return RightType.H;
                var crop = LookupCropDataProvider.GetEntity(CropId.Value);
                // The crop may be missing or may carry no species id. Both cases return H here, so
                // the later .Value is only read on an id that has been checked.
                if (crop == null || Lanlavik.GuidHelper.IsNullOrEmpty(crop.FertiBotanicalSpeciesId))
                    return RightType.H;
                var botaniqueSpecies = LookupFertiBotanicalSpeciesDataProvider.GetEntity(crop.FertiBotanicalSpeciesId.Value);
                // The list is rebuilt on every read. Contains compares exact, case-sensitive
                // strings against the species Code, so "SORG" matches but "sorg" does not.
                var BotaniqueSpeciesToMention = new List<string> { "MAISD", "MAISF", "MAISG", "MAISS", "SORG", "TOUR" };
                if (botaniqueSpecies == null || !BotaniqueSpeciesToMention.Contains(botaniqueSpecies.Code))
                    return RightType.H;


                return RightType.E;
            }
        }

        /// <summary>
        /// H only when none of the three residue flags is set. If any one of the analyzed,
        /// calculated or estimated flags is true, the result is E.
        /// </summary>
        [DependOn("RemainsDataSourceKind")]
        public RightType RemainsRightType
        {
            get
            {
                if (!IsResiduesAnalyzed && !IsResiduesCalculated && !IsResiduesEstimated)
                    return RightType.H;
                return RightType.E;
            }
        }

        /// <summary>
        /// E for two N formulas, F_X_NF and F_X_GBRET_LEGINDUST. For F_X_GBRET_LEGINDUST the
        /// explanation text below switches to its own resource key.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType ProposedResiduesValueExplainationRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("RemainsDataSourceKind")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public string ProposedResiduesValueExplaination
        {
            get
            {
                // F_X_GBRET_LEGINDUST gets the GREN-prefixed resource key. Every other formula,
                // F_X_NF included, gets the generic key.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                    return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GRENProposedResiduesValueExplaination");
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.ProposedResiduesValueExplaination");
            }
        }

        /// <summary>
        /// E only for F_X_NF. This is a narrower set than the proposed-residues explanation, which
        /// also accepts F_X_GBRET_LEGINDUST.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType WinterPluviometryRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF)
                    return RightType.E;
                return RightType.H;
            }
        }

        /// <summary>
        /// The rainfall fields split by formula. FieldPluvio, PreviousFieldPluvio and
        /// RemainsBegWinter are E for both F_X_CAUCAPSW and F_X_CAUMSW. The October–April field
        /// belongs to F_X_CAUMSW alone, and the October–February field to F_X_CAUCAPSW alone.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType FieldPluvioRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType FieldOctoberAprilPluvioRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType FieldOctoberFebruaryPluvioRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousFieldPluvioRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                    return RightType.E;
                return RightType.H;
            }
        }

        /// <summary>
        /// Mirror of IsIrrigatedPreviousRightType, which only ever returns E or H. Exactly one of
        /// the two properties is E at any time.
        /// </summary>
        [DependOn("IsIrrigatedPreviousRightType")]
        public RightType PreviousClimaticConditionsRightType
        {
            get
            {
                if (IsIrrigatedPreviousRightType == RightType.E)
                    return RightType.H;
                return RightType.E;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("CityId")]
        public RightType IsIrrigatedPreviousRightType
        {
            get
            {
                // The result comes only from RegionLevel2Code passed to
                // NFertilizingRule.IsOccitanieDprt; the formula code is not read in this getter.
                if (NFertilizingRule.IsOccitanieDprt(RegionLevel2Code))
                    return RightType.E;
                return RightType.H;
            }
        }

        /// <summary>
        /// E only for the formula F_X_PCN.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType MonthlyPluvioRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN)
                    return RightType.E;
                return RightType.H;
            }
        }

        /// <summary>
        /// Chooses the warning text by method code rather than formula code: GBRET_GC gets the GREN
        /// GC key, and every other method gets the generic warning key.
        /// </summary>
        [DependOn("FertiPlotNResult.MethodCode")]
        public string CalculatedResiduesValueMessage
        {
            get
            {
                if (FertiPlotNResult.MethodCode == FertiMethodCode.GBRET_GC)
                    return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GRENGCCalculatedResiduesValueWarning");
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.CalculatedResiduesValueWarning");
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType RemainsBegWinterRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("UnknownMethodCause")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType AnalysisTabRightType
        {
            get
            {
                // Delegates the whole decision to
                // FertiDataAvailableHelper.IsSoilAnalysisDatasAvailable, passing the N and CaO
                // formula codes and the unknown-method cause.
                if (FertiDataAvailableHelper.IsSoilAnalysisDatasAvailable(FertiPlotNResult.MainFormulaCode, FertiPlotCaOResult.MainFormulaCode, UnknownMethodCause))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        public RightType SoilAnalysisDataSourceKindRightType
        {
            get
            {
                // Only the plot entity being updated is checked: an international plot yields H,
                // anything else E. None of the six formula codes is read here.
                if (FertiMethodRule.IsInternationalFertiPlot(base.UpdatingEntity))
                    return RightType.H;
                return RightType.E;
            }
        }

        [DependOn("SoilAnalysisDataSourceKind")]
        public RightType SoilAnalysisRightType
        {
            get
            {
                // E only when the chosen data source kind is SoilAnalysis. An Estimate source, or
                // any other kind, gives H.
                if (SoilAnalysisDataSourceKind == FertiDataSourceKind.SoilAnalysis)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("SoilAnalysisDataSourceKind")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        public RightType SoilAnalysisInfoRightType
        {
            get
            {
                // Both inputs must be E. For example, source kind SoilAnalysis on a
                // non-international plot gives E, while the same source on an international plot
                // gives H because SoilAnalysisDataSourceKindRightType is H.
                if (SoilAnalysisRightType == RightType.E && SoilAnalysisDataSourceKindRightType == RightType.E)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("AnalysisEstimatedRightType")]
        public RightType SoilAnalysisCharacteristicsRightType
        {
            get
            {
                // When any of the five conditions holds, the result follows
                // AnalysisEstimatedRightType: E for an Estimate source and A otherwise. When none
                // holds, the result is H whatever the source.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF || 
                    FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE || 
                    FertiPlotSResult.MainFormulaCode == FertiMainFormulaCode.F_X_S || 
                    FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO || 
                    FertiMethodRule.IsInternationalFertiPlot(base.UpdatingEntity))
                    return AnalysisEstimatedRightType;
                return RightType.H;
            }
        }

        [DependOn("AnalysisEstimatedRightType")]
        public RightType SoilAnalysisContentsRightType
        {
            get
            {
                // Follows AnalysisEstimatedRightType with no formula check, so it is E or A and
                // never H.
                return AnalysisEstimatedRightType;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        [DependOn("AnalysisEstimatedRightType")]
        public RightType SoilAnalysisDescriptionRightType
        {
            get
            {
                // Narrower than the characteristics test: only CaO formula F_X_CaO or an
                // international plot passes AnalysisEstimatedRightType through. An N formula of
                // F_X_NF alone gives H here.
                if (FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO || FertiMethodRule.IsInternationalFertiPlot(base.UpdatingEntity))
                    return AnalysisEstimatedRightType;
                return RightType.H;
            }
        }


        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        [DependOn("AnalysisEstimatedRightType")]
        public RightType SoilAnalysisGranulometryRightType
        {
            get
            {
                // Same five-way test as SoilAnalysisCharacteristicsRightType, so the two
                // properties always return the same value.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF || 
                    FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE || 
                    FertiPlotSResult.MainFormulaCode == FertiMainFormulaCode.F_X_S || 
                    FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO || 
                    FertiMethodRule.IsInternationalFertiPlot(base.UpdatingEntity))
                    return AnalysisEstimatedRightType;
                return RightType.H;
            }
        }

        [DependOn("SoilAnalysisDataSourceKind")]
        public RightType AnalysisEstimatedRightType
        {
            get
            {
                // Base value for the soil-analysis sections. Estimate gives E, and every other
                // source kind, SoilAnalysis included, gives A. This getter never returns H.
                if (SoilAnalysisDataSourceKind == FertiDataSourceKind.Estimate)
                    return RightType.E;
                return RightType.A;
            }
        }

        [DependOn("SoilAnalysisId")]
        public string SoilAnalysisName
        {
            get
            {
                // A null id, or an id the LookupSoilAnalysisDataProvider does not find, gives an
                // empty string. The provider is fetched from the module on each read.
                if (SoilAnalysisId.HasValue)
                {
                    LookupSoilAnalysis soilAnalysis = base.Module.InstanceFor<LookupSoilAnalysisDataProvider>().GetEntity(SoilAnalysisId.Value);
                    if (soilAnalysis != null)
                        return soilAnalysis.Name;
                }
                return string.Empty;
            }
        }

        [DependOn("KnownMethodRightType")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType PreviousFertilizingTabRightType
        {
            get
            {
                // If functions "41" and "42" both exist and both carry H, the result is H before
                // any formula check. If either function is missing or carries another right type,
                // evaluation continues.
                if ((FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.H) &&
                    (FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.H))
                    return RightType.H;

                // Two exact pairings give H: F_X_Autre_F with F_X_Autre_F_Ca, or
                // F_X_Autre_F_Inter_N with F_X_Autre_F_Inter_Ca. A mixed pair such as F_X_Autre_F
                // with F_X_Autre_F_Inter_Ca falls through.
                if ((FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F && FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Ca) ||
                    (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_N && FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_Ca))
                    return RightType.H;
                // Otherwise the result is KnownMethodRightType reduced to E or H: any value other
                // than E, including A, becomes H.
                if (KnownMethodRightType == RightType.E)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType MeadowOrganicIntakeFreqRightType
        {
            get
            {
                // E only for F_X_CAUPrairie. The same formula gives H in
                // PlotFrequencyIntakeOverrideRightType.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousYearsMeadowFarmingModeRightType
        {
            get
            {
                // E only for F_X_GBRET_PRAIRIE.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType PreviousFertilizersRightType
        {
            get
            {
                // H only when N is F_X_Autre_F and CaO is not F_X_CaO. For example, F_X_Autre_F
                // with F_X_CaO gives E.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F && FertiPlotCaOResult.MainFormulaCode != FertiMainFormulaCode.F_X_CaO)
                    return RightType.H;
                return RightType.E;
            }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType PreviousOrganicSupplyNumberRightType
        {
            get
            {
                // FertiPlotNResult is read with ?. here, so a missing N result passes a null
                // method code to the helper instead of raising on the property access.
                if (FertiDataAvailableHelper.IsPreviousOrganicSupplyNumberAvailable(FertiPlotNResult?.MethodCode))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType AntePenultimateDoseRightType
        {
            get
            {
                // E when either the N or the CaO formula code satisfies the same helper test. Both
                // codes go through IsAntePenultimateDoseAvailable.
                if (FertiDataAvailableHelper.IsAntePenultimateDoseAvailable(FertiPlotNResult.MainFormulaCode) ||
                    FertiDataAvailableHelper.IsAntePenultimateDoseAvailable(FertiPlotCaOResult.MainFormulaCode))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType BRETOrganicIntakeFreqRightType
        {
            get
            {
                // The BRET, GBRET and GBRET_GC organic-intake frequency properties each call their
                // own helper with the same null-conditional method code and map true to E.
                if (FertiDataAvailableHelper.IsBRETOrganicIntakeFreqAvailable(FertiPlotNResult?.MethodCode))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType GBRETOrganicIntakeFreqRightType
        {
            get
            {
                if (FertiDataAvailableHelper.IsGBRETOrganicIntakeFreqAvailable(FertiPlotNResult?.MethodCode))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType GBRETGCOrganicIntakeFreqRightType
        {
            get
            {
                if (FertiDataAvailableHelper.IsGBRETGCOrganicIntakeFreqAvailable(FertiPlotNResult?.MethodCode))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType PlotFrequencyIntakeOverrideRightType
        {
            get
            {
                // Order matters here. The pair F_X_Autre_F with F_X_CaO is tested first and yields
                // E, even though F_X_Autre_F alone appears in the H list below; swapping the two
                // checks would turn that pair into H.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F && FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                    return RightType.E;
                // Otherwise the result is H for F_X_Autre_F, F_X_CAUPrairie, or a method code that
                // FertiMethodRule classes as Bret or HNormandie. Everything else falls through to
                // E.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F || 
                    FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie || 
                    FertiMethodRule.IsBretMethod(FertiPlotNResult.MethodCode) || 
                    FertiMethodRule.IsHNormandieMethod(FertiPlotNResult.MethodCode))
                    return RightType.H;
                return RightType.E;
            }
        }

        [DependOn("FertiPlotPResult.MainFormulaCode")]
        [DependOn("FertiPlotKResult.MainFormulaCode")]
        [DependOn("FertiPlotMGResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType PreviousMineralIntakesTableOverrideRightType
        {
            get
            {
                // Each result is read with ?., so a missing P, K, MG or CaO result just fails its
                // comparison. The result is E when at least one of the four matches its own
                // element formula.
                if (FertiPlotPResult?.MainFormulaCode == FertiMainFormulaCode.F_X_P ||
                    FertiPlotKResult?.MainFormulaCode == FertiMainFormulaCode.F_X_K ||
                    FertiPlotMGResult?.MainFormulaCode == FertiMainFormulaCode.F_X_MG ||
                    FertiPlotCaOResult?.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("KnownMethodRightType")]
        public RightType ActionTabRightType
        {
            get
            {
                // An active GroupedInputState in the module gives H before the function rights and
                // KnownMethodRightType are consulted.
                if (base.Module.States.IsActive(Lanlavik.PV.Common.CommonStates.GroupedInputState))
                    return RightType.H;

                // Same "41"/"42" test as PreviousFertilizingTabRightType, written without the
                // inner parentheses. Because all four terms are joined by &&, the meaning is the
                // same.
                if (FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.H &&
                    FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.H)
                    return RightType.H;

                // Unlike PreviousFertilizingTabRightType, no formula pairing is checked here; only
                // KnownMethodRightType decides the remaining cases.
                if (KnownMethodRightType == RightType.E)
                    return RightType.E;

                return RightType.H;
            }
        }

        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType AdditionalSuppliesRightType
        {
            get
            {
                // Requires a non-null CropId and the N formula F_X_LOR. The species check is then
                // delegated to BotanicalSpeciesContainsCrop with three codes and the string
                // "WINTER".
                if ((CropId != null) && (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR))
                {
                    var BotaniqueSpeciesColza = new List<string> { "COLZG", "COLZF", "COLZS" };
                    if (BotanicalSpeciesContainsCrop(BotaniqueSpeciesColza, "WINTER", CropId.Value))
                        return RightType.E;
                }
                return RightType.H;
            }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType FertilizerSinceRightType
        {
            get
            {
                // Maps IsNumberOfYearsOfOrgaIntakesAvailable on the null-conditional N method code
                // to E or H.
                if (FertiDataAvailableHelper.IsNumberOfYearsOfOrgaIntakesAvailable(FertiPlotNResult?.MethodCode ))
                    return RightType.E;
                return RightType.H;
            }
        }

        [DependOn("CropId")]
        public RightType IsNInclusiveDoseModifiedRightType
        {
            get
            {
                // H unless there is a crop and the N formula is F_X_Forfaitaire. In that case the
                // result is E only for a crop that is found and has AttachmentKind.Combined.
                if (CropId == null || FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_Forfaitaire)
                    return RightType.H;

                LookupCrop crop = LookupCropDataProvider.GetEntity(CropId.Value);
                if (crop != null && crop.AttachmentKind == Common.Parcels.Plot.AttachmentKind.Combined)
                    return RightType.E;

                return RightType.H;
            }
        }

        [DependOn("PreviousCropId")]
        public string PreviousCropName
        {
            get
            {
                // A null id and an id the provider does not find both end in an empty string, so
                // this property never returns null.
                LookupCrop previousCrop = null;
                if (PreviousCropId != null)
                {
                    previousCrop = LookupCropDataProvider.GetEntity(PreviousCropId.Value);
                }

                if (previousCrop != null)
                {
                    return previousCrop.Name;
                }

                return string.Empty;
            }
        }

        [DependOn("UndersownCropId")]
        public string UndersownCropName
        {
            get
            {
                // Same null-safe lookup as PreviousCropName, applied to UndersownCropId.
                LookupCrop UndersownCrop = null;
                if (UndersownCropId != null)
                {
                    UndersownCrop = LookupCropDataProvider.GetEntity(UndersownCropId.Value);
                }

                if (UndersownCrop != null)
                {
                    return UndersownCrop.Name;
                }

                return string.Empty;
            }
        }
    }
}
