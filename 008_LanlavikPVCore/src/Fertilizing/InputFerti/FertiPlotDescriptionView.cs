/*
 * Derives read-only RightType values for a fertilizing plot description, each recomputed on every
 * get with no stored state. Most of them branch on FertiPlotNResult.MainFormulaCode, and some also
 * read crop ids, the CaO result's formula code, KnownMethodRightType, UnknownMethodCause or
 * whether the module's GroupedInputState is active. A few follow a crop id through
 * LookupCropDataProvider to its botanical species and compare the species Code with fixed codes.
 * Some properties are built from others, such as the pasture-age pairs and the crop system group
 * box, so changing one rule can change another. PastureAge is the one member that returns text: a
 * localized age computed from SowingDate and the current clock.
 */
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
        #region Properties

        /// <summary>
        /// Normal only when every condition holds: a crop is set, KnownMethodRightType is Normal,
        /// an N result exists, its formula is one of six codes, and BotanicalSpeciesContainsCrop
        /// accepts the crop for the single code "BLET". Any other case gives Unavailable.
        /// </summary>
        [DependOn("CropId")]
        public RightType VarietyOutletRightType
        {
            get
            {
                // Starts as Unavailable so that any failed check falls through to the return
                // below.
                RightType rightType = RightType.Unavailable;
                // This is the only property here that checks FertiPlotNResult for null before
                // reading MainFormulaCode. The null check has to come before the formula checks
                // nested inside it.
                if (CropId != null && KnownMethodRightType == RightType.Normal && FertiPlotNResult != null)
                {
                    if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_MRA)
                    {
                        // The species list holds one code, and the second argument is passed as
                        // null.
                        if (BotanicalSpeciesContainsCrop(new System.Collections.Generic.List<string>
                            {
                                "BLET"
                            }, null, CropId.Value))
                        {
                            rightType = RightType.Normal;
                        }
                    }
                }
                return rightType;
            }
        }
        /// <summary>
        /// GuidHelper counts both null and an empty id as no undersown crop.
        /// </summary>
        [DependOn("UndersownCropId")]
        public RightType UndersownCropDetailRightType
        {
            get { return GuidHelper.IsNullOrEmpty(UndersownCropId) ? RightType.Unavailable : RightType.Normal; }
        }

        /// <summary>
        /// Every formula that FertiMethodRule.NMainFormulaIsMeadow accepts makes this Unavailable.
        /// Any other formula makes it Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType HarvestDateRightType
        {
            get { return (!FertiMethodRule.NMainFormulaIsMeadow(FertiPlotNResult.MainFormulaCode) ? RightType.Normal : RightType.Unavailable); }
        }

        /// <summary>
        /// Unavailable for meadow formulas and for two further codes. One of them,
        /// F_X_GBRET_DEROBEE, is the code that makes CalculatedMeadowNBalanceStartRightType Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType NBalanceStartingDateRightType
        {
            get
            {
                return FertiMethodRule.NMainFormulaIsMeadow(FertiPlotNResult.MainFormulaCode)
                       || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_N
                       || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE
                    ? RightType.Unavailable : RightType.Normal;
            }
        }

        /// <summary>
        /// Normal only for F_X_GBRET_DEROBEE. For that code NBalanceStartingDateRightType is
        /// Unavailable, so at most one of the two is Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CalculatedMeadowNBalanceStartRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal only for the F_X_GBRET_FORFAITAIRE formula.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETForfaitaireDatasRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal only for the F_X_CAUCAPSW formula.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType HealthStatusRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Returns Mandatory rather than Normal. The value depends on both the formula code and the
        /// grouped input state.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType MarchCropStateRightType
        {
            // When GroupedInputState is active, this is Unavailable even for F_X_CAUCAPSW.
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW && !Module.States.IsActive(CommonStates.GroupedInputState) ? RightType.Mandatory : RightType.Unavailable; }
        }

        /// <summary>
        /// Uses the same condition as MarchCropStateRightType. When that property is Mandatory this
        /// one is Normal, and otherwise both are Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType MarchCropStateInfoRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW && !Module.States.IsActive(CommonStates.GroupedInputState) ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal only for the two prairie formulas, and only while grouped input is not active.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PastureCalculatorRightType
        {
            get
            {
                // Any other formula gives Unavailable, whatever the grouped input state.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return !Module.States.IsActive(CommonStates.GroupedInputState) ? RightType.Normal : RightType.Unavailable;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// For the formula, this is close to the reverse of PastureCalculatorRightType: any
        /// non-null code except the two prairie codes qualifies. Grouped input must still be
        /// inactive. A null code gives Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType ObjectiveYieldOverrideRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode != null
                    && FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUPrairie && FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_PRAIRIE
                    && !Module.States.IsActive(CommonStates.GroupedInputState))
                {
                    return RightType.Normal;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Normal only for F_X_GBRET_GC when the crop's botanical species has the code "METG".
        /// Every lookup that returns null or an empty id stops with Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("CropId")]
        public RightType MeslinPulseRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    return RightType.Unavailable;
                }

                // UnknownMethodCause must also be Normal before any lookup is made.
                if (!GuidHelper.IsNullOrEmpty(CropId) && UnknownMethodCause == UnknownMethodCause.Normal)
                {
                    LookupCrop crop = LookupCropDataProvider.GetEntity(CropId.Value);
                    if (crop != null && !GuidHelper.IsNullOrEmpty(crop.FertiBotanicalSpeciesId))
                    {
                        LookupFertiBotanicalSpecies lookupFertiBotanicalSpecies = LookupFertiBotanicalSpeciesDataProvider.GetEntity(crop.FertiBotanicalSpeciesId.Value);
                        // The comparison uses string.Equals with no comparison argument, so it is
                        // ordinal and case-sensitive.
                        if (lookupFertiBotanicalSpecies != null && string.Equals(lookupFertiBotanicalSpecies.Code, "METG"))
                        {
                            return RightType.Normal;
                        }
                    }
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Paired with PrevMeadowFarmingModeRightType. For F_X_GBRET_GC and F_X_GBRET_FORFAITAIRE,
        /// this one is Normal and the other is Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPrevMeadowFarmingModeRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Unavailable for the three GBRET codes GC, PRAIRIE and FORFAITAIRE. For
        /// F_X_GBRET_PRAIRIE, neither this nor the GBRET variant is Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PrevMeadowFarmingModeRightType
        {
            get
            {
                return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC
                       || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE
                       || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE ? RightType.Unavailable : RightType.Normal;
            }
        }

        /// <summary>
        /// Normal only for F_X_GBRET_LEGINDUST.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPenultimateOrgIntakeSystemRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Hidden only for F_X_GBRET_PRAIRIE. For GC and FORFAITAIRE the label stays Normal while
        /// PrevMeadowFarmingModeRightType is Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PrevMeadowFarmingModeLabelRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? RightType.Unavailable : RightType.Normal; }
        }

        /// <summary>
        /// Normal whenever FertiMethodRule.IsGRENMainFormula accepts the formula.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPreviousPastureAgeRightType
        {
            get { return FertiMethodRule.IsGRENMainFormula(FertiPlotNResult.MainFormulaCode) ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// The exact inverse of GBRETPreviousPastureAgeRightType, so exactly one of the two is
        /// Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousPastureAgeGpRightType
        {
            get { return GBRETPreviousPastureAgeRightType == RightType.Normal ? RightType.Unavailable : RightType.Normal; }
        }

        /// <summary>
        /// Normal only for F_X_GBRET_GC. For that code PenultMeadowFarmingModeRightType is
        /// Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPenultMeadowFarmingModeRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Unavailable for F_X_GBRET_GC and F_X_GBRET_PRAIRIE, and Normal for every other code.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PenultMeadowFarmingModeRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? RightType.Unavailable : RightType.Normal; }
        }

        /// <summary>
        /// Like PrevMeadowFarmingModeLabelRightType, hidden only for F_X_GBRET_PRAIRIE.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PenultMeadowFarmingModeLabelRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? RightType.Unavailable : RightType.Normal; }
        }

        /// <summary>
        /// Requires a GREN formula as well, but F_X_GBRET_PRAIRIE is excluded even if
        /// IsGRENMainFormula accepts it.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPenultimatePastureAgeRightType
        {
            get
            {
                return FertiMethodRule.IsGRENMainFormula(FertiPlotNResult.MainFormulaCode)
                       && FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_PRAIRIE
                    ? RightType.Normal : RightType.Unavailable;
            }
        }

        /// <summary>
        /// F_X_GBRET_PRAIRIE hides both penultimate pasture ages. For any other code, this property
        /// is the inverse of GBRETPenultimatePastureAgeRightType.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PenultimatePastureAgeGpRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return RightType.Unavailable;
                }
                else if (GBRETPenultimatePastureAgeRightType == RightType.Unavailable)
                {
                    return RightType.Normal;
                }
                else
                {
                    return RightType.Unavailable;
                }
            }
        }

        /// <summary>
        /// Shared by PreviousMeadowKindRightType and PreviousDestructionDateRightType so that both
        /// always give the same value: Unavailable only for F_X_GBRET_PRAIRIE.
        /// </summary>
        private RightType RightTypeForPrevMeadow() => FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? RightType.Unavailable : RightType.Normal;
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousMeadowKindRightType
        {
            get { return RightTypeForPrevMeadow(); }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousDestructionDateRightType
        {
            get { return RightTypeForPrevMeadow(); }
        }
        
        /// <summary>
        /// Normal only for F_X_CAUPrairie. GBRETPulseCropRateRightType covers F_X_GBRET_PRAIRIE, so
        /// the two are never Normal together.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PulseCropRateRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie ? RightType.Normal : RightType.Unavailable; }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETPulseCropRateRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal for F_X_GBRET_PRAIRIE and F_X_GBRET_DEROBEE.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType MainMeadowFarmingModeRightType
        {
            get
            {
                return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ||
                       FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE
                    ? RightType.Normal : RightType.Unavailable;
            }
        }

        /// <summary>
        /// Normal only for F_X_CAUPrairie, like PulseCropRateRightType.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PastureAgeGpRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// For F_X_CAUPrairie this is Mandatory until both ObjectiveYield and YieldUnitId are set,
        /// and then Normal. Other formulas give Unavailable. The extra DependOn entries name the
        /// two inputs that switch between Mandatory and Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("ObjectiveYield")]
        [DependOn("YieldUnitId")]
        public RightType MeadowFarmingModeRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                {
                    if (ObjectiveYield == null || YieldUnitId == null)
                    {
                        return RightType.Mandatory;
                    }

                    return RightType.Normal;
                }

                return RightType.Unavailable;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType RaisingDateRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Builds localized age text from SowingDate and System.DateTime.Now, so the result can
        /// change over time with no change to the data.
        /// </summary>
        [DependOn("SowingDate")]
        public string PastureAge
        {
            get
            {
                // A missing sowing date or one later than now gives an empty string, and no age is
                // computed.
                if (SowingDate == null || SowingDate.Value.IsGreaterThan(System.DateTime.Now))
                {
                    return string.Empty;
                }

                // Example: an age of 0 passes "< 1" and an age of 1 passes "1" to the singular
                // resource. An age of 3 passes the number 3 to the plural resource.
                int pastureAge = PlotRule.CalculatePastureAge(SowingDate.Value, System.DateTime.Now);
                if (pastureAge < 1)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PastureAge", "< 1");
                }
                if (pastureAge == 1)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PastureAge", "1");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PastureAgePlural", pastureAge);
            }
        }

        /// <summary>
        /// Reads MethodCode, not MainFormulaCode. Normal for a CAU prairie method that is not the
        /// Bret variant. LammasShootLevelRightType covers the Bret variant, so the two are never
        /// Normal together.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType LammasShootStopRightType
        {
            // The null-conditional reads mean that a null result passes a null method code to both
            // rules.
            get { return (FertiMethodRule.IsCAUPrairieMethod(FertiPlotNResult?.MethodCode) && !FertiMethodRule.IsCAUPrairieBretMethod(FertiPlotNResult?.MethodCode)) ? RightType.Normal : RightType.Unavailable; }
        }

        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType LammasShootLevelRightType
        {
            get { return FertiMethodRule.IsCAUPrairieBretMethod(FertiPlotNResult?.MethodCode) ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal only for F_X_GBRET_GC.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETUndersownCropPulseCropRateRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Only F_X_GBRET_DEROBEE with UnknownMethodCause Normal can qualify. After that, grouped
        /// input gives Normal with no lookup. Otherwise the check uses the crop of the main plot's
        /// description, not this description's own crop.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETSecondaryCropPulseCropRateRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_DEROBEE || UnknownMethodCause != UnknownMethodCause.Normal)
                {
                    return RightType.Unavailable;
                }

                if (Module.States.IsActive(CommonStates.GroupedInputState))
                {
                    return RightType.Normal;
                }

                // Assumes Module is an InputFertiModule. FirstOrDefault takes the first current
                // item whose PlotId equals MainPlotId, and null when none matches.
                FertiPlotView fertiPlotView = ((InputFertiModule)Module).CurrentItems.FirstOrDefault(item => item.PlotId.Equals(MainPlotId));
                if (fertiPlotView == null || GuidHelper.IsNullOrEmpty(fertiPlotView.FertiPlotDescription.CropId))
                {
                    return RightType.Unavailable;
                }

                LookupCrop crop = LookupCropDataProvider.GetEntity(fertiPlotView.FertiPlotDescription.CropId.Value);
                if (crop == null || GuidHelper.IsNullOrEmpty(crop.FertiBotanicalSpeciesId))
                {
                    return RightType.Unavailable;
                }

                LookupFertiBotanicalSpecies lookupFertiBotanicalSpecies = LookupFertiBotanicalSpeciesDataProvider.GetEntity(crop.FertiBotanicalSpeciesId.Value);
                // The main plot's crop species must have one of these two codes for the rate to be
                // available.
                System.Collections.Generic.List<string> fertiBotanicalSpeciesCodeCanContainsPulses = new System.Collections.Generic.List<string>
                {
                    "MAISF",
                    "MAISG"
                };
                if (lookupFertiBotanicalSpecies != null && fertiBotanicalSpeciesCodeCanContainsPulses.Contains(lookupFertiBotanicalSpecies.Code))
                {
                    return RightType.Normal;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Mandatory while no previous crop is chosen. Once one is set, this is Unavailable if
        /// IsMeadowOrFallow accepts it, and Normal otherwise.
        /// </summary>
        [DependOn("PreviousCropId")]
        public RightType PreviousHarvestingDateRightType
        {
            get
            {
                if (PreviousCropId == null)
                {
                    return RightType.Mandatory;
                }

                return IsMeadowOrFallow(PreviousCropId) ? RightType.Unavailable : RightType.Normal;
            }
        }

        /// <summary>
        /// Needs a previous crop and one of two formula codes. A meadow or fallow previous crop
        /// then still makes it Unavailable.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("PreviousCropId")]
        public RightType PrevNBalanceStartingDateRightType
        {
            get
            {
                if (PreviousCropId != null && (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                                               FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW))
                {
                    return !IsMeadowOrFallow(PreviousCropId) ? RightType.Normal : RightType.Unavailable;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Normal only while KnownMethodRightType is Normal. Mandatory or Unavailable there both
        /// give Unavailable.
        /// </summary>
        [DependOn("KnownMethodRightType")]
        public RightType HistoricalTabRightType
        {
            get { return KnownMethodRightType == RightType.Normal ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Uses GuidHelper, so an empty id counts as missing and gives Mandatory.
        /// </summary>
        [DependOn("PreviousCropId")]
        public RightType PreviousCropDetailRightType
        {
            get { return GuidHelper.IsNullOrEmpty(PreviousCropId) ? RightType.Mandatory : RightType.Normal; }
        }

        /// <summary>
        /// Depends only on whether PenultimateCropId is null or empty, not on the formula.
        /// </summary>
        [DependOn("PenultimateCropId")]
        public RightType PenultimateYieldRightType
        {
            get { return GuidHelper.IsNullOrEmpty(PenultimateCropId) ? RightType.Mandatory : RightType.Normal; }
        }

        /// <summary>
        /// Always Normal, whatever the formula code.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PenultimateBlockRightType
        {
            get { return RightType.Normal; }
        }

        /// <summary>
        /// Normal for F_X_NF, F_X_MRA and F_X_PCN.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType Previous10HarvestYearsOnHistoricalTabRightType
        {
            get
            {
                return (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                       FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                       FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN)
                       ? RightType.Normal : RightType.Unavailable;
            }
        }

        /// <summary>
        /// Shares F_X_MRA and F_X_PCN with the ten-harvest-years property, and adds F_X_GBRET_GC.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType ResiduesBurrying10YearsFreqRightType
        {
            get
            {
                return (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                        FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                        FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                    ? RightType.Normal : RightType.Unavailable;
            }
        }
        /// <summary>
        /// Returns the first of CropSystemRightType and GBRETCropSystemRightType that is not
        /// Unavailable. Their formula codes do not overlap, so at most one of them is Normal.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CropSystemGroupBoxRightType
        {
            get
            {
                if (CropSystemRightType != RightType.Unavailable)
                {
                    return CropSystemRightType;
                }

                if (GBRETCropSystemRightType != RightType.Unavailable)
                {
                    return GBRETCropSystemRightType;
                }
                return RightType.Unavailable;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CropSystemRightType
        {
            get
            {
                return (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR)
                    ? RightType.Normal : RightType.Unavailable;
            }
        }

        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType GBRETCropSystemRightType
        {
            get
            {
                return (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC
                        || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE) ? RightType.Normal : RightType.Unavailable;
            }
        }

        /// <summary>
        /// Normal when the N formula is in the list or is accepted by IsInclusiveDoseMainFormula,
        /// or when the CaO result's formula is F_X_CaO. For example, an N formula that is not
        /// listed still gives Normal while the CaO formula is F_X_CaO.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType NextCropRightType
        {
            get
            {
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire
                    || FertiMethodRule.IsInclusiveDoseMainFormula(FertiPlotNResult.MainFormulaCode)
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_MRA
                    || FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.Normal;
                }

                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Depends on the CaO result alone. It is Normal only for F_X_CaO.
        /// </summary>
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType PostNextCropRightType
        {
            get { return FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// Normal only for F_X_PCN.
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PreviousRemainsAfterWinterRightType
        {
            get { return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN ? RightType.Normal : RightType.Unavailable; }
        }

        /// <summary>
        /// The formula must use remains, as judged by IsMethodUsedRemains, or be
        /// F_X_GBRET_FORFAITAIRE. If it passes, the value follows KnownMethodRightType, with
        /// anything other than Normal mapped to Unavailable.
        /// </summary>
        [DependOn("KnownMethodRightType")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType ResidueTabRightType
        {
            get
            {
                if (!FertiMethodRule.IsMethodUsedRemains(FertiPlotNResult.MainFormulaCode)
                    && FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE)
                {
                    return RightType.Unavailable;
                }
                return KnownMethodRightType == RightType.Normal ? RightType.Normal : RightType.Unavailable;
            }
        }

        /// <summary>
        /// Derived from IsResiduesCalculated. DependOn names RemainsDataSourceKind as the input for
        /// that flag.
        /// </summary>
        [DependOn("RemainsDataSourceKind")]
        public RightType CalculatedResiduesRightType
        {
            get { return IsResiduesCalculated ? RightType.Normal : RightType.Unavailable; }
        }

        #endregion
    }
}
