/*
 * Copies values from fertilizing domain objects into the matching editable view objects of the
 * input-fertilizing module, changing only the views passed in. UpdateFertiPlotResultViews is the
 * entry for results: it passes the N, P, K, CaO, Mg and S results of the plot description to one
 * copier per nutrient, then calls UpdateActionsCount. Each nutrient copier calls BeginEdit on its
 * view before assigning and never ends that edit, so committing or cancelling is left to the
 * caller. UpdateOADDescriptionView copies a description field by field.
 * UpdateMeadowFarmingModeViews keeps a view collection in step with a source collection by index.
 */
using System;
using System.Linq;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {
        #region Update entity instance

        /// <summary>
        /// A null description returns at once and leaves the view unchanged. A non-null description
        /// needs a non-null view, or the first assignment throws NullReferenceException. Unlike the
        /// nutrient copiers, this method does not call BeginEdit, so each setter runs on the view
        /// as it is.
        /// </summary>
        private static void UpdateOADDescriptionView(OADDescription oADDescription, OADDescriptionView oADDescriptionView)
        {
            if (oADDescription == null)
                return;

            // Assigned without the inequality guard used for the fields below, so this setter runs
            // on every call even when the value is unchanged.
            oADDescriptionView.OADFertilizingId = oADDescription.OADFertilizingId;

            // Each guarded field invokes its setter only when the value differs. Any change
            // notification or dirty tracking inside those setters therefore fires only for values
            // that really changed.
            if (oADDescriptionView.OADCode != oADDescription.OADCode)
                oADDescriptionView.OADCode = oADDescription.OADCode;

            if (oADDescriptionView.OADFarmstarVariety != oADDescription.OADFarmstarVariety)
                oADDescriptionView.OADFarmstarVariety = oADDescription.OADFarmstarVariety;

            if (oADDescriptionView.OADVarietyOutletId != oADDescription.OADVarietyOutletId)
                oADDescriptionView.OADVarietyOutletId = oADDescription.OADVarietyOutletId;

            if (oADDescriptionView.OADSpaceBetweenRanks != oADDescription.OADSpaceBetweenRanks)
                oADDescriptionView.OADSpaceBetweenRanks = oADDescription.OADSpaceBetweenRanks;

            if (oADDescriptionView.OADFarmstarCropAssociatedId != oADDescription.OADFarmstarCropAssociatedId)
                oADDescriptionView.OADFarmstarCropAssociatedId = oADDescription.OADFarmstarCropAssociatedId;

            if (oADDescriptionView.OADFarmstarRecoveryEstimateId != oADDescription.OADFarmstarRecoveryEstimateId)
                oADDescriptionView.OADFarmstarRecoveryEstimateId = oADDescription.OADFarmstarRecoveryEstimateId;

            if (oADDescriptionView.OADFertilizingWidth != oADDescription.OADFertilizingWidth)
                oADDescriptionView.OADFertilizingWidth = oADDescription.OADFertilizingWidth;

            if (oADDescriptionView.OADPlowing != oADDescription.OADPlowing)
                oADDescriptionView.OADPlowing = oADDescription.OADPlowing;

            if (oADDescriptionView.IsFarmstarEco != oADDescription.IsFarmstarEco)
                oADDescriptionView.IsFarmstarEco = oADDescription.IsFarmstarEco;

            if (oADDescriptionView.OADSowingDensity != oADDescription.OADSowingDensity)
                oADDescriptionView.OADSowingDensity = oADDescription.OADSowingDensity;

            // These last four fields are assigned without a guard, like OADFertilizingId, so their
            // setters run even when source and view already hold equal values.
            oADDescriptionView.OADModulationFile = oADDescription.OADModulationFile;
            oADDescriptionView.OADAbelioOption = oADDescription.OADAbelioOption;
            oADDescriptionView.OADCommandKindId = oADDescription.OADCommandKindId;
            oADDescriptionView.OADOrganicInputFrequencyNResult = oADDescription.OADOrganicInputFrequencyNResult;
        }

        /// <summary>
        /// Brings the view's MeadowFarmingModes into line with the source list by position.
        /// Existing view entries are reused where possible, and new views are created only for
        /// source entries past the end of the view collection.
        /// </summary>
        private static void UpdateMeadowFarmingModeViews(MeadowFarmingModeCollection meadowFarmingModes, InputFerti.FertiPlotDescriptionView fertiPlotDescriptionView, ServiceLevel serviceLevel)
        {
            // For the WineList service level the view's meadow modes are reset before the sync
            // below runs, so the sync then works on whatever that reset leaves.
            if (serviceLevel == ServiceLevel.WineList)
            {
                ResetMeadowFarmnigModes(fertiPlotDescriptionView);
            }

            // pour la formule F_X_CAU_Prairie_2018, le fertiPlotDescription contient potentiellement une liste de MeadowFarmingMode
            // dans ce cas, on met à jour la collection des meadowFarmingModes avec des MeadowFarmingModeView
            if (EnumerableHelper.IsNullOrEmpty(meadowFarmingModes) == false && fertiPlotDescriptionView.MeadowFarmingModes != null)
            {
                // Reuse by index is only possible when the view has no more entries than the
                // source, so a longer view collection is emptied and rebuilt. Example: a view with
                // 3 entries and a source with 2 is cleared, and the loop then appends 2 new views.
                // A view with 2 entries and a source with 2 is updated in place with nothing
                // added.
                if (fertiPlotDescriptionView.MeadowFarmingModes.Count > meadowFarmingModes.Count)
                {
                    fertiPlotDescriptionView.MeadowFarmingModes.Clear();
                }

                // Walks the source in order, so the view entries end up in the same order as the
                // source.
                for (int i = 0; i < meadowFarmingModes.Count; i++)
                {
                    // current is the 1-based position of source item i. current <= Count is true
                    // exactly when the view already has an element at index i. Example: a view
                    // with 1 entry and a source with 3 gives current = 1, 2, 3. Index 0 is
                    // updated, and indexes 1 and 2 are appended.
                    var current = i + 1;

                    MeadowFarmingMode source = meadowFarmingModes[i];

                    if (current <= fertiPlotDescriptionView.MeadowFarmingModes.Count)
                    {
                        // An existing view is updated in place through SetValues rather than
                        // replaced, so the same view instance stays in the collection.
                        fertiPlotDescriptionView.MeadowFarmingModes[i].SetValues(source, false);
                    }
                    else
                    {
                        // A new view is put into edit mode before its six fields are set, and it
                        // is added to the collection still in that state. The edit is not ended
                        // here.
                        MeadowFarmingModeView target = new MeadowFarmingModeView();
                        target.BeginEdit();
                        target.MeadowFarmingModeAppCoeffUseId = source.MeadowFarmingModeAppCoeffUseId;
                        target.MeadowFarmingModeYield = source.MeadowFarmingModeYield;
                        target.MeadowFarmingModeYieldRate = source.MeadowFarmingModeYieldRate;
                        target.LivestockUnit = source.LivestockUnit;
                        target.MeadowDaysFarmingMode = source.MeadowDaysFarmingMode;
                        target.MeadowFarmingModeId = source.MeadowFarmingModeId;

                        // Appending gives the new view index i. Every earlier index is already
                        // filled, either by reuse or by an earlier append in this loop.
                        fertiPlotDescriptionView.MeadowFarmingModes.Add(target);
                    }
                }
            }
            else
            {
                // sauvegarde depuis l'ancienne exe (MeadowFarmingModes = NULL)
                if (fertiPlotDescriptionView.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && fertiPlotDescriptionView.MeadowFarmingModes == null)
                {
                    // Only the prairie formula with a null collection gets an empty collection. It
                    // is stored through SetValueWithoutEdit rather than the property setter, so
                    // the later code and bindings see a non-null collection.
                    fertiPlotDescriptionView.SetValueWithoutEdit(FertiPlotDescriptionView.MeadowFarmingModesProperty, new MeadowFarmingModeCollection());
                }
            }
        }

        /// <summary>
        /// Needs FertiPlotDescription and all six nutrient results to be non-null on both the
        /// domain object and the view, because each one is dereferenced without a check.
        /// </summary>
        private static void UpdateFertiPlotResultViews(FertiPlot fertiPlot, InputFerti.FertiPlotView fertiPlotView)
        {
            // The nutrients are copied one after another. Each copier works only on its own pair
            // of objects, so their order does not feed one into another.
            UpdateFertiPlotNResultView(fertiPlot.FertiPlotDescription.FertiPlotNResult, fertiPlotView.FertiPlotDescription.FertiPlotNResult);
            UpdateFertiPlotPResultView(fertiPlot.FertiPlotDescription.FertiPlotPResult, fertiPlotView.FertiPlotDescription.FertiPlotPResult);
            UpdateFertiPlotKResultView(fertiPlot.FertiPlotDescription.FertiPlotKResult, fertiPlotView.FertiPlotDescription.FertiPlotKResult);
            UpdateFertiPlotCaOResultView(fertiPlot.FertiPlotDescription.FertiPlotCaOResult, fertiPlotView.FertiPlotDescription.FertiPlotCaOResult);
            UpdateFertiPlotMgResultView(fertiPlot.FertiPlotDescription.FertiPlotMGResult, fertiPlotView.FertiPlotDescription.FertiPlotMGResult);
            UpdateFertiPlotSResultView(fertiPlot.FertiPlotDescription.FertiPlotSResult, fertiPlotView.FertiPlotDescription.FertiPlotSResult);

            // Runs only after all six result views have been filled, as the last step of the
            // result refresh.
            UpdateActionsCount(fertiPlot, fertiPlotView);
        }

        /// <summary>
        /// Copies every nitrogen result field to the view without comparing old and new values, so
        /// every setter runs on every call.
        /// </summary>
        private static void UpdateFertiPlotNResultView(FertiPlotNResult fertiPlotNResult, InputFerti.FertiPlotNResultView fertiPlotNResultView)
        {
            // Opens an edit on the view before the assignments. Nothing in this method ends the
            // edit, so the caller decides whether the copied values are committed or cancelled.
            fertiPlotNResultView.BeginEdit();
            fertiPlotNResultView.AppCoeffUse = fertiPlotNResult.AppCoeffUse;
            fertiPlotNResultView.CropNeeds = fertiPlotNResult.CropNeeds;
            fertiPlotNResultView.DoseAfterIntake = fertiPlotNResult.DoseAfterIntake;
            fertiPlotNResultView.DoseBeforeIntake = fertiPlotNResult.DoseBeforeIntake;
            fertiPlotNResultView.HumusMineralisation = fertiPlotNResult.HumusMineralisation;
            fertiPlotNResultView.PrevOrgMatterIntakeEffect = fertiPlotNResult.PrevOrgMatterIntakeEffect;
            fertiPlotNResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotNResult.InclusiveDoseBeforeIntakeCrop;
            fertiPlotNResultView.IrrigationIntakes = fertiPlotNResult.IrrigationIntakes;
            fertiPlotNResultView.MainFormulaCode = fertiPlotNResult.MainFormulaCode;
            fertiPlotNResultView.MeadowDestrEffect = fertiPlotNResult.MeadowDestrEffect;
            fertiPlotNResultView.MeadowInclusiveDoseBeforeIntake = fertiPlotNResult.MeadowInclusiveDoseBeforeIntake;
            fertiPlotNResultView.MeadowInclusiveDoseCoeff = fertiPlotNResult.MeadowInclusiveDoseCoeff;
            fertiPlotNResultView.MethodCode = fertiPlotNResult.MethodCode;
            fertiPlotNResultView.MineralIntakeDose = fertiPlotNResult.MineralIntakeDose;
            fertiPlotNResultView.NBalanceStartNAbsorbed = fertiPlotNResult.NBalanceStartNAbsorbed;
            fertiPlotNResultView.NeedsCoeff = fertiPlotNResult.NeedsCoeff;
            fertiPlotNResultView.NeedsKindCode = fertiPlotNResult.NeedsKindCode;
            fertiPlotNResultView.OrganicIntakeDose = fertiPlotNResult.OrganicIntakeDose;
            fertiPlotNResultView.PastureIntake = fertiPlotNResult.PastureIntake;
            fertiPlotNResultView.PreviousMineralisation = fertiPlotNResult.PreviousMineralisation;
            fertiPlotNResultView.PulseCropEffect = fertiPlotNResult.PulseCropEffect;
            fertiPlotNResultView.RemainsAfterHarvest = fertiPlotNResult.RemainsAfterHarvest;
            fertiPlotNResultView.RemainsAfterWinter = fertiPlotNResult.RemainsAfterWinter;
            fertiPlotNResultView.UndersownCropEffectContent = fertiPlotNResult.UndersownCropEffectContent;
            fertiPlotNResultView.SoilSupplies = fertiPlotNResult.SoilSupplies;
            fertiPlotNResultView.FrostRivenPulseCropAssociated = fertiPlotNResult.FrostRivenPulseCropAssociated;
            // This flag is copied along with the doses, so the view shows whether the source marks
            // its inclusive dose as modified.
            fertiPlotNResultView.IsInclusiveDoseModified = fertiPlotNResult.IsInclusiveDoseModified;
        }

        /// <summary>
        /// Copies the phosphorus result to the view, including the EMC band fields, threshold
        /// contents, min, max and total doses and the years without intake. Each setter runs
        /// unconditionally after BeginEdit.
        /// </summary>
        private static void UpdateFertiPlotPResultView(FertiPlotPResult fertiPlotPResult, InputFerti.FertiPlotPResultView fertiPlotPResultView)
        {
            // As for nitrogen, the edit is opened here and left open for the caller to end.
            fertiPlotPResultView.BeginEdit();
            fertiPlotPResultView.Betw2xImpassAnd3xImpassEMC = fertiPlotPResult.Betw2xImpassAnd3xImpassEMC;
            fertiPlotPResultView.BetwImpassAnd10And2xImpassEMC = fertiPlotPResult.BetwImpassAnd10And2xImpassEMC;
            fertiPlotPResultView.BetwImpassAndImpassAnd10EMC = fertiPlotPResult.BetwImpassAndImpassAnd10EMC;
            fertiPlotPResultView.BetwImpassMinus10AndImpassEMC = fertiPlotPResult.BetwImpassMinus10AndImpassEMC;
            fertiPlotPResultView.BetwReinfAndImpassMinus10EMC = fertiPlotPResult.BetwReinfAndImpassMinus10EMC;
            fertiPlotPResultView.CropMajorFertiContent = fertiPlotPResult.CropMajorFertiContent;
            fertiPlotPResultView.CropRequirement = fertiPlotPResult.CropRequirement;
            fertiPlotPResultView.DoseAfterIntake = fertiPlotPResult.DoseAfterIntake;
            fertiPlotPResultView.DoseBeforeIntake = fertiPlotPResult.DoseBeforeIntake;
            fertiPlotPResultView.EMC = fertiPlotPResult.EMC;
            fertiPlotPResultView.Greater3xImpassEMC = fertiPlotPResult.Greater3xImpassEMC;
            fertiPlotPResultView.GreaterMaxSoilContentEMC = fertiPlotPResult.GreaterMaxSoilContentEMC;
            fertiPlotPResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotPResult.InclusiveDoseBeforeIntakeCrop;
            fertiPlotPResultView.IsCropNeedsKindFixed = fertiPlotPResult.IsCropNeedsKindFixed;
            fertiPlotPResultView.LessThanReinfTreshContentEMC = fertiPlotPResult.LessThanReinfTreshContentEMC;
            fertiPlotPResultView.MainFormulaCode = fertiPlotPResult.MainFormulaCode;
            fertiPlotPResultView.MainOffset = fertiPlotPResult.MainOffset;
            fertiPlotPResultView.MaxTotalDose = fertiPlotPResult.MaxTotalDose;
            fertiPlotPResultView.MethodCode = fertiPlotPResult.MethodCode;
            fertiPlotPResultView.MineralIntakeDose = fertiPlotPResult.MineralIntakeDose;
            fertiPlotPResultView.MinTotalDose = fertiPlotPResult.MinTotalDose;
            fertiPlotPResultView.NullEMC = fertiPlotPResult.NullEMC;
            fertiPlotPResultView.OrganicIntakeDose = fertiPlotPResult.OrganicIntakeDose;
            fertiPlotPResultView.PreviousPostponement = fertiPlotPResult.PreviousPostponement;
            fertiPlotPResultView.PreviousResiduesOffset = fertiPlotPResult.PreviousResiduesOffset;
            fertiPlotPResultView.TotalDose = fertiPlotPResult.TotalDose;
            // The phosphorus-specific counter of years without intake. The potassium copier uses
            // its own K2O counterpart in the same position.
            fertiPlotPResultView.YearsWithoutP2O5Intake = fertiPlotPResult.YearsWithoutP2O5Intake;
            fertiPlotPResultView.CropSkipThresoldContent = fertiPlotPResult.CropSkipThresoldContent;
            fertiPlotPResultView.ReinforcementTreshContent = fertiPlotPResult.ReinforcementTreshContent;
            // Irrigation intakes are copied for phosphorus, but the potassium copier below has no
            // such line, so a K view never receives this value from here.
            fertiPlotPResultView.IrrigationIntakes = fertiPlotPResult.IrrigationIntakes;
        }

        /// <summary>
        /// Copies the potassium result with the same layout as phosphorus, apart from the
        /// years-without-intake field and the missing irrigation intakes. Changes to one copier
        /// usually need checking against the other.
        /// </summary>
        private static void UpdateFertiPlotKResultView(FertiPlotKResult fertiPlotKResult, InputFerti.FertiPlotKResultView fertiPlotKResultView)
        {
            // Opens the edit before the assignments and leaves it open for the caller, like the
            // other nutrient copiers.
            fertiPlotKResultView.BeginEdit();
            fertiPlotKResultView.Betw2xImpassAnd3xImpassEMC = fertiPlotKResult.Betw2xImpassAnd3xImpassEMC;
            fertiPlotKResultView.BetwImpassAnd10And2xImpassEMC = fertiPlotKResult.BetwImpassAnd10And2xImpassEMC;
            fertiPlotKResultView.BetwImpassAndImpassAnd10EMC = fertiPlotKResult.BetwImpassAndImpassAnd10EMC;
            fertiPlotKResultView.BetwImpassMinus10AndImpassEMC = fertiPlotKResult.BetwImpassMinus10AndImpassEMC;
            fertiPlotKResultView.BetwReinfAndImpassMinus10EMC = fertiPlotKResult.BetwReinfAndImpassMinus10EMC;
            fertiPlotKResultView.CropMajorFertiContent = fertiPlotKResult.CropMajorFertiContent;
            fertiPlotKResultView.CropRequirement = fertiPlotKResult.CropRequirement;
            fertiPlotKResultView.DoseAfterIntake = fertiPlotKResult.DoseAfterIntake;
            fertiPlotKResultView.DoseBeforeIntake = fertiPlotKResult.DoseBeforeIntake;
            fertiPlotKResultView.EMC = fertiPlotKResult.EMC;
            fertiPlotKResultView.Greater3xImpassEMC = fertiPlotKResult.Greater3xImpassEMC;
            fertiPlotKResultView.GreaterMaxSoilContentEMC = fertiPlotKResult.GreaterMaxSoilContentEMC;
            fertiPlotKResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotKResult.InclusiveDoseBeforeIntakeCrop;
            fertiPlotKResultView.IsCropNeedsKindFixed = fertiPlotKResult.IsCropNeedsKindFixed;
            fertiPlotKResultView.LessThanReinfTreshContentEMC = fertiPlotKResult.LessThanReinfTreshContentEMC;
            fertiPlotKResultView.MainFormulaCode = fertiPlotKResult.MainFormulaCode;
            fertiPlotKResultView.MainOffset = fertiPlotKResult.MainOffset;
            fertiPlotKResultView.MaxTotalDose = fertiPlotKResult.MaxTotalDose;
            fertiPlotKResultView.MethodCode = fertiPlotKResult.MethodCode;
            fertiPlotKResultView.MineralIntakeDose = fertiPlotKResult.MineralIntakeDose;
            fertiPlotKResultView.MinTotalDose = fertiPlotKResult.MinTotalDose;
            fertiPlotKResultView.NullEMC = fertiPlotKResult.NullEMC;
            fertiPlotKResultView.OrganicIntakeDose = fertiPlotKResult.OrganicIntakeDose;
            fertiPlotKResultView.PreviousPostponement = fertiPlotKResult.PreviousPostponement;
            fertiPlotKResultView.PreviousResiduesOffset = fertiPlotKResult.PreviousResiduesOffset;
            fertiPlotKResultView.TotalDose = fertiPlotKResult.TotalDose;
            fertiPlotKResultView.YearsWithoutK2OIntake = fertiPlotKResult.YearsWithoutK2OIntake;
            fertiPlotKResultView.CropSkipThresoldContent = fertiPlotKResult.CropSkipThresoldContent;
            fertiPlotKResultView.ReinforcementTreshContent = fertiPlotKResult.ReinforcementTreshContent;
        }

        /// <summary>
        /// Copies the calcium-oxide result, a much smaller set: doses before and after intake,
        /// mineral, organic and inclusive doses, formula and method codes, and the liming kind.
        /// </summary>
        private static void UpdateFertiPlotCaOResultView(FertiPlotCaOResult fertiPlotCaOResult, InputFerti.FertiPlotCaOResultView fertiPlotCaOResultView)
        {
            // Opens the edit before the assignments. No EMC band or threshold fields exist for
            // this nutrient.
            fertiPlotCaOResultView.BeginEdit();
            fertiPlotCaOResultView.DoseAfterIntake = fertiPlotCaOResult.DoseAfterIntake;
            fertiPlotCaOResultView.DoseBeforeIntake = fertiPlotCaOResult.DoseBeforeIntake;
            fertiPlotCaOResultView.MineralIntakeDose = fertiPlotCaOResult.MineralIntakeDose;
            fertiPlotCaOResultView.MainFormulaCode = fertiPlotCaOResult.MainFormulaCode;
            fertiPlotCaOResultView.MethodCode = fertiPlotCaOResult.MethodCode;
            fertiPlotCaOResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop;
            fertiPlotCaOResultView.OrganicIntakeDose = fertiPlotCaOResult.OrganicIntakeDose;
            fertiPlotCaOResultView.LimingKind = fertiPlotCaOResult.LimingKind;
        }

        /// <summary>
        /// Copies the magnesium result. Instead of the single reinforcement and skip thresholds
        /// used for P and K, this result carries two numbered requirement variants of each, and
        /// both are copied.
        /// </summary>
        private static void UpdateFertiPlotMgResultView(FertiPlotMGResult fertiPlotMgResult, InputFerti.FertiPlotMGResultView fertiPlotMgResultView)
        {
            // Opens the edit before the assignments and leaves it open for the caller to end.
            fertiPlotMgResultView.BeginEdit();
            fertiPlotMgResultView.CropRequirement = fertiPlotMgResult.CropRequirement;
            fertiPlotMgResultView.DoseAfterIntake = fertiPlotMgResult.DoseAfterIntake;
            fertiPlotMgResultView.DoseBeforeIntake = fertiPlotMgResult.DoseBeforeIntake;
            fertiPlotMgResultView.MainFormulaCode = fertiPlotMgResult.MainFormulaCode;
            fertiPlotMgResultView.MethodCode = fertiPlotMgResult.MethodCode;
            fertiPlotMgResultView.MineralIntakeDose = fertiPlotMgResult.MineralIntakeDose;
            fertiPlotMgResultView.OrganicIntakeDose = fertiPlotMgResult.OrganicIntakeDose;
            fertiPlotMgResultView.PreviousPostponement = fertiPlotMgResult.PreviousPostponement;
            fertiPlotMgResultView.TotalDose = fertiPlotMgResult.TotalDose;
            // Both numbered reinforcement thresholds and both numbered skip thresholds are copied
            // together, so the view always gets the full pair of each from the source.
            fertiPlotMgResultView.ReinforcementTreshContentReq1 = fertiPlotMgResult.ReinforcementTreshContentReq1;
            fertiPlotMgResultView.ReinforcementTreshContentReq2 = fertiPlotMgResult.ReinforcementTreshContentReq2;
            fertiPlotMgResultView.SkipThresholdRequirement1 = fertiPlotMgResult.SkipThresholdRequirement1;
            fertiPlotMgResultView.SkipThresholdRequirement2 = fertiPlotMgResult.SkipThresholdRequirement2;
            fertiPlotMgResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotMgResult.InclusiveDoseBeforeIntakeCrop;
        }

        /// <summary>
        /// Copies the sulfur result. It shares the EMC band fields with P and K but has no EMC,
        /// crop major content, offsets, min or max dose, or threshold content fields.
        /// </summary>
        private static void UpdateFertiPlotSResultView(FertiPlotSResult fertiPlotSResult, InputFerti.FertiPlotSResultView fertiPlotSResultView)
        {
            // Opens the edit before the assignments and leaves it open for the caller, as in every
            // nutrient copier.
            fertiPlotSResultView.BeginEdit();
            fertiPlotSResultView.Betw2xImpassAnd3xImpassEMC = fertiPlotSResult.Betw2xImpassAnd3xImpassEMC;
            fertiPlotSResultView.BetwImpassAnd10And2xImpassEMC = fertiPlotSResult.BetwImpassAnd10And2xImpassEMC;
            fertiPlotSResultView.BetwImpassAndImpassAnd10EMC = fertiPlotSResult.BetwImpassAndImpassAnd10EMC;
            fertiPlotSResultView.BetwImpassMinus10AndImpassEMC = fertiPlotSResult.BetwImpassMinus10AndImpassEMC;
            fertiPlotSResultView.BetwReinfAndImpassMinus10EMC = fertiPlotSResult.BetwReinfAndImpassMinus10EMC;
            fertiPlotSResultView.CropRequirement = fertiPlotSResult.CropRequirement;
            fertiPlotSResultView.DoseAfterIntake = fertiPlotSResult.DoseAfterIntake;
            fertiPlotSResultView.DoseBeforeIntake = fertiPlotSResult.DoseBeforeIntake;
            fertiPlotSResultView.Greater3xImpassEMC = fertiPlotSResult.Greater3xImpassEMC;
            fertiPlotSResultView.GreaterMaxSoilContentEMC = fertiPlotSResult.GreaterMaxSoilContentEMC;
            fertiPlotSResultView.LessThanReinfTreshContentEMC = fertiPlotSResult.LessThanReinfTreshContentEMC;
            fertiPlotSResultView.MainFormulaCode = fertiPlotSResult.MainFormulaCode;
            fertiPlotSResultView.MethodCode = fertiPlotSResult.MethodCode;
            fertiPlotSResultView.MineralIntakeDose = fertiPlotSResult.MineralIntakeDose;
            fertiPlotSResultView.NullEMC = fertiPlotSResult.NullEMC;
            fertiPlotSResultView.OrganicIntakeDose = fertiPlotSResult.OrganicIntakeDose;
            fertiPlotSResultView.PreviousPostponement = fertiPlotSResult.PreviousPostponement;
            fertiPlotSResultView.TotalDose = fertiPlotSResult.TotalDose;
            // Last assignment in the result refresh. After it returns, UpdateFertiPlotResultViews
            // goes on to UpdateActionsCount.
            fertiPlotSResultView.InclusiveDoseBeforeIntakeCrop = fertiPlotSResult.InclusiveDoseBeforeIntakeCrop;
        }
        #endregion
    }
}
