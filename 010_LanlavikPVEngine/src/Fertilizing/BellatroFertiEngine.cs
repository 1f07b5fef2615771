/*
 * Computes fertilization results for a plot by evaluating formula trees against one dictionary
 * that maps variable codes to values. Calc first refills that dictionary from the input data and
 * may merge in values the service prefetches. It then loads the method's main formula and its
 * other formulas from the back office, caching both per instance, and evaluates either the main
 * formula or the requested variables. A code that has no value yet is computed from its formula
 * or, failing that, asked of the service. At the end, entries whose codes match output properties
 * are converted and copied into the output object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Engine.Fertilizing.BackOffice;
using Lanlavik.PV.Engine.Parser;

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Holds per-calculation state in instance fields: the value dictionary, the current formulas
    /// and the data being computed. The two formula caches outlive a single calculation. Nothing
    /// here locks, so calls that overlap on one instance would share and overwrite that state.
    /// </summary>
    public class BellatroFertiEngine : FertiEngineBase
    {
        /// <summary>
        /// Supplies the method id, the main formula code and prefetched values, and answers codes
        /// that have neither a value nor a formula. Initialize and GetFertiVariable re-initialize
        /// it with the input data. GetReferenceValue, CalcIntakeDose and GetFertiMethod call it
        /// without doing so.
        /// </summary>
        private readonly BellatroFertiEngineService _bellatroFertiEngineService;
        /// <summary>
        /// Receives this engine at construction. Formula nodes reach it through EvaluateNode, which
        /// turns its NotImplementedException and NotSupportedException into a null result instead
        /// of an error.
        /// </summary>
        private readonly Evaluator _evaluator;

        /// <summary>
        /// Formulas of the current method, taken from the cache or loaded by LoadFormulas.
        /// Initialize sets it to null, so GetFormula matches nothing until LoadFormulas has run
        /// again in the same Calc. A variable requested in between can only be answered from the
        /// dictionary or the service.
        /// </summary>
        private ComputedTreeCollection _formulas;
        /// <summary>
        /// Cache of formula collections keyed by method id. It lives as long as the instance, so a
        /// method's formulas are loaded from the back office once per instance, unless the load
        /// reports violations.
        /// </summary>
        private readonly Dictionary<Guid?, ComputedTreeCollection> _dictionaryVariableDescription;
        /// <summary>
        /// Main formula cache keyed by the main formula code alone, not by method. The first tree
        /// loaded for a code is reused by every later calculation whose service reports that same
        /// code. Only GetCurrentMainFormula fills it, and only after a load without violations.
        /// </summary>
        private readonly Dictionary<string, ComputedTree> _dictionaryMainFormulaCode;
        /// <summary>
        /// Working values of the current calculation under their variable codes: inputs copied by
        /// InitDictionaryValue, prefetched service values, formula results and stored service
        /// answers. The default comparer makes these lookups case-sensitive, unlike GetFormula. A
        /// key holding null counts as known for CalcFormula and GetVariableValue, but as missing
        /// for the output copy. The field is not readonly because Calc replaces the instance when
        /// it merges the prefetch.
        /// </summary>
        private Dictionary<string, object> _dictionaryValue;
        /// <summary>
        /// When false, Calc skips the service prefetch. GetFertiVariable turns it off only around
        /// its nested Calc and then sets it back to true.
        /// </summary>
        private bool _isPrefetchEnabled = true;

        /// <summary>
        /// Debug mode decides here, once, whether the trace stream and listener are created. Every
        /// trace write in this class is guarded by FertiDebug, so the listener is only used when it
        /// exists.
        /// </summary>
        public BellatroFertiEngine(bool debugMode)
        {
            FertiDebug = debugMode;
            _dictionaryValue = new Dictionary<string, object>();
            _dictionaryVariableDescription = new Dictionary<Guid?, ComputedTreeCollection>();
            _dictionaryMainFormulaCode = new Dictionary<string, ComputedTree>();
            _bellatroFertiEngineService = new BellatroFertiEngineService();
            // Created after the dictionaries and the service, so the engine it receives already
            // has its working state in place.
            _evaluator = new Evaluator(this);

            if (FertiDebug)
            {
                // The trace goes into an in-memory stream. The listener that writes to it is
                // registered with Trace.Listeners later, by Calc, not here.
                fertiTraceStream = new MemoryStream();
                fertiEngineListener = new TextWriterTraceListener(fertiTraceStream) { Name = "fertiEngineListener" };
            }
        }

        /// <summary>
        /// Prepares one calculation: clears the formula reference, gives the data a fresh output
        /// object, reloads the value dictionary from the input, and re-initializes the service with
        /// the same input and elements. The output object is replaced, not cleared, so anything
        /// written to the previous one is no longer reachable through fertiEngineData after this
        /// call. Calc calls this first. Called on its own, it leaves no formulas loaded.
        /// </summary>
        public override void Initialize(FertiEngineData fertiEngineData, FertiElements fertiElement)
        {
            // Reset so GetFormula cannot match formulas of the method used by a previous
            // calculation. LoadFormulas sets it again, from the cache or the back office, for the
            // current method.
            _formulas = null;
            fertiEngineData.FertiEngineDataOut = new FertiEngineDataOut();

            // The dictionary is filled before the service is initialized. InitDictionaryValue also
            // stores fertiEngineData on the instance, and both output copy methods read their
            // target through that stored reference later.
            InitDictionaryValue(fertiEngineData);
            _bellatroFertiEngineService.Init(fertiEngineData.FertiEngineDataIn, fertiElement);
            FertiElement = fertiElement;
        }

        /// <summary>
        /// Clears the dictionary and stores each input's Value under its variable code, null values
        /// included, so a null input is still a present key. Add throws on a repeated key, so each
        /// code may appear only once in this list. Every input property read here is dereferenced
        /// and must be set. Calc may then replace the dictionary with a merged copy, but the first
        /// entries of a calculation come from here.
        /// </summary>
        internal void InitDictionaryValue(FertiEngineData fertiEngineData)
        {
            FertiEngineData = fertiEngineData;
            // Clear keeps the current instance. Calc swaps it for a new merged dictionary
            // afterwards only when prefetch is on.
            _dictionaryValue.Clear();
            // The string is the code that formulas and the service use, not necessarily the
            // property name. Several entries below store a property under a different code, and
            // lookups match only the code.
            _dictionaryValue.Add("ActionStartingDate", FertiEngineData.FertiEngineDataIn.ActionStartingDate.Value);
            _dictionaryValue.Add("AssociatedPulse", FertiEngineData.FertiEngineDataIn.AssociatedPulse.Value);
            _dictionaryValue.Add("BRETOrganicIntakeFreq", FertiEngineData.FertiEngineDataIn.BRETOrganicIntakeFreq.Value);
            _dictionaryValue.Add("BurryingDelay", FertiEngineData.FertiEngineDataIn.BurryingDelay.Value);
            _dictionaryValue.Add("BurryingMode", FertiEngineData.FertiEngineDataIn.BurryingMode.Value);
            _dictionaryValue.Add("CanolaFreshWeightBegWinter", FertiEngineData.FertiEngineDataIn.CanolaFreshWeightBegWinter.Value);
            _dictionaryValue.Add("CanolaFreshWeightEndWinter", FertiEngineData.FertiEngineDataIn.CanolaFreshWeightEndWinter.Value);
            _dictionaryValue.Add("CanolaNBalanceStartNAbsKind", FertiEngineData.FertiEngineDataIn.CanolaNBalanceStartNAbsKind.Value);
            _dictionaryValue.Add("CaOMinus3MineralIntake", FertiEngineData.FertiEngineDataIn.CaOMinus3MineralIntake.Value);
            _dictionaryValue.Add("CaOMinus4MineralIntake", FertiEngineData.FertiEngineDataIn.CaOMinus4MineralIntake.Value);
            _dictionaryValue.Add("CaOMinus5MineralIntake", FertiEngineData.FertiEngineDataIn.CaOMinus5MineralIntake.Value);
            _dictionaryValue.Add("CaOPenultimateMineralIntake", FertiEngineData.FertiEngineDataIn.CaOPenultimateMineralIntake.Value);
            _dictionaryValue.Add("CaOPreviousMineralIntake", FertiEngineData.FertiEngineDataIn.CaOPreviousMineralIntake.Value);
            _dictionaryValue.Add("CEC", FertiEngineData.FertiEngineDataIn.CEC.Value);
            _dictionaryValue.Add("CenterBourgogneSoilCharacteristics", FertiEngineData.FertiEngineDataIn.CenterBourgogneSoilCharacteristics.Value);
            _dictionaryValue.Add("CerealsNBalanceStartNAbsKind", FertiEngineData.FertiEngineDataIn.CerealsNBalanceStartNAbsKind.Value);
            _dictionaryValue.Add("ClayContent", FertiEngineData.FertiEngineDataIn.ClayContent.Value);
            _dictionaryValue.Add("CNRatio", FertiEngineData.FertiEngineDataIn.CNRatio.Value);
            _dictionaryValue.Add("CoarseSilt", FertiEngineData.FertiEngineDataIn.CoarseSilt.Value);
            _dictionaryValue.Add("CornFemaleOccupancyCoeffLabel", FertiEngineData.FertiEngineDataIn.CornFemaleOccupancyCoeffLabel.Value);
            _dictionaryValue.Add("RapeFemaleOccupancyCoeffLabel", FertiEngineData.FertiEngineDataIn.RapeFemaleOccupancyCoeffLabel.Value);
            _dictionaryValue.Add("Crop", FertiEngineData.FertiEngineDataIn.Crop.Value);
            _dictionaryValue.Add("CropSystem", FertiEngineData.FertiEngineDataIn.CropSystem.Value);
            _dictionaryValue.Add("Department", FertiEngineData.FertiEngineDataIn.Department.Value);
            _dictionaryValue.Add("EastSoilCharacteristics", FertiEngineData.FertiEngineDataIn.EastSoilCharacteristics.Value);
            _dictionaryValue.Add("EstimatedRemains", FertiEngineData.FertiEngineDataIn.EstimatedRemains.Value);
            _dictionaryValue.Add("FertiFertilizer", FertiEngineData.FertiEngineDataIn.FertiFertilizer.Value);
            _dictionaryValue.Add("FertilizerEquivalenceCoeffOtherK", FertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherK.Value);
            _dictionaryValue.Add("FertilizerEquivalenceCoeffOtherN", FertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherN.Value);
            _dictionaryValue.Add("FertilizerEquivalenceCoeffOtherP", FertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherP.Value);
            _dictionaryValue.Add("FertilizerEquivalenceCoeffOtherMg", FertiEngineData.FertiEngineDataIn.FertilizerEquivalenceCoeffOtherMg.Value);
            _dictionaryValue.Add("FieldKind", FertiEngineData.FertiEngineDataIn.FieldKind.Value);
            _dictionaryValue.Add("FieldOctoberAprilPluvio", FertiEngineData.FertiEngineDataIn.FieldOctoberAprilPluvio.Value);
            _dictionaryValue.Add("FieldOctoberFebruaryPluvio", FertiEngineData.FertiEngineDataIn.FieldOctoberFebruaryPluvio.Value);
            _dictionaryValue.Add("FineSilt", FertiEngineData.FertiEngineDataIn.FineSilt.Value);
            _dictionaryValue.Add("GBRETPenultimateOrgIntakeSystem", FertiEngineData.FertiEngineDataIn.GBRETPenultimateOrgIntakeSystem.Value);
            _dictionaryValue.Add("HasPreviousSulfurIntakes", FertiEngineData.FertiEngineDataIn.HasPreviousSulfurIntakes.Value);
            _dictionaryValue.Add("HarvestingDate", FertiEngineData.FertiEngineDataIn.HarvestingDate.Value);
            _dictionaryValue.Add("HarvestYear", FertiEngineData.FertiEngineDataIn.HarvestYear.Value);
            _dictionaryValue.Add("HaulmStrippingDate", FertiEngineData.FertiEngineDataIn.HaulmStrippingDate.Value);
            _dictionaryValue.Add("H2OpH", FertiEngineData.FertiEngineDataIn.H2OpH.Value);
            _dictionaryValue.Add("HDDBeginDate", FertiEngineData.FertiEngineDataIn.HDDBeginDate.Value);
            _dictionaryValue.Add("HDDEndDate", FertiEngineData.FertiEngineDataIn.HDDEndDate.Value);
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherK", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherK.Value);
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherN", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherN.Value);
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherP", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherP.Value);
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherS", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherS.Value);
            // Key and property differ only in case (Mg versus MG). Lookups are case-sensitive, so
            // formulas must use the key's spelling.
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherMg", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherMG.Value);
            _dictionaryValue.Add("InclusiveDoseBeforeIntakeOtherCa", FertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherCa.Value);
            _dictionaryValue.Add("InputLittleStoneContent", FertiEngineData.FertiEngineDataIn.InputLittleStoneContent.Value);
            _dictionaryValue.Add("InputRemainsNH4Horizon1", FertiEngineData.FertiEngineDataIn.InputRemainsNH4Horizon1.Value);
            _dictionaryValue.Add("InputRemainsNH4Horizon2", FertiEngineData.FertiEngineDataIn.InputRemainsNH4Horizon2.Value);
            _dictionaryValue.Add("InputRemainsNO3Horizon1", FertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon1.Value);
            _dictionaryValue.Add("InputRemainsNO3Horizon2", FertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon2.Value);
            _dictionaryValue.Add("InputRemainsNO3Horizon3", FertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon3.Value);
            _dictionaryValue.Add("InputRemainsNO3Horizon4", FertiEngineData.FertiEngineDataIn.InputRemainsNO3Horizon4.Value);
            _dictionaryValue.Add("IrrigationConcentrationNO3", FertiEngineData.FertiEngineDataIn.IrrigationConcentrationNO3.Value);
            _dictionaryValue.Add("IrrigationConcentrationP2O5", FertiEngineData.FertiEngineDataIn.IrrigationConcentrationP2O5.Value);
            _dictionaryValue.Add("IrrigationQuantity", FertiEngineData.FertiEngineDataIn.IrrigationQuantity.Value);
            _dictionaryValue.Add("IsIrrigated", FertiEngineData.FertiEngineDataIn.IsIrrigated.Value);
            _dictionaryValue.Add("IsDrained", FertiEngineData.FertiEngineDataIn.IsDrained.Value);
            _dictionaryValue.Add("K2OPenultimateMineralIntake", FertiEngineData.FertiEngineDataIn.K2OPenultimateMineralIntake.Value);
            _dictionaryValue.Add("K2OPreviousMineralIntake", FertiEngineData.FertiEngineDataIn.K2OPreviousMineralIntake.Value);
            _dictionaryValue.Add("K2OSoilContent", FertiEngineData.FertiEngineDataIn.K2OSoilContent.Value);
            _dictionaryValue.Add("LammasShoot", FertiEngineData.FertiEngineDataIn.LammasShoot.Value);
            _dictionaryValue.Add("LammasShootStop", FertiEngineData.FertiEngineDataIn.LammasShootStop.Value);
            _dictionaryValue.Add("LinNBalanceStartDevelopment", FertiEngineData.FertiEngineDataIn.LinNBalanceStartDevelopment.Value);
            _dictionaryValue.Add("LinNBalanceStartNAbsKind", FertiEngineData.FertiEngineDataIn.LinNBalanceStartNAbsKind.Value);
            _dictionaryValue.Add("LivestockUnitDays", FertiEngineData.FertiEngineDataIn.LivestockUnitDays.Value);
            _dictionaryValue.Add("LivestockUnitFarmingMode", FertiEngineData.FertiEngineDataIn.LivestockUnitFarmingMode.Value);
            _dictionaryValue.Add("LorraineSoilCharacteristics", FertiEngineData.FertiEngineDataIn.LorraineSoilCharacteristics.Value);
            _dictionaryValue.Add("MainPlotCrop", FertiEngineData.FertiEngineDataIn.MainPlotCrop.Value);
            _dictionaryValue.Add("MarchCropState", FertiEngineData.FertiEngineDataIn.MarchCropState.Value);
            _dictionaryValue.Add("MassifCentralSoilCharacteristics", FertiEngineData.FertiEngineDataIn.MassifCentralSoilCharacteristics.Value);
            _dictionaryValue.Add("MeadowDestrSince10Years", FertiEngineData.FertiEngineDataIn.MeadowDestrSince10Years.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUse1", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse1.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUse2", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse2.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUse3", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUse3.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUseCode1", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode1.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUseCode2", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode2.Value);
            _dictionaryValue.Add("MeadowFarmingModeAppCoeffUseCode3", FertiEngineData.FertiEngineDataIn.MeadowFarmingModeAppCoeffUseCode3.Value);
            _dictionaryValue.Add("MeadowOrganicIntakeFreq", FertiEngineData.FertiEngineDataIn.MeadowOrganicIntakeFreq.Value);
            _dictionaryValue.Add("MgOPenultimateMineralIntake", FertiEngineData.FertiEngineDataIn.MgOPenultimateMineralIntake.Value);
            _dictionaryValue.Add("MgOPreviousMineralIntake", FertiEngineData.FertiEngineDataIn.MgOPreviousMineralIntake.Value);
            _dictionaryValue.Add("MgOSoilContent", FertiEngineData.FertiEngineDataIn.MgOSoilContent.Value);
            _dictionaryValue.Add("MinValueDose", FertiEngineData.FertiEngineDataIn.MinValueDose.Value);
            _dictionaryValue.Add("NAbsorbedCanola", FertiEngineData.FertiEngineDataIn.NAbsorbedCanola.Value);
            _dictionaryValue.Add("NAbsorbedCereals", FertiEngineData.FertiEngineDataIn.NAbsorbedCereals.Value);
            _dictionaryValue.Add("NAbsorbedLin", FertiEngineData.FertiEngineDataIn.NAbsorbedLin.Value);
            _dictionaryValue.Add("NBalanceStartDensity", FertiEngineData.FertiEngineDataIn.NBalanceStartDensity.Value);
            _dictionaryValue.Add("NBalanceStartingDate", FertiEngineData.FertiEngineDataIn.NBalanceStartingDate.Value);
            _dictionaryValue.Add("NextHDDBeginDate", FertiEngineData.FertiEngineDataIn.NextHDDBeginDate.Value);
            _dictionaryValue.Add("NextHDDEndDate", FertiEngineData.FertiEngineDataIn.NextHDDEndDate.Value);
            _dictionaryValue.Add("STDOrganicIntakeFreq", FertiEngineData.FertiEngineDataIn.STDOrganicIntakeFreq.Value);
            _dictionaryValue.Add("NH4Content", FertiEngineData.FertiEngineDataIn.NH4Content.Value);
            _dictionaryValue.Add("NumberOfTillers", FertiEngineData.FertiEngineDataIn.NumberOfTillers.Value);
            _dictionaryValue.Add("ObjectiveYield", FertiEngineData.FertiEngineDataIn.ObjectiveYield.Value);
            _dictionaryValue.Add("ObjectiveYieldDistribRate1", FertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate1.Value);
            _dictionaryValue.Add("ObjectiveYieldDistribRate2", FertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate2.Value);
            _dictionaryValue.Add("ObjectiveYieldDistribRate3", FertiEngineData.FertiEngineDataIn.ObjectiveYieldDistribRate3.Value);
            _dictionaryValue.Add("OrganicMatter", FertiEngineData.FertiEngineDataIn.OrganicMatter.Value);
            _dictionaryValue.Add("OrganicSupply", FertiEngineData.FertiEngineDataIn.OrganicSupply.Value);
            _dictionaryValue.Add("P2O5AnalysisKind", FertiEngineData.FertiEngineDataIn.P2O5AnalysisKind.Value);
            _dictionaryValue.Add("P2O5PenultimateMineralIntake", FertiEngineData.FertiEngineDataIn.P2O5PenultimateMineralIntake.Value);
            _dictionaryValue.Add("P2O5PreviousMineralIntake", FertiEngineData.FertiEngineDataIn.P2O5PreviousMineralIntake.Value);
            _dictionaryValue.Add("P2O5SoilContent", FertiEngineData.FertiEngineDataIn.P2O5SoilContent.Value);
            _dictionaryValue.Add("MeadowAge", FertiEngineData.FertiEngineDataIn.MeadowAge.Value);
            _dictionaryValue.Add("PenultimateCrop", FertiEngineData.FertiEngineDataIn.PenultimateCrop.Value);
            _dictionaryValue.Add("PenultimateDestructionDate", FertiEngineData.FertiEngineDataIn.PenultimateDestructionDate.Value);
            _dictionaryValue.Add("PenultimateHarvestYear", FertiEngineData.FertiEngineDataIn.PenultimateHarvestYear.Value);
            _dictionaryValue.Add("PenultimateHDDBeginDate", FertiEngineData.FertiEngineDataIn.PenultimateHDDBeginDate.Value);
            _dictionaryValue.Add("PenultimateHDDEndDate", FertiEngineData.FertiEngineDataIn.PenultimateHDDEndDate.Value);
            _dictionaryValue.Add("PenultimateMeadowKind", FertiEngineData.FertiEngineDataIn.PenultimateMeadowKind.Value);
            _dictionaryValue.Add("PenultimatePastureAge", FertiEngineData.FertiEngineDataIn.PenultimatePastureAge.Value);
            _dictionaryValue.Add("PenultimateResidues", FertiEngineData.FertiEngineDataIn.PenultimateResidues.Value);
            _dictionaryValue.Add("PenultimateYield", FertiEngineData.FertiEngineDataIn.PenultimateYield.Value);
            _dictionaryValue.Add("PenultimateYieldResidues", FertiEngineData.FertiEngineDataIn.PenultimateYieldResidues.Value);
            _dictionaryValue.Add("PenultMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.PenultMeadowFarmingMode.Value);
            _dictionaryValue.Add("PrevNBalanceStartingDate", FertiEngineData.FertiEngineDataIn.PrevNBalanceStartingDate.Value);
            _dictionaryValue.Add("PreviousClimaticConditions", FertiEngineData.FertiEngineDataIn.PreviousClimaticConditions.Value);
            _dictionaryValue.Add("PreviousCrop", FertiEngineData.FertiEngineDataIn.PreviousCrop.Value);
            _dictionaryValue.Add("PreviousDestructionDate", FertiEngineData.FertiEngineDataIn.PreviousDestructionDate.Value);
            _dictionaryValue.Add("PreviousDoseAfterIntake", FertiEngineData.FertiEngineDataIn.PreviousDoseAfterIntake.Value);
            _dictionaryValue.Add("PreviousHarvestYear", FertiEngineData.FertiEngineDataIn.PreviousHarvestYear.Value);
            _dictionaryValue.Add("Minus4HarvestYear", FertiEngineData.FertiEngineDataIn.Minus4HarvestYear.Value);
            _dictionaryValue.Add("Minus5HarvestYear", FertiEngineData.FertiEngineDataIn.Minus5HarvestYear.Value);
            _dictionaryValue.Add("PreviousHDDBeginDate", FertiEngineData.FertiEngineDataIn.PreviousHDDBeginDate.Value);
            _dictionaryValue.Add("PreviousHDDEndDate", FertiEngineData.FertiEngineDataIn.PreviousHDDEndDate.Value);
            _dictionaryValue.Add("PreviousIrrigationIntakes", FertiEngineData.FertiEngineDataIn.PreviousIrrigationIntakes.Value);
            _dictionaryValue.Add("PreviousMeadowKind", FertiEngineData.FertiEngineDataIn.PreviousMeadowKind.Value);
            // This code is also an output code in the reference-table copy. Because the key is
            // already set here, CalcFormula skips any formula with this code and GetVariableValue
            // returns this input value. The output therefore receives the input value, or nothing
            // when it is null.
            _dictionaryValue.Add("PreviousMineralizedNitrogen", FertiEngineData.FertiEngineDataIn.PreviousMineralizedNitrogen.Value);
            _dictionaryValue.Add("PreviousPastureAge", FertiEngineData.FertiEngineDataIn.PreviousPastureAge.Value);
            // Same situation as PreviousMineralizedNitrogen: this input code is also copied to the
            // output, so the output shows the input value unless that value is null.
            _dictionaryValue.Add("PreviousRemainsAfterWinter", FertiEngineData.FertiEngineDataIn.PreviousRemainsAfterWinter.Value);
            _dictionaryValue.Add("PreviousResidues", FertiEngineData.FertiEngineDataIn.PreviousResidues.Value);
            _dictionaryValue.Add("PreviousUndersownCrop", FertiEngineData.FertiEngineDataIn.PreviousUndersownCrop.Value);
            _dictionaryValue.Add("PreviousUndersownCropGrowthLevel", FertiEngineData.FertiEngineDataIn.PreviousUndersownCropGrowthLevel.Value);
            _dictionaryValue.Add("PreviousYield", FertiEngineData.FertiEngineDataIn.PreviousYield.Value);
            _dictionaryValue.Add("PreviousYieldResidues", FertiEngineData.FertiEngineDataIn.PreviousYieldResidues.Value);
            _dictionaryValue.Add("PrevMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.PrevMeadowFarmingMode.Value);
            _dictionaryValue.Add("PrevUndersownCropDestructDate", FertiEngineData.FertiEngineDataIn.PrevUndersownCropDestructDate.Value);
            _dictionaryValue.Add("PulseCropRate", FertiEngineData.FertiEngineDataIn.PulseCropRate.Value);
            _dictionaryValue.Add("RaisingDate", FertiEngineData.FertiEngineDataIn.RaisingDate.Value);
            _dictionaryValue.Add("RegionLevel1", FertiEngineData.FertiEngineDataIn.RegionLevel1.Value);
            _dictionaryValue.Add("RemainsDataSourceKind", FertiEngineData.FertiEngineDataIn.RemainsDataSourceKind.Value);
            _dictionaryValue.Add("ResiduesBurrying10YearsFreq", FertiEngineData.FertiEngineDataIn.ResiduesBurrying10YearsFreq.Value);
            _dictionaryValue.Add("SoilAnalysisDate", FertiEngineData.FertiEngineDataIn.SoilAnalysisDate.Value);
            // GetReferenceValue writes its MaxSoilRootingDepth result into this input, so the next
            // Initialize stores that depth here under SoilDepth.
            _dictionaryValue.Add("SoilDepth", FertiEngineData.FertiEngineDataIn.SoilDepth.Value);
            _dictionaryValue.Add("SoilKind", FertiEngineData.FertiEngineDataIn.SoilKind.Value);
            _dictionaryValue.Add("SowingDate", FertiEngineData.FertiEngineDataIn.SowingDate.Value);
            _dictionaryValue.Add("SupplyUnitKind", FertiEngineData.FertiEngineDataIn.SupplyUnitKind.Value);
            _dictionaryValue.Add("Surface", FertiEngineData.FertiEngineDataIn.Surface.Value);
            _dictionaryValue.Add("TotalCaCO3Content", FertiEngineData.FertiEngineDataIn.TotalCaCO3Content.Value);
            _dictionaryValue.Add("TotalCarbon", FertiEngineData.FertiEngineDataIn.TotalCarbon.Value);
            _dictionaryValue.Add("UndersownCrop", FertiEngineData.FertiEngineDataIn.UndersownCrop.Value);
            _dictionaryValue.Add("UndersownCrop10YearsFreq", FertiEngineData.FertiEngineDataIn.UndersownCrop10YearsFreq.Value);
            _dictionaryValue.Add("UndersownCropDestructionDate", FertiEngineData.FertiEngineDataIn.UndersownCropDestructionDate.Value);
            _dictionaryValue.Add("UndersownCropGrowthLevel", FertiEngineData.FertiEngineDataIn.UndersownCropGrowthLevel.Value);
            _dictionaryValue.Add("UsefulTank", FertiEngineData.FertiEngineDataIn.UsefulTank.Value);
            _dictionaryValue.Add("Variety", FertiEngineData.FertiEngineDataIn.Variety.Value);
            _dictionaryValue.Add("WinterPluviometry", FertiEngineData.FertiEngineDataIn.WinterPluviometry.Value);
            _dictionaryValue.Add("WorkedSurface", FertiEngineData.FertiEngineDataIn.WorkedSurface.Value);
            _dictionaryValue.Add("VarietyOutlet", FertiEngineData.FertiEngineDataIn.VarietyOutlet.Value);
            _dictionaryValue.Add("AugustPluvioField", FertiEngineData.FertiEngineDataIn.AugustPluvioField.Value);
            _dictionaryValue.Add("SeptemberPluvioField", FertiEngineData.FertiEngineDataIn.SeptemberPluvioField.Value);
            _dictionaryValue.Add("OctoberPluvioField", FertiEngineData.FertiEngineDataIn.OctoberPluvioField.Value);
            _dictionaryValue.Add("NovemberPluvioField", FertiEngineData.FertiEngineDataIn.NovemberPluvioField.Value);
            _dictionaryValue.Add("DecemberPluvioField", FertiEngineData.FertiEngineDataIn.DecemberPluvioField.Value);
            _dictionaryValue.Add("JanuaryPluvioField", FertiEngineData.FertiEngineDataIn.JanuaryPluvioField.Value);
            _dictionaryValue.Add("FebruaryPluvioField", FertiEngineData.FertiEngineDataIn.FebruaryPluvioField.Value);
            _dictionaryValue.Add("MarchPluvioField", FertiEngineData.FertiEngineDataIn.MarchPluvioField.Value);
            _dictionaryValue.Add("PluvioApril", FertiEngineData.FertiEngineDataIn.PluvioApril.Value);
            _dictionaryValue.Add("PluvioMay", FertiEngineData.FertiEngineDataIn.PluvioMay.Value);
            _dictionaryValue.Add("PluvioJune", FertiEngineData.FertiEngineDataIn.PluvioJune.Value);
            _dictionaryValue.Add("PluvioJuly", FertiEngineData.FertiEngineDataIn.PluvioJuly.Value);
            _dictionaryValue.Add("PluvioYear", FertiEngineData.FertiEngineDataIn.PluvioYear.Value);
            // Stored under FineSandContent, not the property name. The coarse sand entry below is
            // renamed the same way.
            _dictionaryValue.Add("FineSandContent", FertiEngineData.FertiEngineDataIn.FineSand.Value);
            _dictionaryValue.Add("CoarseSandContent", FertiEngineData.FertiEngineDataIn.CoarseSand.Value);
            _dictionaryValue.Add("NextCrop", FertiEngineData.FertiEngineDataIn.NextCrop.Value);
            _dictionaryValue.Add("PostNextCrop", FertiEngineData.FertiEngineDataIn.PostNextCrop.Value);
            _dictionaryValue.Add("SamplingDepth", FertiEngineData.FertiEngineDataIn.SamplingDepth.Value);
            _dictionaryValue.Add("LimingDepth", FertiEngineData.FertiEngineDataIn.LimingDepth.Value);
            _dictionaryValue.Add("FertilizerId", FertiEngineData.FertiEngineDataIn.FertilizerId.Value);
            _dictionaryValue.Add("TotalNitrogenContent", FertiEngineData.FertiEngineDataIn.TotalNitrogenContent.Value);
            _dictionaryValue.Add("P2O5ContentFertilizer", FertiEngineData.FertiEngineDataIn.P2O5ContentFertilizer.Value);
            _dictionaryValue.Add("K2OContentFertilizer", FertiEngineData.FertiEngineDataIn.K2OContentFertilizer.Value);
            _dictionaryValue.Add("CaOContentFertilizer", FertiEngineData.FertiEngineDataIn.CaOContentFertilizer.Value);
            _dictionaryValue.Add("FertiSupplyKind", FertiEngineData.FertiEngineDataIn.FertiSupplyKind.Value);
            _dictionaryValue.Add("ActionStatus", FertiEngineData.FertiEngineDataIn.ActionStatus.Value);
            // FineSilt and CoarseSilt are stored a second time under these codes, so both
            // spellings resolve to the same input value.
            _dictionaryValue.Add("FineSiltContent", FertiEngineData.FertiEngineDataIn.FineSilt.Value);
            _dictionaryValue.Add("CoarseSiltContent", FertiEngineData.FertiEngineDataIn.CoarseSilt.Value);
            _dictionaryValue.Add("MainMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.MainMeadowFarmingMode.Value);
            _dictionaryValue.Add("GBRETPenultimatePastureAge", FertiEngineData.FertiEngineDataIn.GBRETPenultimatePastureAge.Value);
            _dictionaryValue.Add("GBRETPenultMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.GBRETPenultMeadowFarmingMode.Value);
            _dictionaryValue.Add("GBRETPreviousPastureAge", FertiEngineData.FertiEngineDataIn.GBRETPreviousPastureAge.Value);
            _dictionaryValue.Add("PreviousYearsMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.PreviousYearsMeadowFarmingMode.Value);
            _dictionaryValue.Add("GBRETPrevMeadowFarmingMode", FertiEngineData.FertiEngineDataIn.GBRETPrevMeadowFarmingMode.Value);
            _dictionaryValue.Add("GBRETPulseCropRate", FertiEngineData.FertiEngineDataIn.GBRETPulseCropRate.Value);
            _dictionaryValue.Add("MeslinPulse", FertiEngineData.FertiEngineDataIn.MeslinPulse.Value);
            _dictionaryValue.Add("GBRETCropSystem", FertiEngineData.FertiEngineDataIn.GBRETCropSystem.Value);
            _dictionaryValue.Add("MeadowNBalanceStartDevelopment", FertiEngineData.FertiEngineDataIn.MeadowNBalanceStartDevelopment.Value);
            _dictionaryValue.Add("AntePenultimateHarvestYear", FertiEngineData.FertiEngineDataIn.AntePenultimateHarvestYear.Value);
            _dictionaryValue.Add("IsNInclusiveDoseModified", FertiEngineData.FertiEngineDataIn.IsNInclusiveDoseModified.Value);
            _dictionaryValue.Add("GBRETUndersownCropPulseCropRate", FertiEngineData.FertiEngineDataIn.GBRETUndersownCropPulseCropRate.Value);
            _dictionaryValue.Add("GBRETSecondaryCropPulseCropRate", FertiEngineData.FertiEngineDataIn.GBRETSecondaryCropPulseCropRate.Value);
            _dictionaryValue.Add("HasVegetableRotation", FertiEngineData.FertiEngineDataIn.HasVegetableRotation.Value);
            _dictionaryValue.Add("IsIrrigatedPrevious", FertiEngineData.FertiEngineDataIn.IsIrrigatedPrevious.Value);
            _dictionaryValue.Add("RemainsBegWinter", FertiEngineData.FertiEngineDataIn.RemainsBegWinter.Value);
            _dictionaryValue.Add("GBRETUndersownCropKind", FertiEngineData.FertiEngineDataIn.GBRETUndersownCropKind.Value);
        }

        /// <summary>
        /// Runs one calculation: Initialize, optional prefetch merge, main formula lookup, formula
        /// loading, evaluation, then the two output copies. It returns early, leaving the empty
        /// output created by Initialize, when the main formula lookup reports violations or finds
        /// no main formula, or when formula loading reports violations. The BusinessResult holding
        /// those violations is local and is not returned. A non-empty fertiVariables evaluates
        /// those variables instead of the main formula.
        /// </summary>
        public override void Calc(Guid fertiPlotId, FertiElements fertiElement, FertiEngineData fertiEngineData, List<string> fertiVariables = null)
        {
            // A new back office data service for each call. What it loads survives across calls
            // only through this engine's two formula dictionaries.
            var boDalService = new BOFertiDalService();
            BusinessResult businessResult = new BusinessResult();

            var stopWatch = new Stopwatch();

            Initialize(fertiEngineData, fertiElement);

            // The merge is a Union of key/value pairs. A prefetched pair equal in key and value to
            // an existing one is kept once. A prefetched key already present with a different
            // value yields two pairs, and ToDictionary then throws on the duplicate key.
            // Prefetched codes must therefore not clash with input codes. Each prefetched item
            // contributes its inner Value, so the dictionary holds plain values, as it does for
            // inputs.
            if (_isPrefetchEnabled)
            {
                var prefetchDico = _bellatroFertiEngineService.PrefetchData(fertiEngineData);

                _dictionaryValue = _dictionaryValue.Union(
                        prefetchDico.ToDictionary(item => item.Key, item => item.Value.Value))
                    .ToDictionary(item => item.Key, item => item.Value);
            }

            // Looked up before the debug header so the header can name the main formula code.
            // Whether a main formula was found is only checked after the header has been written.
            var (mainFormulaCode, mainFormula) = GetCurrentMainFormula(boDalService, businessResult);

            // Trace.Listeners is process-wide. The listener is added only if absent, and
            // Trace.Indent and Trace.Unindent reach it only while it is registered there. Its
            // indent level is set back to zero at the start of each calculation.
            if (FertiDebug)
            {
                if (!Trace.Listeners.Contains(fertiEngineListener))
                {
                    Trace.Listeners.Add(fertiEngineListener);
                }

                // Started only in debug mode, after the prefetch and the main formula lookup. The
                // reported time covers formula loading, evaluation and the output copies, but not
                // those earlier steps.
                stopWatch.Start();
                fertiEngineListener.IndentLevel = 0;
                fertiEngineListener.WriteLine("");
                fertiEngineListener.WriteLine("");
                fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Le {0} demande du calcul de la parcelle : {1}",
                    DateTime.Now.ToString(CultureInfo.CurrentCulture), fertiPlotId.ToString()), outputDebugStringCategory);
                fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Formule de poste principale : {0}", mainFormulaCode), outputDebugStringCategory);
                fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Méthode de calcul fumure : {0}",
                    _bellatroFertiEngineService.MethodCode), outputDebugStringCategory);
                Trace.Indent();
            }

            // Any of these leaves mainFormula null: an empty main formula code, a method id that
            // is null or empty while the code is not cached, or a failed load. All of them end the
            // calculation here with an empty output.
            if (businessResult.HasViolations() || mainFormula == null)
            {
                return;
            }

            // Formulas are loaded only after the main formula check, so a calculation without a
            // main formula never touches the formula cache. Their violations are merged into the
            // same local result.
            businessResult.Merge(LoadFormulas(boDalService));
            if (businessResult.HasViolations())
            {
                return;
            }

            var fertiFormulas = GetFormulas(fertiVariables, mainFormula);

            // Formulas are evaluated in list order. A formula whose code already holds a value,
            // whether from an input, the prefetch or an earlier evaluation, is skipped by
            // CalcFormula.
            foreach (var formula in fertiFormulas)
            {
                CalcFormula(formula);
            }
            // Both copies read the finished dictionary, so they must run after every formula. The
            // reference-table copy runs second and writes again to the properties both lists
            // share, with the same values.
            UpdateFertiEngineDataOutToFormulas();
            UpdateFertiEngineDataOutToReferenceTables();
            
            if (FertiDebug)
            {
                stopWatch.Stop();
                // The elapsed time is the TimeSpan's default text. The surrounding format calls
                // add no formatting of their own.
                fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, @"Temps d'exécution du calcul : " + string.Format(CultureInfo.CurrentCulture, stopWatch.Elapsed.ToString())), outputDebugStringCategory);
                Trace.Unindent();
            }
        }

        /// <summary>
        /// Chooses the formulas to evaluate. With a non-empty list, each code is matched through
        /// GetFormula, and codes without a formula are dropped. For example, ["TotalDose",
        /// "Unknown"] yields one formula when only TotalDose has one. A list of unknown codes
        /// yields an empty collection, so Calc evaluates nothing, but the output copies still run
        /// and pick up input and prefetched values whose codes match output properties. A null or
        /// empty list means the main formula alone.
        /// </summary>
        private ComputedTreeCollection GetFormulas(List<string> fertiVariables, ComputedTree mainFormula)
        {
            var resultFormulas = new ComputedTreeCollection();

            if (fertiVariables != null && fertiVariables.Count > 0)
            {
                foreach (var fertiVariable in fertiVariables)
                {
                    ComputedTree formula = GetFormula(fertiVariable);
                    if (formula != null)
                    {
                        resultFormulas.Add(formula);
                    }
                }
            }
            else
            {
                resultFormulas.Add(mainFormula);
            }
            return resultFormulas;
        }

        /// <summary>
        /// Sets _formulas for the current method id, from the cache when present, otherwise from
        /// the back office with MainFormula false. TryGetValue sets _formulas to null on a miss
        /// before the load replaces it. Only a load without violations that returns a non-null
        /// collection is cached, so a failed load is tried again on the next calculation. The
        /// load's violations are returned for Calc to merge.
        /// </summary>
        private BusinessResult LoadFormulas(BOFertiDalService boDalService)
        {
            BusinessResult businessResult = new BusinessResult();
            if (!_dictionaryVariableDescription.TryGetValue(_bellatroFertiEngineService.MethodId, out _formulas))
            {
                var fertiEngineFilter = new FertiEngineFilter()
                {
                    FertiInfoLevel = FertiInfoLevels.FormulaTextInfo | FertiInfoLevels.ComputedTree,
                    MainFormula = false,
                    MethodId = _bellatroFertiEngineService.MethodId
                };
                // The load reports its problems through businessResult rather than by throwing, so
                // the violation check below decides both caching and the caller's early return.
                _formulas = boDalService.LoadFormulas(fertiEngineFilter, businessResult);
                if (!businessResult.HasViolations() && _formulas != null)
                {
                    _dictionaryVariableDescription.Add(_bellatroFertiEngineService.MethodId, _formulas);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the service's main formula code together with its tree. The tree comes from the
        /// code-keyed cache or, when the method id is neither null nor empty, from a back office
        /// load with MainFormula true. With an empty code, or an uncached code and no usable method
        /// id, the tree is null. Load violations go into the caller's businessResult and leave the
        /// tree null, and nothing is cached.
        /// </summary>
        private Tuple<string, ComputedTree> GetCurrentMainFormula(BOFertiDalService boDalService, BusinessResult businessResult)
        {
            ComputedTree mainFormula = null;
            string mainFormulaCode = _bellatroFertiEngineService.MainFormulaCode;
            // An empty code skips both the cache and the load. A cached code skips the load,
            // because TryGetValue has already filled mainFormula.
            if (!string.IsNullOrEmpty(mainFormulaCode) && !_dictionaryMainFormulaCode.TryGetValue(mainFormulaCode, out mainFormula))
            {
                if (_bellatroFertiEngineService.MethodId != null && _bellatroFertiEngineService.MethodId != Guid.Empty)
                {
                    var fertiEngineFilter = new FertiEngineFilter {
                        FertiInfoLevel = FertiInfoLevels.FormulaTextInfo | FertiInfoLevels.ComputedTree,
                        MainFormula = true,
                        MethodId = _bellatroFertiEngineService.MethodId
                    };
                    ComputedTreeCollection searchFomula = boDalService.LoadFormulas(fertiEngineFilter, businessResult);
                    if (!businessResult.HasViolations())
                    {
                        // The first formula of the collection is taken as the main one, so a load
                        // without violations must return at least one formula.
                        mainFormula = searchFomula[0];
                        // Add cannot collide here: the TryGetValue above missed this code in the
                        // same call.
                        _dictionaryMainFormulaCode.Add(mainFormulaCode, mainFormula);
                    }
                }
            }

            return new Tuple<string, ComputedTree>(mainFormulaCode, mainFormula);
        }

        /// <summary>
        /// First output copy. For each pair, the dictionary entry under the code, if present and
        /// non-null, is converted to the property's type and assigned through the lambda. A missing
        /// or null entry leaves the property as the fresh output object has it. A value that cannot
        /// be converted throws and stops the copy, leaving later properties unset. The lambda's
        /// declared parameter type picks the overload: decimal, string and DateTime have their own,
        /// while int, short and bool use the generic one.
        /// </summary>
        private void UpdateFertiEngineDataOutToFormulas()
        {
            FertiEngineDataOut fedOut = FertiEngineData.FertiEngineDataOut;
            // The string is the dictionary key and must match the variable code exactly, including
            // case. The property named on the left is chosen independently of it.
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ActionAppCoeffUse                           = value;}, "ActionAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ActionMineralIntakeDose                     = value;}, "ActionMineralIntakeDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ActionOrganicIntakeDose                     = value;}, "ActionOrganicIntakeDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ActionStartingDateHDD                       = value;}, "ActionStartingDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AnalyzedRemains                             = value;}, "AnalyzedRemains");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AppCoeffUse                                 = value;}, "AppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BeginDateHDD                                = value;}, "BeginDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.Betw2xImpassAnd3xImpassEMC                  = value;}, "Betw2xImpassAnd3xImpassEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BetwImpassAnd10And2xImpassEMC               = value;}, "BetwImpassAnd10And2xImpassEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BetwImpassAndImpassAnd10EMC                 = value;}, "BetwImpassAndImpassAnd10EMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BetwImpassMinus10AndImpassEMC               = value;}, "BetwImpassMinus10AndImpassEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BetwReinfAndImpassMinus10EMC                = value;}, "BetwReinfAndImpassMinus10EMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CanolaBeginningWinterNAbsorbed              = value;}, "CanolaBeginningWinterNAbsorbed");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CanolaEndWinterNAbsorbed                    = value;}, "CanolaEndWinterNAbsorbed");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CanolaRefNBalanceStartNAbsorbed             = value;}, "CanolaRefNBalanceStartNAbsorbed");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ClayCoeff                                   = value;}, "ClayCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputedMineralSupplyDose                   = value;}, "ComputedMineralSupplyDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputedOrganicSupplyDose                   = value;}, "ComputedOrganicSupplyDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputedRemains                             = value;}, "ComputedRemains");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputeMeadowDestrEffectPenult              = value;}, "ComputeMeadowDestrEffectPenult");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputeMeadowDestrEffectPenultClover        = value;}, "ComputeMeadowDestrEffectPenultClover");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputeMeadowDestrEffectPrev                = value;}, "ComputeMeadowDestrEffectPrev");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ComputeMeadowDestrEffectPrevClover          = value;}, "ComputeMeadowDestrEffectPrevClover");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CropMajorFertiContent                       = value;}, "CropMajorFertiContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CropNeeds                                   = value;}, "CropNeeds");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CropNeedsCoeff                              = value;}, "CropNeedsCoeff");
            // String targets use Convert.ToString with the invariant culture, so a numeric result
            // such as 1.5 is written as "1.5" whatever the machine's culture.
            SetPropertyFromDictionaryValue((string            value) => { fedOut.CropNeedsKind                               = value;}, "CropNeedsKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CropRequirement                             = value;}, "CropRequirement");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.CropSeasonKind                              = value;}, "CropSeasonKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CropSkipThresholdContent                    = value;}, "CropSkipThresholdContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CulturalPlotHistoryFact                     = value;}, "CulturalPlotHistoryFact");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.DefaultFertilizerEquivCoef                  = value;}, "DefaultFertilizerEquivCoef");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.DefaultRootingDepth                         = value;}, "DefaultRootingDepth");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.DoseAfterIntake                             = value;}, "DoseAfterIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.DoseBeforeIntake                            = value;}, "DoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.EMC                                         = value;}, "EMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.EndAbsorbDateHDD                            = value;}, "EndAbsorbDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.EndAbsorbToActionStartHDD                   = value;}, "EndAbsorbToActionStartHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.EndAbsorbToDestrUndersownCropMineral        = value;}, "EndAbsorbToDestrUndersownCropMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.EndDateHDD                                  = value;}, "EndDateHDD");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.FertiCropBotanicalSpecies                   = value;}, "FertiCropBotanicalSpecies");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerEquivalenceCoeff                  = value;}, "FertilizerEquivalenceCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerEquivCoeffNoInjectedBret          = value;}, "FertilizerEquivCoeffNoInjectedBret");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerEquivCoeff                        = value;}, "FertilizerEquivCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerIntakeEffects                     = value;}, "FertilizerIntakeEffects");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FirstOctoberMin                             = value;}, "FirstOctoberMin");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.Greater3xImpassEMC                          = value;}, "Greater3xImpassEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GreaterMaxSoilContentEMC                    = value;}, "GreaterMaxSoilContentEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NullEMC                                     = value;}, "NullEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.HumusMineralisation                         = value;}, "HumusMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.HumusMineralisationHDD                      = value;}, "HumusMineralisationHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.InclusiveDoseBeforeIntake                   = value;}, "InclusiveDoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.InclusiveDoseBeforeIntakeCrop               = value;}, "InclusiveDoseBeforeIntakeCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.IrrigationIntakes                           = value;}, "IrrigationIntakes");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.IrrigationIntakesPhosphorus                 = value;}, "IrrigationIntakesPhosphorus");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.K2OPenultimateEffectiveIntake               = value;}, "K2OPenultimateEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.K2OPreviousEffectiveIntake                  = value;}, "K2OPreviousEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LargeCropHumusMineralisation                = value;}, "LargeCropHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LargeCropNeedsCoeffByYield                  = value;}, "LargeCropNeedsCoeffByYield");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.LargeCropNeedsKind                          = value;}, "LargeCropNeedsKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LessThanReinfTreshContentEMC               = value;}, "LessThanReinfTreshContentEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LimestoneCoeff                              = value;}, "LimestoneCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LittleStoneContent                          = value;}, "LittleStoneContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MainOffset                                  = value;}, "MainOffset");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MaxDoseByCropForCurrentCrop                 = value;}, "MaxDoseByCropForCurrentCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MaxTotalDose                                = value;}, "MaxTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowAppCoeffUse                           = value;}, "MeadowAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowDestrEffect                           = value;}, "MeadowDestrEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowNContent                              = value;}, "MeadowNContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowNeedsCoeff                            = value;}, "MeadowNeedsCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowNExported                             = value;}, "MeadowNExported");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MinCoeff                                    = value;}, "MinCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MineralFertilizerEquivCoeffN                = value;}, "MineralFertilizerEquivCoeffN");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MineralIntakeDose                           = value;}, "MineralIntakeDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MinTotalDose                                = value;}, "MinTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NBalanceStartDateHDD                        = value;}, "NBalanceStartDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NBalanceStartNAbsorbed                      = value;}, "NBalanceStartNAbsorbed");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NBalanceStartToActionStartHDD               = value;}, "NBalanceStartToActionStartHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NextBeginDateHDD                            = value;}, "NextBeginDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NH4VolatilizationRate                       = value;}, "NH4VolatilizationRate");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NIntakeAfterNBalanceStartContent            = value;}, "NIntakeAfterNBalanceStartContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NIntakeBeforNBalanceStartContent            = value;}, "NIntakeBeforNBalanceStartContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.Nitrogen                                    = value;}, "Nitrogen");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NoteOrgMatterIntake                         = value;}, "NoteOrgMatterIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.OrganicIntakeAmmoniaContent                 = value;}, "OrganicIntakeAmmoniaContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.OrganicIntakeDose                           = value;}, "OrganicIntakeDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.OrganicIntakeNOrganicContent                = value;}, "OrganicIntakeNOrganicContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.OrganicsContributionRemainsAfterWinter      = value;}, "OrganicsContributionRemainsAfterWinter");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.P2O5MaxContent                              = value;}, "P2O5MaxContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.P2O5PenultimateEffectiveIntake              = value;}, "P2O5PenultimateEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.P2O5PreviousEffectiveIntake                 = value;}, "P2O5PreviousEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PastureIntake                               = value;}, "PastureIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultCropDestrDateHDD                      = value;}, "PenultCropDestrDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultCropMajorFertiContent                 = value;}, "PenultCropMajorFertiContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultCropSkipThresholdContent              = value;}, "PenultCropSkipThresholdContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateCropRequirement                  = value;}, "PenultimateCropRequirement");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateCropResiduesContent              = value;}, "PenultimateCropResiduesContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateEMC                               = value;}, "PenultimateEMC");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.PenultimateFertiCropBotanicalSpecies        = value;}, "PenultimateFertiCropBotanicalSpecies");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateIntake                           = value;}, "PenultimateIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimatePastureAgeFactor                 = value;}, "PenultimatePastureAgeFactor");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimatePostponement                     = value;}, "PenultimatePostponement");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateTheoreticalAmount                = value;}, "PenultimateTheoreticalAmount");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateTheoricalTotalDose               = value;}, "PenultimateTheoricalTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateYearsWithoutKK2OIntake           = value;}, "PenultimateYearsWithoutKK2OIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateYearsWithoutP2O5Intake           = value;}, "PenultimateYearsWithoutP2O5Intake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultMaxDoseByCrop                         = value;}, "PenultMaxDoseByCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultMeadowDestrEffectHDD1                 = value;}, "PenultMeadowDestrEffectHDD1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultMeadowDestrEffectHDD2                 = value;}, "PenultMeadowDestrEffectHDD2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultMeadowDestrToAbsorbMineral            = value;}, "PenultMeadowDestrToAbsorbMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultMeadowFarmingModeFactor               = value;}, "PenultMeadowFarmingModeFactor");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultNBalStartMeadowDestrMineral           = value;}, "PenultNBalStartMeadowDestrMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultReinforcementTreshContent             = value;}, "PenultReinforcementTreshContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultResiduesOffset                        = value;}, "PenultResiduesOffset");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultTotalDose                             = value;}, "PenultTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevCropMajorFertiContent                   = value;}, "PrevCropMajorFertiContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropDestrDateHDD                    = value;}, "PreviousCropDestrDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropNeeds                           = value;}, "PreviousCropNeeds");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.PreviousCropNeedsKind                       = value;}, "PreviousCropNeedsKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropPreviousEndDateHDD              = value;}, "PreviousCropPreviousEndDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropRequirement                     = value;}, "PreviousCropRequirement");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropResiduesContent                 = value;}, "PreviousCropResiduesContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousCropSkipThresholdContent            = value;}, "PreviousCropSkipThresholdContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousEMC                                 = value;}, "PreviousEMC");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousEndDateHDD                          = value;}, "PreviousEndDateHDD");
            SetPropertyFromDictionaryValue((string            value) => { fedOut.PreviousFertiCropBotanicalSpecies           = value;}, "PreviousFertiCropBotanicalSpecies");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousHumusMineralisation                 = value;}, "PreviousHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousInclusiveDoseBeforeIntake           = value;}, "PreviousInclusiveDoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousIntake                              = value;}, "PreviousIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousMaxDoseByCrop                       = value;}, "PreviousMaxDoseByCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousMeadowDestrEffect1                  = value;}, "PreviousMeadowDestrEffect1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousMineralisation                      = value;}, "PreviousMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousNitrogenBalance                     = value;}, "PreviousNitrogenBalance");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousNitrogenMaintenanceType             = value;}, "PreviousNitrogenMaintenanceType");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousOrganicIntakeDose                   = value;}, "PreviousOrganicIntakeDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousPastureAgeFactor                    = value;}, "PreviousPastureAgeFactor");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousPostponement                        = value;}, "PreviousPostponement");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousResiduesOffset                      = value;}, "PreviousResiduesOffset");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousTheoreticalAmount                   = value;}, "PreviousTheoreticalAmount");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousTheoricalTotalDose                  = value;}, "PreviousTheoricalTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousYearsWithoutK2OIntake               = value;}, "PreviousYearsWithoutK2OIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousYearsWithoutP2O5Intake              = value;}, "PreviousYearsWithoutP2O5Intake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevMeadowDayDestrToAbsorbMineral           = value;}, "PrevMeadowDayDestrToAbsorbMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevMeadowDestrEffectHDD1                   = value;}, "PrevMeadowDestrEffectHDD1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevMeadowDestrEffectHDD2                   = value;}, "PrevMeadowDestrEffectHDD2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevMeadowFarmingModeFactor                 = value;}, "PrevMeadowFarmingModeFactor");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevNBalStartMeadowDestrMineral             = value;}, "PrevNBalStartMeadowDestrMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevOrgMatterIntakeEffect                   = value;}, "PrevOrgMatterIntakeEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevReinforcementTreshContent               = value;}, "PrevReinforcementTreshContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevResiduesEffect                          = value;}, "PrevResiduesEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevTotalDose                               = value;}, "PrevTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PulseCropEffect                             = value;}, "PulseCropEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RefNoteOrgMatterIntake                      = value;}, "RefNoteOrgMatterIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowRefOrgMatterIntake                    = value;}, "MeadowRefOrgMatterIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GBRETGCRefOrgMatterIntake                   = value;}, "GBRETGCRefOrgMatterIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ReinforcementTreshContent                   = value;}, "ReinforcementTreshContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsAfterHarvest                         = value;}, "RemainsAfterHarvest");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsAfterHarvestSoilKind                 = value;}, "RemainsAfterHarvestSoilKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsAfterHarvestWheatOnWheat             = value;}, "RemainsAfterHarvestWheatOnWheat");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsAfterWinter                          = value;}, "RemainsAfterWinter");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsAfterWinterCoef                      = value;}, "RemainsAfterWinterCoef");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNH4Horizon1                          = value;}, "RemainsNH4Horizon1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNH4Horizon2                          = value;}, "RemainsNH4Horizon2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNO3Horizon1                          = value;}, "RemainsNO3Horizon1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNO3Horizon2                          = value;}, "RemainsNO3Horizon2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNO3Horizon3                          = value;}, "RemainsNO3Horizon3");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RemainsNO3Horizon4                          = value;}, "RemainsNO3Horizon4");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ResiduesNetMineralisation                   = value;}, "ResiduesNetMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RootingDepth                                = value;}, "RootingDepth");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.SoilDepthForHumusMineral                    = value;}, "SoilDepthForHumusMineral");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.SoilOrganicNStock                           = value;}, "SoilOrganicNStock");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.SoilOrganicNStockMinCoeffRetained           = value;}, "SoilOrganicNStockMinCoeffRetained");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.StartingActionToEndAbsorbNOrg               = value;}, "StartingActionToEndAbsorbNOrg");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.StartingActionToNBalanceStartNOrg           = value;}, "StartingActionToNBalanceStartNOrg");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.TheoricalTotalDose                          = value;}, "TheoricalTotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.TheoricDoseBeforeIntake                     = value;}, "TheoricDoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.TotalDose                                   = value;}, "TotalDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropBurryingMineralPart            = value;}, "UndersownCropBurryingMineralPart");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropDestrDateHDD                   = value;}, "UndersownCropDestrDateHDD");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropEffect                         = value;}, "UndersownCropEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropEffectContent                  = value;}, "UndersownCropEffectContent");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropEffectHDD1                     = value;}, "UndersownCropEffectHDD1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropEffectHDD2                     = value;}, "UndersownCropEffectHDD2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.UndersownCropNRedeliveryCoeff               = value;}, "UndersownCropNRedeliveryCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.YearsWithoutK2OIntake                       = value;}, "YearsWithoutK2OIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.YearsWithoutP2O5Intake                      = value;}, "YearsWithoutP2O5Intake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AutumnLeachingMineralisation                = value;}, "AutumnLeachingMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CanolaSoilSupplies1                         = value;}, "CanolaSoilSupplies1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CanolaSoilSupplies2                         = value;}, "CanolaSoilSupplies2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.DefaultUsefulTank                           = value;}, "DefaultUsefulTank");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ETR_08                                      = value;}, "ETR_08");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ETR_09                                      = value;}, "ETR_09");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ETR_1001                                    = value;}, "ETR_1001");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ExportedPrevMineralisation1                 = value;}, "ExportedPrevMineralisation1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ExportedPrevMineralisation2                 = value;}, "ExportedPrevMineralisation2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerEquivCoeffInjected                = value;}, "FertilizerEquivCoeffInjected");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.FertilizerEquivCoeffNoInjected              = value;}, "FertilizerEquivCoeffNoInjected");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies1                     = value;}, "GrainMaizeSoilSupplies1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies2                     = value;}, "GrainMaizeSoilSupplies2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies3                     = value;}, "GrainMaizeSoilSupplies3");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies4                     = value;}, "GrainMaizeSoilSupplies4");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies5                     = value;}, "GrainMaizeSoilSupplies5");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.GrainMaizeSoilSupplies6                     = value;}, "GrainMaizeSoilSupplies6");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.InclusiveNeedsByRegion                      = value;}, "InclusiveNeedsByRegion");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.IntakeModeVolatBurriedCoeff                 = value;}, "IntakeModeVolatBurriedCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.IntakeModeVolatUnburriedCoeff               = value;}, "IntakeModeVolatUnburriedCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LorraineAppCoeffUse                         = value;}, "LorraineAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowDestrRemainsComplement                = value;}, "MeadowDestrRemainsComplement");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MeadowDestructionEffect                     = value;}, "MeadowDestructionEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MineralisationCoeffBySoilKind               = value;}, "MineralisationCoeffBySoilKind");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NAbsorbedPartByCanolaRegrowth               = value;}, "NAbsorbedPartByCanolaRegrowth");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NAbsorbedPartByMixedPulseCrop               = value;}, "NAbsorbedPartByMixedPulseCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NAbsorbedPartByPulseCrop                    = value;}, "NAbsorbedPartByPulseCrop");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PenultimateMeadowDestrEffect                = value;}, "PenultimateMeadowDestrEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PoitouCharentesAppCoeffUse                  = value;}, "PoitouCharentesAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousMeadowDestrEffect                   = value;}, "PreviousMeadowDestrEffect");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousNitrogenBalancePulse                = value;}, "PreviousNitrogenBalancePulse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousPCNMineralisation                   = value;}, "PreviousPCNMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreviousSummerMineralisation                = value;}, "PreviousSummerMineralisation");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PrevUnderCropNRedeliveryCoeff               = value;}, "PrevUnderCropNRedeliveryCoeff");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RaisingDelay                                = value;}, "RaisingDelay");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ReturnedPrevMineralisation1                 = value;}, "ReturnedPrevMineralisation1");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ReturnedPrevMineralisation2                 = value;}, "ReturnedPrevMineralisation2");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RhoneAlpesIntakeFact                        = value;}, "RhoneAlpesIntakeFact");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AutumnAppCoeffUse                           = value;}, "AutumnAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MgPreviousEffectiveIntake                   = value;}, "MgPreviousEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MgPenultimateEffectiveIntake                = value;}, "MgPenultimateEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AntePenultimateEffectiveIntake              = value;}, "AntePenultimateEffectiveIntake");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PreAntePenultimateEffectiveIntake           = value;}, "PreAntePenultimateEffectiveIntake");
            // The key is ThresPH while the property is ThresPh. Because lookups are
            // case-sensitive, it is the key's casing that must match the formula code.
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ThresPh                                     = value;}, "ThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NEffIntakeSinceTwoYears                     = value;}, "NEffIntakeSinceTwoYears");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BattanceThreshold                           = value;}, "BattanceThreshold");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CaOCorrectiveDose                           = value;}, "CaOCorrectiveDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CaOMaintainDose                             = value;}, "CaOMaintainDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.SeriesThresPH                               = value;}, "SeriesThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.StructThresPH                               = value;}, "StructThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BeetThresPH                                 = value;}, "BeetThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PastureThresPH                              = value;}, "PastureThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CurrentCropThresPH                          = value;}, "CurrentCropThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NextCropThresPH                             = value;}, "NextCropThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.PostNextCropThresPH                         = value;}, "PostNextCropThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.MinCropThresPH                              = value;}, "MinCropThresPH");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CaCO3CorrectiveDose                         = value;}, "CaCO3CorrectiveDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.CaOCorrectiveDoseRef                        = value;}, "CaOCorrectiveDoseRef");

            // Not a plain copy. The flag is set only when PKCropNeedsKind has a non-null value,
            // and it is true only for the exact, case-sensitive text FIXED. "fixed" or any other
            // text gives false, and a missing value leaves the flag untouched.
            if (TryGetValueInDictionaryValue("PKCropNeedsKind", out object pkCropNeedsKindValue))
            {
                FertiEngineData.FertiEngineDataOut.IsCropNeedsKindFixed = string.Equals(Convert.ToString(pkCropNeedsKindValue, CultureInfo.InvariantCulture), "FIXED");
            }
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.LittleStoneContentFactor                    = value;}, "LittleStoneContentFactor");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.ApparentDensity                             = value;}, "ApparentDensity");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.RecommendedDoseCaO                          = value;}, "RecommendedDoseCaO");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AnnualDose                                  = value;}, "AnnualDose");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.BasicAmendment                              = value;}, "BasicAmendment");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NeutralizingValueReport                     = value;}, "NeutralizingValueReport");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AnnualDose5years                            = value;}, "AnnualDose5years");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.AnnualDoseThisyear                          = value;}, "AnnualDoseThisyear");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.NeutralizingContentCalc                     = value;}, "NeutralizingContentCalc");
            // DateTime targets use Convert.ToDateTime with the invariant culture. A stored
            // DateTime passes through unchanged, a string must be in a form the invariant culture
            // parses, and a number throws.
            SetPropertyFromDictionaryValue((DateTime          value) => { fedOut.RemainsDateRef                              = value;}, "RemainsDateRef");
            SetPropertyFromDictionaryValue((DateTime          value) => { fedOut.DefaultNBalanceStartingDate                 = value;}, "DefaultNBalanceStartingDate");
            // These int targets go through the generic overload and Convert.ChangeType. A decimal
            // result is rounded to the nearest integer with halves to even, so 2.5 becomes 2 and
            // 3.5 becomes 4. A value outside the int range throws OverflowException, and the rest
            // of this copy is skipped.
            SetPropertyFromDictionaryValue((int               value) => { fedOut.HasSecondaryInStolenFromCorn                = value;}, "HasSecondaryInStolenFromCorn");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.HasSecondaryInStolenWithPFert               = value;}, "HasSecondaryInStolenWithPFert");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.HasSecondaryInStolenWithKFert               = value;}, "HasSecondaryInStolenWithKFert");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.HasPrevSecondaryInStolenFromCorn            = value;}, "HasPrevSecondaryInStolenFromCorn");
            SetPropertyFromDictionaryValue((decimal           value) => { fedOut.OrganicFertilizerIndex                      = value;}, "OrganicFertilizerIndex");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.MaxSoilBeforeIntake                         = value;}, "MaxSoilBeforeIntake");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.MinInclusiveDoseBeforeIntake               = value;}, "MinInclusiveDoseBeforeIntake");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.MinInclusiveDoseBeforeIntakePRO            = value;}, "MinInclusiveDoseBeforeIntakePRO");
            SetPropertyFromDictionaryValue((int               value) => { fedOut.MinInclusiveDoseBeforeIntakeLEG            = value;}, "MinInclusiveDoseBeforeIntakeLEG");
        }

        /// <summary>
        /// Second copy pass, run after UpdateFertiEngineDataOutToFormulas under the same rules:
        /// missing or null entries are skipped, and a failed conversion throws. Some codes appear
        /// in both passes, such as ActionAppCoeffUse, InclusiveDoseBeforeIntake and
        /// MeadowDestrEffect. Others appear twice in this pass, such as UndersownCropCNRatio and
        /// IntakeModeVolatilizationCoeff. Each repeat reads the same entry and writes the same
        /// value, so the repeats do not change the result.
        /// </summary>
        private void UpdateFertiEngineDataOutToReferenceTables()
        {
            FertiEngineDataOut fedOut = FertiEngineData.FertiEngineDataOut;
            // As in the first pass, only the code string ties a property to a value. A property is
            // filled only if some formula result, service answer, input or prefetched value was
            // stored under exactly this code.
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A1NMinCoeff                                  = value;}, "A1NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A1Unleaching                                 = value;}, "A1Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A2NMinCoeff                                  = value;}, "A2NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A2Unleaching                                 = value;}, "A2Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A3NMinCoeff                                  = value;}, "A3NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A3Unleaching                                 = value;}, "A3Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A4NMinCoeff                                  = value;}, "A4NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A4Unleaching                                 = value;}, "A4Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.A5NMinCoeff                                  = value;}, "A5NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ActionGrowthStageAppCoeffUse                 = value;}, "ActionGrowthStageAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ActionYieldGrowthAppCoeffUse                 = value;}, "ActionYieldGrowthAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ApparentDensitySurfaceH1                     = value;}, "ApparentDensitySurfaceH1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.B1Unleaching                                 = value;}, "B1Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.B2Unleaching                                 = value;}, "B2Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.B3Unleaching                                 = value;}, "B3Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.B4Unleaching                                 = value;}, "B4Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.BritainIntakeFrequencyFactor                 = value;}, "BritainIntakeFrequencyFactor");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CarbonToOrganicMatterRatio                   = value;}, "CarbonToOrganicMatterRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CERHumusMineralisation                       = value;}, "CERHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CloverAnnualRate                             = value;}, "CloverAnnualRate");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CornFemaleOccupancyCoeff                     = value;}, "CornFemaleOccupancyCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CropFixedNeeds                               = value;}, "CropFixedNeeds");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CropNeedsMax                                 = value;}, "CropNeedsMax");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CropRemainsAfterHarvest                      = value;}, "CropRemainsAfterHarvest");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ComputedRemainsAQU                           = value;}, "ComputedRemainsAQU");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ComputedRemainsMPLR                          = value;}, "ComputedRemainsMPLR");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultCEC                                   = value;}, "DefaultCEC");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultClayContent                           = value;}, "DefaultClayContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultCNRatio                               = value;}, "DefaultCNRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultLittleStoneContent                    = value;}, "DefaultLittleStoneContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultOrganicMatterBySoil                   = value;}, "DefaultOrganicMatterBySoil");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultSoilDepthForHumusMineral              = value;}, "DefaultSoilDepthForHumusMineral");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultTotalCaCO3Content                     = value;}, "DefaultTotalCaCO3Content");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultH2OpH                                 = value;}, "DefaultH2OpH");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DefaultYieldResidues                         = value;}, "DefaultYieldResidues");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DestrUndersownCropBiomass                    = value;}, "DestrUndersownCropBiomass");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.DryHumusMineralisation                       = value;}, "DryHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ExportedPreviousMineralisation1              = value;}, "ExportedPreviousMineralisation1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ExportedPreviousMineralisation2              = value;}, "ExportedPreviousMineralisation2");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.FertiBotanicalSpecies                        = value;}, "FertiBotanicalSpecies");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefInjectedAutumn                 = value;}, "FertilizerCoefInjectedAutumn");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefInjectedSpring                 = value;}, "FertilizerCoefInjectedSpring");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefInjectedSummer                 = value;}, "FertilizerCoefInjectedSummer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefNoInjectedAutumn               = value;}, "FertilizerCoefNoInjectedAutumn");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefNoInjectedSpring               = value;}, "FertilizerCoefNoInjectedSpring");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerCoefNoInjectedSummer               = value;}, "FertilizerCoefNoInjectedSummer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel1                   = value;}, "FertilizerEquivCoeffLevel1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel2                   = value;}, "FertilizerEquivCoeffLevel2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel3                   = value;}, "FertilizerEquivCoeffLevel3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel4                   = value;}, "FertilizerEquivCoeffLevel4");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel5                   = value;}, "FertilizerEquivCoeffLevel5");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel6                   = value;}, "FertilizerEquivCoeffLevel6");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffLevel7                   = value;}, "FertilizerEquivCoeffLevel7");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffRemains                  = value;}, "FertilizerEquivCoeffRemains");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FirstOctoberMinCereals                       = value;}, "FirstOctoberMinCereals");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.GEHumusMineralisation                        = value;}, "GEHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.GrassNContent                                = value;}, "GrassNContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.HDDTab                                       = value;}, "HDDTab");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.HumusMineralisationCereals                   = value;}, "HumusMineralisationCereals");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.HumusMineralisationCorn                      = value;}, "HumusMineralisationCorn");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.HumusMineralisationMax                       = value;}, "HumusMineralisationMax");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.HumusMineralisationMin                       = value;}, "HumusMineralisationMin");
            // Already copied by the first pass from the same entry. This write assigns the
            // identical value again.
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.InclusiveDoseBeforeIntake                    = value;}, "InclusiveDoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.InclusiveDosePrevHumusMineralisation         = value;}, "InclusiveDosePrevHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.InclusiveNeedsByCycleDuration                = value;}, "InclusiveNeedsByCycleDuration");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.InclusiveNeedsByRegion                       = value;}, "InclusiveNeedsByRegion");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IntakeFrequencyFactor                        = value;}, "IntakeFrequencyFactor");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IntakeModeVolatBurriedCoeff                  = value;}, "IntakeModeVolatBurriedCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IntakeModeVolatilizationCoeff                = value;}, "IntakeModeVolatilizationCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IntakeModeVolatUnburriedCoeff                = value;}, "IntakeModeVolatUnburriedCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IrrigatedHumusMineralisation                 = value;}, "IrrigatedHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K1Unleaching                                 = value;}, "K1Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K1NMinCoeff                                  = value;}, "K1NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2NMinCoeff                                  = value;}, "K2NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OCropCoeffRequirement1                     = value;}, "K2OCropCoeffRequirement1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OCropCoeffRequirement2                     = value;}, "K2OCropCoeffRequirement2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OCropResiduesContent                       = value;}, "K2OCropResiduesContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase1                                  = value;}, "K2OEMCCase1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase2                                  = value;}, "K2OEMCCase2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase3                                  = value;}, "K2OEMCCase3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase4                                  = value;}, "K2OEMCCase4");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase5                                  = value;}, "K2OEMCCase5");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase6                                  = value;}, "K2OEMCCase6");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OEMCCase7                                  = value;}, "K2OEMCCase7");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OMajorFertilizerContent                    = value;}, "K2OMajorFertilizerContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OMaxContent                                = value;}, "K2OMaxContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OMinDose                                   = value;}, "K2OMinDose");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OReinforcementTreshContentReq1             = value;}, "K2OReinforcementTreshContentReq1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OReinforcementTreshContentReq2             = value;}, "K2OReinforcementTreshContentReq2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OReinforcementTreshContentReq3             = value;}, "K2OReinforcementTreshContentReq3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OReinforcementTreshContentReq4             = value;}, "K2OReinforcementTreshContentReq4");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2ORequirement                               = value;}, "K2ORequirement");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OSkipThresholdRequirement1                 = value;}, "K2OSkipThresholdRequirement1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OSkipThresholdRequirement2                 = value;}, "K2OSkipThresholdRequirement2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OSkipThresholdRequirement3                 = value;}, "K2OSkipThresholdRequirement3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2OSkipThresholdRequirement4                 = value;}, "K2OSkipThresholdRequirement4");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K2Unleaching                                 = value;}, "K2Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K3Unleaching                                 = value;}, "K3Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K4NMinCoeff                                  = value;}, "K4NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K4Unleaching                                 = value;}, "K4Unleaching");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.K5NMinCoeff                                  = value;}, "K5NMinCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KConstant                                    = value;}, "KConstant");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KFertilizerEquivCoeff                        = value;}, "KFertilizerEquivCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KineticsOfMeadowDestrCoeffA                  = value;}, "KineticsOfMeadowDestrCoeffA");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KineticsOfMeadowDestrCoeffK                  = value;}, "KineticsOfMeadowDestrCoeffK");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KineticsOfMeadowDestrRemains                 = value;}, "KineticsOfMeadowDestrRemains");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.KPostponementCoeff                           = value;}, "KPostponementCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.LinNBalanceStart                             = value;}, "LinNBalanceStart");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.LorHumusMineralisation                       = value;}, "LorHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxClayCoeff                                 = value;}, "MaxClayCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxClayContent                               = value;}, "MaxClayContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxCropRootingDepth                          = value;}, "MaxCropRootingDepth");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxDoseK2OByCrop                             = value;}, "MaxDoseK2OByCrop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxDoseP2O5ByCrop                            = value;}, "MaxDoseP2O5ByCrop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxLimestoneCoeff                            = value;}, "MaxLimestoneCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxOrganicFertilizerHDD                      = value;}, "MaxOrganicFertilizerHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxSoilRootingDepth                          = value;}, "MaxSoilRootingDepth");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MaxTotalCaCO3Content                         = value;}, "MaxTotalCaCO3Content");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MCHumusMineralisation                        = value;}, "MCHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowCoeff                                  = value;}, "MeadowCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowDestRemains                            = value;}, "MeadowDestRemains");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowDestr10YearsFact                       = value;}, "MeadowDestr10YearsFact");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowDestrEffect                            = value;}, "MeadowDestrEffect");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowDestructionEffect                      = value;}, "MeadowDestructionEffect");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.MeadowDestrEffectSeasonKind                  = value;}, "MeadowDestrEffectSeasonKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowFarmingModeFactor                      = value;}, "MeadowFarmingModeFactor");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowInclusiveDoseBeforeIntake              = value;}, "MeadowInclusiveDoseBeforeIntake");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowInclusiveDoseCoeff                     = value;}, "MeadowInclusiveDoseCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MgReinforcementTreshContentReq1              = value;}, "MgReinforcementTreshContentReq1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MgReinforcementTreshContentReq2              = value;}, "MgReinforcementTreshContentReq2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MgSkipThresholdRequirement1                  = value;}, "MgSkipThresholdRequirement1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MgSkipThresholdRequirement2                  = value;}, "MgSkipThresholdRequirement2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MinClayCoeff                                 = value;}, "MinClayCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MinClayContent                               = value;}, "MinClayContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MinLimestoneCoeff                            = value;}, "MinLimestoneCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MinTotalCaCO3Content                         = value;}, "MinTotalCaCO3Content");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.N2GrowthStageAppCoeffUse                     = value;}, "N2GrowthStageAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.N2YieldGrowthStageAppCoeffUse                = value;}, "N2YieldGrowthStageAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoefByVarietyYieldGeography             = value;}, "NeedsCoefByVarietyYieldGeography");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeff                                   = value;}, "NeedsCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeffByVariety                          = value;}, "NeedsCoeffByVariety");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeffQualityByVariety                   = value;}, "NeedsCoeffQualityByVariety");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeffByVarietyGeography                 = value;}, "NeedsCoeffByVarietyGeography");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeffByVarDurumWheat                    = value;}, "NeedsCoeffByVarDurumWheat");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeedsCoeffByYield                            = value;}, "NeedsCoeffByYield");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.NeedsKind                                    = value;}, "NeedsKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NonAbsorbDelay                               = value;}, "NonAbsorbDelay");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NSNPCHumusMineralisation                     = value;}, "NSNPCHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.OrganicMatterFraction                        = value;}, "OrganicMatterFraction");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5CropResiduesContent                      = value;}, "P2O5CropResiduesContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5DyerSkipThresholdContent1                = value;}, "P2O5DyerSkipThresholdContent1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5DyerSkipThresholdContent2                = value;}, "P2O5DyerSkipThresholdContent2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5DyerSkipThresholdContent3                = value;}, "P2O5DyerSkipThresholdContent3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase1                                 = value;}, "P2O5EMCCase1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase2                                 = value;}, "P2O5EMCCase2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase3                                 = value;}, "P2O5EMCCase3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase4                                 = value;}, "P2O5EMCCase4");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase5                                 = value;}, "P2O5EMCCase5");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase6                                 = value;}, "P2O5EMCCase6");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5EMCCase7                                 = value;}, "P2O5EMCCase7");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5JHSkipThresholdContent1                  = value;}, "P2O5JHSkipThresholdContent1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5JHSkipThresholdContent2                  = value;}, "P2O5JHSkipThresholdContent2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5JHSkipThresholdContent3                  = value;}, "P2O5JHSkipThresholdContent3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5MajorFertilizerContent                   = value;}, "P2O5MajorFertilizerContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5MaxContentDyer                           = value;}, "P2O5MaxContentDyer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5MaxContentJoretHebert                    = value;}, "P2O5MaxContentJoretHebert");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5MaxContentOlsen                          = value;}, "P2O5MaxContentOlsen");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5MinDose                                  = value;}, "P2O5MinDose");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5OlsenSkipThresholdContent1               = value;}, "P2O5OlsenSkipThresholdContent1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5OlsenSkipThresholdContent2               = value;}, "P2O5OlsenSkipThresholdContent2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5OlsenSkipThresholdContent3               = value;}, "P2O5OlsenSkipThresholdContent3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5PostponementCoeff                        = value;}, "P2O5PostponementCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq1JoretH      = value;}, "P2O5ReinforcementTreshContentReq1JoretH");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq1Olsen       = value;}, "P2O5ReinforcementTreshContentReq1Olsen");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq2Dyer        = value;}, "P2O5ReinforcementTreshContentReq2Dyer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq2JoretH      = value;}, "P2O5ReinforcementTreshContentReq2JoretH");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq2Olsen       = value;}, "P2O5ReinforcementTreshContentReq2Olsen");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq3Dyer        = value;}, "P2O5ReinforcementTreshContentReq3Dyer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq3JoretH      = value;}, "P2O5ReinforcementTreshContentReq3JoretH");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5ReinforcementTreshContentReq3Olsen       = value;}, "P2O5ReinforcementTreshContentReq3Olsen");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2O5Requirement                              = value;}, "P2O5Requirement");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.P2OReinforcement5TreshContentReq1Dyer        = value;}, "P2OReinforcement5TreshContentReq1Dyer");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PastureAgeCoeff                              = value;}, "PastureAgeCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PastureIntakeLammasShootStop                 = value;}, "PastureIntakeLammasShootStop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PermanentMeadowAppCoeffUse                   = value;}, "PermanentMeadowAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PFertilizerEquivCoeff                        = value;}, "PFertilizerEquivCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropInclusiveNeeds                   = value;}, "PreviousCropInclusiveNeeds");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.PreviousCropKind                             = value;}, "PreviousCropKind");
            // The only bool target. Through Convert.ChangeType a stored bool passes through, a
            // number converts with non-zero meaning true, and a string must read true or false in
            // any case; other text throws FormatException.
            SetPropertyFromDictionaryValue((bool             value) => { fedOut.PreviousInjectedIntakes                      = value;}, "PreviousInjectedIntakes");
            // This code is also an input code, so the value copied here is the one
            // InitDictionaryValue stored. A formula with this code is skipped because the key
            // already exists, and a prefetched value for it can only be equal to the input value.
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousMineralizedNitrogen                  = value;}, "PreviousMineralizedNitrogen");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousNeedBuriedResidues                   = value;}, "PreviousNeedBuriedResidues");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousNeedExportedResidues                 = value;}, "PreviousNeedExportedResidues");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousNitrogenMineralizedCoeff             = value;}, "PreviousNitrogenMineralizedCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousYieldCoeff                           = value;}, "PreviousYieldCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PrevOrgMatterIntakeEffectTab                 = value;}, "PrevOrgMatterIntakeEffectTab");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PrevReferentialMeadowDestrEffect             = value;}, "PrevReferentialMeadowDestrEffect");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PulseCropUptakeRatio                         = value;}, "PulseCropUptakeRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PulseNitrogenContent                         = value;}, "PulseNitrogenContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ReferentialAppCoeffUse                       = value;}, "ReferentialAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ReferentialRemains                           = value;}, "ReferentialRemains");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.RefNBalanceStartNAbsorbed                    = value;}, "RefNBalanceStartNAbsorbed");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.RefRemainsAfterHarvestWheatOnWheat           = value;}, "RefRemainsAfterHarvestWheatOnWheat");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ReturnedPreviousMineralisation1              = value;}, "ReturnedPreviousMineralisation1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ReturnedPreviousMineralisation2              = value;}, "ReturnedPreviousMineralisation2");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.SeasonKind                                   = value;}, "SeasonKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SeedFixedNeeds                               = value;}, "SeedFixedNeeds");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilAdjustmentCoeff                          = value;}, "SoilAdjustmentCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilRemainsAfterHarvestHorizon1              = value;}, "SoilRemainsAfterHarvestHorizon1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilRemainsAfterHarvestHorizon2              = value;}, "SoilRemainsAfterHarvestHorizon2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilRemainsAfterHarvestHorizon3              = value;}, "SoilRemainsAfterHarvestHorizon3");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilTextureCode                              = value;}, "SoilTextureCode");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.SoilTextureKind                              = value;}, "SoilTextureKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SWRemainsKind                                = value;}, "SWRemainsKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.TemporaryMeadowAppCoeffUse                   = value;}, "TemporaryMeadowAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.Threshold1RainAccumulation                   = value;}, "Threshold1RainAccumulation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.Threshold3RainAccumulation                   = value;}, "Threshold3RainAccumulation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.TimeCoeffHumusMineralisation                 = value;}, "TimeCoeffHumusMineralisation");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.TimeCropCoeff                                = value;}, "TimeCropCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropCNRatio                         = value;}, "UndersownCropCNRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropCoeffK1                         = value;}, "UndersownCropCoeffK1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropEffectContent                   = value;}, "UndersownCropEffectContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropEffectWinterBalance             = value;}, "UndersownCropEffectWinterBalance");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropFreq10YearsFact                 = value;}, "UndersownCropFreq10YearsFact");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.UndersownCropKind                            = value;}, "UndersownCropKind");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.UndersownCropKind1                           = value;}, "UndersownCropKind1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropNeeds                           = value;}, "UndersownCropNeeds");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropRemainsAfterHarvest             = value;}, "UndersownCropRemainsAfterHarvest");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.VolatilizationCoeff                          = value;}, "VolatilizationCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.AerialPartsNAbsorbedByPreviousUndersownCrop  = value;}, "AerialPartsNAbsorbedByPreviousUndersownCrop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.AugustEffectiveRainfall                      = value;}, "AugustEffectiveRainfall");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CanolaNBalanceStartNAbsorbed                 = value;}, "CanolaNBalanceStartNAbsorbed");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CanolaSoilSupplies                           = value;}, "CanolaSoilSupplies");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CropWinterRootAirRatio                       = value;}, "CropWinterRootAirRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ED_0203                                      = value;}, "ED_0203");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ED_08                                        = value;}, "ED_08");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ED_09                                        = value;}, "ED_09");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ED_1001                                      = value;}, "ED_1001");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.EffectiveRainfall                            = value;}, "EffectiveRainfall");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ETR_0203                                     = value;}, "ETR_0203");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ETR_1001                                     = value;}, "ETR_1001");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FebruaryMarchEffectiveRainfall               = value;}, "FebruaryMarchEffectiveRainfall");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FebruaryMarchPluvioField                     = value;}, "FebruaryMarchPluvioField");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.GrainMaizeSoilSupplies                       = value;}, "GrainMaizeSoilSupplies");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.IntakeModeVolatilizationCoeff                = value;}, "IntakeModeVolatilizationCoeff");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.MeadowDestrRemains                           = value;}, "MeadowDestrRemains");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NAbsorbedByShoot                             = value;}, "NAbsorbedByShoot");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NLessLeachingByUndersownCrop                 = value;}, "NLessLeachingByUndersownCrop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.OctoberJanuaryEffectiveRainfall              = value;}, "OctoberJanuaryEffectiveRainfall");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.OctoberJanuaryPluvioField                    = value;}, "OctoberJanuaryPluvioField");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PenultTheoricalNitrogenBalance               = value;}, "PenultTheoricalNitrogenBalance");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PrevDestrUndersownCropBiomass                = value;}, "PrevDestrUndersownCropBiomass");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropWinterRootAirRatio               = value;}, "PreviousCropWinterRootAirRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousHarvestNAbsorbedByUndersownCrop      = value;}, "PreviousHarvestNAbsorbedByUndersownCrop");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousLeachingPart1                        = value;}, "PreviousLeachingPart1");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousLeachingPart2                        = value;}, "PreviousLeachingPart2");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousNitrogenWinterBalance                = value;}, "PreviousNitrogenWinterBalance");
            // Filled from the input in the same way, so a null input leaves this property unset
            // and a non-null one is copied as given.
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousRemainsAfterWinter                   = value;}, "PreviousRemainsAfterWinter");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousTheoricalNitrogenBalance             = value;}, "PreviousTheoricalNitrogenBalance");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousUndersownCropCNRatio                 = value;}, "PreviousUndersownCropCNRatio");
            SetPropertyFromDictionaryValue((string           value) => { fedOut.PreviousUndersownCropKind                    = value;}, "PreviousUndersownCropKind");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousUndersownCropNeeds                   = value;}, "PreviousUndersownCropNeeds");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.RaisingDateDays                              = value;}, "RaisingDateDays");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.ActionAppCoeffUse                            = value;}, "ActionAppCoeffUse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.SoilSupplies                                 = value;}, "SoilSupplies");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.UndersownCropCNRatio                         = value;}, "UndersownCropCNRatio");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.AutumnNIntakeAfterNBalanceStartContent       = value;}, "AutumnNIntakeAfterNBalanceStartContent");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NitrogenProvByPulse                          = value;}, "NitrogenProvByPulse");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousBeginDateHDD                         = value;}, "PreviousBeginDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropPreviousBeginDateHDD             = value;}, "PreviousCropPreviousBeginDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PenultimateEndDateHDD                        = value;}, "PenultimateEndDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropPenultimateEndDateHDD            = value;}, "PreviousCropPenultimateEndDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropBeginDateHDD                     = value;}, "PreviousCropBeginDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.PreviousCropEndDateHDD                       = value;}, "PreviousCropEndDateHDD");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.InclusiveDoseBefIntakeCalc                   = value;}, "InclusiveDoseBefIntakeCalc");
            SetPropertyFromDictionaryValue((DateTime         value) => { fedOut.WinterEndingAbsorbDate                       = value;}, "WinterEndingAbsorbDate");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.WinterEndAbsorbDateHDD                       = value;}, "WinterEndAbsorbDateHDD");
            SetPropertyFromDictionaryValue((DateTime         value) => { fedOut.EndingAbsorbDate                             = value;}, "EndingAbsorbDate");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.CaOMaintainDoseRef                           = value;}, "CaOMaintainDoseRef");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NAbsorbedSecondary                           = value;}, "NAbsorbedSecondary");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.FertilizerEquivCoeffGBretSecond              = value;}, "FertilizerEquivCoeffGBretSecond");
            // The only short target. The generic overload rounds a decimal the same way as the int
            // targets and throws for values outside the short range.
            SetPropertyFromDictionaryValue((short            value) => { fedOut.SoilWaterRegime                              = value;}, "SoilWaterRegime");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.CaOMin                                       = value;}, "CaOMin");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.CaOMax                                       = value;}, "CaOMax");
            SetPropertyFromDictionaryValue((decimal          value) => { fedOut.NeutralizingContent                          = value;}, "NeutralizingContent");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.GBRETPreviousEffectSummer                    = value;}, "GBRETPreviousEffectSummer");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.GBRETPreviousEffectSpring                    = value;}, "GBRETPreviousEffectSpring");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.MaxRainThreshold                             = value;}, "MaxRainThreshold");
            SetPropertyFromDictionaryValue((int              value) => { fedOut.MinRainThreshold                             = value;}, "MinRainThreshold");
        }

        /// <summary>
        /// Generic path for targets without a dedicated overload, here int, short and bool.
        /// Convert.ChangeType returns a value of the target type unchanged; otherwise the value
        /// must implement IConvertible. A failed conversion throws InvalidCastException,
        /// FormatException or OverflowException, and none of them is caught, so the calling copy
        /// pass stops there.
        /// </summary>
        private void SetPropertyFromDictionaryValue<TProperty>(Action<TProperty> propertySetter, string dictionaryKey)
        {
            if (!TryGetValueInDictionaryValue(dictionaryKey, out object objectValue))
            {
                return;
            }

            var value = (TProperty)Convert.ChangeType(objectValue, typeof(TProperty), CultureInfo.InvariantCulture);
            propertySetter(value);
        }

        /// <summary>
        /// Chosen over the generic overload for lambdas typed decimal. Convert.ToDecimal with the
        /// invariant culture turns the string "1.5" into 1.5 on any machine. A bool gives 1 or 0,
        /// and a DateTime throws InvalidCastException.
        /// </summary>
        private void SetPropertyFromDictionaryValue(Action<decimal> propertySetter, string dictionaryKey)
        {
            if (!TryGetValueInDictionaryValue(dictionaryKey, out object objectValue))
            {
                return;
            }

            var value = Convert.ToDecimal(objectValue, CultureInfo.InvariantCulture);
            propertySetter(value);
        }
        /// <summary>
        /// Every non-null value gets some text: IConvertible and IFormattable values are formatted
        /// with the invariant culture, and other objects through their own ToString.
        /// </summary>
        private void SetPropertyFromDictionaryValue(Action<string> propertySetter, string dictionaryKey)
        {
            if (!TryGetValueInDictionaryValue(dictionaryKey, out object objectValue))
            {
                return;
            }

            var value = Convert.ToString(objectValue, CultureInfo.InvariantCulture);
            propertySetter(value);
        }

        /// <summary>
        /// Strings are parsed with the invariant culture. Numbers throw InvalidCastException,
        /// because Convert offers no conversion from numeric types to DateTime.
        /// </summary>
        private void SetPropertyFromDictionaryValue(Action<DateTime> propertySetter, string dictionaryKey)
        {
            if (!TryGetValueInDictionaryValue(dictionaryKey, out object objectValue))
            {
                return;
            }

            var value = Convert.ToDateTime(objectValue, CultureInfo.InvariantCulture);
            propertySetter(value);
        }

        /// <summary>
        /// Presence test for the copy methods and the PKCropNeedsKind check: a code counts only if
        /// its entry exists and is not null. CalcFormula and GetVariableValue test the dictionary
        /// directly instead, and for them a null entry already counts as known.
        /// </summary>
        private bool TryGetValueInDictionaryValue(string variableCode, out object value)
        {
            return  _dictionaryValue.TryGetValue(variableCode, out value) && value != null;
        }

        /// <summary>
        /// Evaluates one formula and stores its result under the formula's variable code. A null
        /// result is stored as well, and later lookups then return null without evaluating the
        /// formula again. A formula whose code already has a value is not evaluated again.
        /// </summary>
        private void CalcFormula(ComputedTree formula)
        {
            // The test uses the formula's own code, which can differ in case from the code a
            // caller asked for. GetVariableValue reads the result back under this same code.
            if (_dictionaryValue.ContainsKey(formula.FertiVariableCode))
            {
                return;
            }
            // Trace.Indent here, and Trace.Unindent after evaluation, put every trace line written
            // while the root node is evaluated one level deeper than this formula's header.
            if (FertiDebug)
            {
                Trace.Indent();
                fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, "Formule du poste {0} :\n{1}", formula.FertiVariableDescriptionCode, formula.FormulaText), outputDebugStringCategory);
            }
            // A null result is stored like any other value, including the null returned when
            // EvaluateNode catches an unsupported operation. The output copy then skips that code.
            object resultat = EvaluateNode(formula.RootNode);
            if (FertiDebug)
            {
                Trace.Unindent();
                if (resultat != null)
                {
                    fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, "Evaluation du poste {0} :{1}", formula.FertiVariableDescriptionCode, resultat), outputDebugStringCategory);
                }
                else
                {
                    fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, "Evaluation du poste {0} : pas de valeur", formula.FertiVariableDescriptionCode), outputDebugStringCategory);
                }
            }
            // Add throws if the code is already present, which the test at the top keeps from
            // happening unless evaluating this formula computed its own code.
            _dictionaryValue.Add(formula.FertiVariableCode, resultat);
        }

        /// <summary>
        /// Evaluates a node through the evaluator. When the evaluator throws
        /// NotImplementedException or NotSupportedException, it returns null instead, and the
        /// message is traced in debug mode only. Any other exception reaches the caller, so a
        /// CalcFormula running inside Calc stops the calculation with it.
        /// </summary>
        internal object EvaluateNode(Node node)
        {
            object result = null;
            try
            {
                result = _evaluator.EvaluateNode(node);
            }
            catch (NotImplementedException notImplementedEx)
            {
                if (FertiDebug)
                {
                    fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, @"The engine caught an exception generated by an operation on types not provided with the following message :" + notImplementedEx.Message), outputDebugStringCategory);
                }
            }
            catch (NotSupportedException notSupportedEx)
            {
                if (FertiDebug)
                {
                    fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, @"The engine caught an exception generated by an operation not allowed with the following message :" + notSupportedEx.Message), outputDebugStringCategory);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Finds the formula for a code among the current method's formulas using a culture-aware,
        /// case-insensitive comparison, so "totaldose" matches a formula coded "TotalDose". If
        /// several codes differ only in case, the first one wins. Returns null before LoadFormulas
        /// has run in the current calculation, for an empty code, or when nothing matches.
        /// </summary>
        private ComputedTree GetFormula(string fertiVariableCode)
        {
            ComputedTree formula = null;
            // Checked before searching, so a null collection, an empty one or an empty code
            // returns null without running the comparison.
            if (_formulas != null && _formulas.Any() && !string.IsNullOrEmpty(fertiVariableCode))
            {
                formula = _formulas.FirstOrDefault(formula => formula.FertiVariableCode.
                    Equals(fertiVariableCode, StringComparison.CurrentCultureIgnoreCase));
            }

            return formula;
        }
        
        /// <summary>
        /// Resolves a variable code during evaluation, in this order: a stored value (a stored null
        /// is returned as is), the variable's own formula, then the service, after any criteria
        /// have been resolved and passed to it. fertiVariableLocalCode is used only in trace lines;
        /// every lookup uses fertiVariableCode. For example, an input code returns its input value
        /// at once. A code with neither value nor formula, asked without criteria, goes to the
        /// service, and the answer is stored, so the next request returns it directly.
        /// </summary>
        public object GetVariableValue(string fertiVariableCode, string fertiVariableLocalCode, CriteriaCollection criterias)
        {
            object resultValue = null;

            // Checked first, because a null key would make the dictionary lookups below throw
            // ArgumentNullException.
            ParameterHelper.CheckNullParameter(fertiVariableCode, "fertiVariableCode");

            if (FertiDebug)
            {
                fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, "Demande de la valeur du poste {0} par l'évaluateur", fertiVariableLocalCode), outputDebugStringCategory);
            }

            // Case-sensitive lookup. A request whose casing differs from the stored code misses
            // here and goes on to the case-insensitive formula search.
            if (_dictionaryValue.TryGetValue(fertiVariableCode, out resultValue))
            {
                if (FertiDebug)
                {
                    fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Valeur du poste {0} : {1}", fertiVariableLocalCode, ConvertValueToTrace(resultValue)), outputDebugStringCategory);
                }
                return resultValue;
            }

            // When a formula matches, the service is not asked. The value comes from CalcFormula
            // and is read back under the formula's code, since that is where CalcFormula stores
            // it. If that code already held a value, CalcFormula leaves it, and that earlier value
            // is returned.
            ComputedTree formula = GetFormula(fertiVariableCode);
            if (formula != null)
            {
                CalcFormula(formula);
                return _dictionaryValue[formula.FertiVariableCode];
            }

            // Each criterion is resolved like a variable: from a known value or by evaluating its
            // formula. It is then passed to the service. A criterion that stays unknown is not
            // passed.
            if (criterias.IsNotNullOrEmpty())
            {
                foreach (Criteria criteria in criterias)
                {
                    // The criterion is read back under its own code by default. When its value
                    // comes from a formula, the formula's code is used instead, because that is
                    // the key CalcFormula writes, and it may differ in case.
                    string criteriaKey = criteria.CriteriaCode;
                    if (!_dictionaryValue.TryGetValue(criteria.CriteriaCode, out resultValue))
                    {
                        formula = GetFormula(criteria.CriteriaCode);
                        if (formula != null)
                        {
                            criteriaKey = formula.FertiVariableCode;
                            CalcFormula(formula);
                        }
                    }
                    // An entry counts here even when its value is null, so such a criterion is
                    // passed to the service as null. Only a criterion with no entry at all is left
                    // out.
                    if (_dictionaryValue.TryGetValue(criteriaKey, out resultValue))
                    {
                        _bellatroFertiEngineService.AddCriteria(criteria.CriteriaCode, resultValue);
                    }
                }
            }

            // Any exception from the service is caught. The result becomes null, and the message
            // is traced in debug mode only.
            try
            {
                // The two out values are used only for the debug trace. Outside debug mode they
                // are discarded.
                resultValue = _bellatroFertiEngineService.GetVariableValue(fertiVariableCode, criterias, out Dictionary<string, string> criteriaValues, out List<string> detailsCalc);
                if (FertiDebug)
                {
                    WriteTraceOfCriteriaValues(criteriaValues);
                    WriteDetailsCodedCalculs(detailsCalc);
                }
            }
            catch (Exception ex)
            {
                resultValue = null;
                if (FertiDebug)
                {
                    fertiEngineListener.WriteLine(String.Format(CultureInfo.InvariantCulture, @"The engine caught an exception generated by BellatroFertiEngineService with the following message :" + ex.Message), outputDebugStringCategory);
                }
            }
            finally
            {
                // The result is stored only when there are no criteria, because the key would be
                // the variable code alone, with nothing to tell apart calls made with different
                // criteria. Requests with criteria therefore go to the service every time. TryAdd
                // keeps an existing entry. Since this runs in finally, a null left by a failed
                // call is stored too, and later requests without criteria return that null without
                // asking again.
                if (criterias.IsNullOrEmpty())
                {
                    _dictionaryValue.TryAdd(fertiVariableCode, resultValue);
                }
            }
            
            if (FertiDebug)
            {
                fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Valeur du poste {0} : {1}", fertiVariableLocalCode, ConvertValueToTrace(resultValue)), outputDebugStringCategory);
            }
            return resultValue;
        }


        /// <summary>
        /// Text for trace lines: null stays null, so the line shows nothing after the colon. Dates
        /// use the current culture, and other values their own ToString.
        /// </summary>
        private static string ConvertValueToTrace(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString(CultureInfo.CurrentCulture);
            }

            return value.ToString();
        }
        
        /// <summary>
        /// Writes the service's calculation detail lines, one trace line each. A null list writes
        /// nothing.
        /// </summary>
        private void WriteDetailsCodedCalculs(List<string> detailsCalc)
        {
            if (detailsCalc == null) return;
            foreach (var traceLine in detailsCalc)
            {
                fertiEngineListener.WriteLine(traceLine, outputDebugStringCategory);
            }
        }


        /// <summary>
        /// Writes the criteria as two rows, codes above values, padded so each column has one
        /// width. For example, the pair Crop and WHEAT starts both rows at " | " (3 characters).
        /// After appending, " | Crop" has 7 characters and " | WHEAT" has 8, so one space pads the
        /// code row. Both rows then get " | " and reach 11 before the next pair.
        /// </summary>
        private void WriteTraceOfCriteriaValues(Dictionary<string, string> criteriaValues)
        {
            // Null or empty criteria write no lines at all, not even the label.
            if (criteriaValues == null || criteriaValues.Count == 0)
            {
                return;
            }

            // The dictionary is replaced by the service's trace form before formatting, and its
            // entries, not the original ones, are written.
            criteriaValues = BellatroFertiEngineService.GetCriteriasForTrace(criteriaValues);

            const string separateur = " | ";
            StringBuilder lineVariableCode = new StringBuilder(separateur);
            StringBuilder lineFertiVariableValue = new StringBuilder(separateur);
            foreach (var fertiCriteria in criteriaValues)
            {
                lineVariableCode.Append(fertiCriteria.Key);
                lineFertiVariableValue.Append(fertiCriteria.Value);

                int lengthLineVariableCode = lineVariableCode.Length;
                int lengthLineFertiVariableValue = lineFertiVariableValue.Length;

                // Whichever row is shorter is padded, so both rows end at the same length after
                // every pair. Because both start with the same separator, each column's separator
                // lines up with the one in the row above.
                if (lengthLineVariableCode > lengthLineFertiVariableValue)
                {
                    lineFertiVariableValue.Append(new string(' ', (lengthLineVariableCode - lengthLineFertiVariableValue)));
                }
                else if (lengthLineVariableCode < lengthLineFertiVariableValue)
                {
                    lineVariableCode.Append(new string(' ', (lengthLineFertiVariableValue - lengthLineVariableCode)));
                }

                lineVariableCode.Append(separateur);
                lineFertiVariableValue.Append(separateur);
            }

            fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "Critères : {0}", lineVariableCode), outputDebugStringCategory);
            // The leading spaces are as wide as the label of the row above, which keeps the
            // separators of both rows aligned.
            fertiEngineListener.WriteLine(string.Format(CultureInfo.InvariantCulture, "           {0}", lineFertiVariableValue), outputDebugStringCategory);
        }


        /// <summary>
        /// Looks up one reference value from the service without criteria and writes it, as a
        /// nullable decimal, to the field matching the code. The service is not re-initialized
        /// here, unlike in Initialize and GetFertiVariable, and the value dictionary is neither
        /// read nor updated. A code missing from the switch is still looked up, but its value is
        /// discarded. A null answer writes null to the target, and a non-numeric answer throws from
        /// Convert.ToDecimal.
        /// </summary>
        public override void GetReferenceValue(string fertiVariableCode, FertiEngineData fertiEngineData)
        {
            var valueResult = _bellatroFertiEngineService.GetVariableValue(fertiVariableCode, null);
            decimal? value = null;
            if (valueResult != null)
            {
                // Invariant culture, so a string answer such as "0.58" converts to 0.58 on any
                // machine.
                value = Convert.ToDecimal(valueResult, CultureInfo.InvariantCulture);
            }

            switch (fertiVariableCode)
            {
                case "CarbonToOrganicMatterRatio":
                    fertiEngineData.FertiEngineDataOut.CarbonToOrganicMatterRatio = value;
                    break;

                case "DefaultCoarseSiltContent":
                    fertiEngineData.FertiEngineDataOut.DefaultCoarseSiltContent = value;
                    break;

                // The only case that writes to the input rather than the output. SoilDepth is
                // replaced with a new value object holding this depth, and InitDictionaryValue
                // reads it under the SoilDepth code on the next calculation.
                case "MaxSoilRootingDepth":
                    fertiEngineData.FertiEngineDataIn.SoilDepth = new FertiEngineDataValue() { Value = value};
                    break;

                case "DefaultLittleStoneContent":
                    fertiEngineData.FertiEngineDataOut.DefaultLittleStoneContent = value;
                    break;

                case "DefaultCEC":
                    fertiEngineData.FertiEngineDataOut.DefaultCEC = value;
                    break;

                case "DefaultClayContent":
                    fertiEngineData.FertiEngineDataOut.DefaultClayContent = value;
                    break;

                case "DefaultTotalCaCO3Content":
                    fertiEngineData.FertiEngineDataOut.DefaultTotalCaCO3Content = value;
                    break;

                case "DefaultOrganicMatterBySoil":
                    fertiEngineData.FertiEngineDataOut.DefaultOrganicMatterBySoil = value;
                    break;

                case "DefaultCNRatio":
                    fertiEngineData.FertiEngineDataOut.DefaultCNRatio = value;
                    break;

                case "DefaultH2OpH":
                    fertiEngineData.FertiEngineDataOut.DefaultH2OpH = value;
                    break;

                case "DefaultUsefulTank":
                    fertiEngineData.FertiEngineDataOut.DefaultUsefulTank = value;
                    break;

                case "DefaultFineSiltContent":
                    fertiEngineData.FertiEngineDataOut.DefaultFineSiltContent = value;
                    break;

                case "DefaultPluvioAugust":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioAugust = value;
                    break;

                case "DefaultPluvioSeptember":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioSeptember = value;
                    break;

                case "DefaultPluvioOctober":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioOctober = value;
                    break;

                case "DefaultPluvioNovember":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioNovember = value;
                    break;

                case "DefaultPluvioDecember":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioDecember = value;
                    break;

                case "DefaultPluvioJanuary":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioJanuary = value;
                    break;

                case "DefaultPluvioFebruary":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioFebruary = value;
                    break;

                case "DefaultPluvioMarch":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioMarch = value;
                    break;

                case "DefaultPluvioApril":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioApril = value;
                    break;

                case "DefaultPluvioMay":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioMay = value;
                    break;

                case "DefaultPluvioJune":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioJune= value;
                    break;

                case "DefaultPluvioJuly":
                    fertiEngineData.FertiEngineDataOut.DefaultPluvioJuly = value;
                    break;

                case "ReferentialPreviousMineralizedNitrogen":
                    fertiEngineData.FertiEngineDataOut.ReferentialPreviousMineralizedNitrogen= value;
                    break;

                case "RefPrevMineralizedNBySoilAndIrrigStatus":
                    fertiEngineData.FertiEngineDataOut.RefPrevMineralizedNBySoilAndIrrigStatus = value;
                    break;

                // RaisingDelay is also filled by the first copy pass of Calc. Initialize replaces
                // the output object, so a later Calc discards what is written here.
                case "RaisingDelay":
                    fertiEngineData.FertiEngineDataOut.RaisingDelay = value;
                    break;

                case "DefaultFineSandContent":
                    fertiEngineData.FertiEngineDataOut.DefaultFineSandContent = value;
                    break;

                case "DefaultCoarseSandContent":
                    fertiEngineData.FertiEngineDataOut.DefaultCoarseSandContent = value;
                    break;

                case "NonAbsorbDelay":
                    fertiEngineData.FertiEngineDataOut.NonAbsorbDelay = value;
                    break;
            }
        }

        /// <summary>
        /// Computes selected variables. Five codes are answered straight from the service and
        /// written by reflection to the output property of the same name. Every other code is
        /// evaluated by one nested Calc with prefetch off. The service is initialized here, and
        /// again by the nested Calc through Initialize. The list is checked for null first.
        /// </summary>
        public override void GetFertiVariable(FertiEngineData fertiEngineData, FertiElements fertiElement, List<string> fertiVariables)
        {
            ParameterHelper.CheckNullParameter(fertiVariables, "fertiVariables");

            // Collects the codes that need formula evaluation. The initial capacity of 1 only sets
            // the starting size; the list grows as codes are added.
            List<string> fertiVariablesWithoutProperty = new List<string>(1);
            _bellatroFertiEngineService.Init(fertiEngineData.FertiEngineDataIn, fertiElement);

            foreach (var fertiVariable in fertiVariables)
            {
                // Exact, case-sensitive comparison. These five are the only codes that bypass
                // formula evaluation, and each needs a FertiEngineDataOut property with exactly
                // that name, because GetProperty looks it up by this string.
                if(fertiVariable == "OrganicIntakeDose" || fertiVariable == "MineralIntakeDose" || fertiVariable == "PreviousOrganicIntakeDose" 
                                        || fertiVariable == "OrganicsContributionRemainsAfterWinter" || fertiVariable == "PrevOrgMatterIntakeEffect")
                {
                    var resultCalc = _bellatroFertiEngineService.GetVariableValue(fertiVariable, null);
                    // PropertyInfo.SetValue does not convert, so the service result must be
                    // assignable to the property's type; a result of another type throws
                    // ArgumentException. The write goes to the output object that fertiEngineData
                    // holds at this moment.
                    typeof(FertiEngineDataOut).GetProperty(fertiVariable).SetValue(fertiEngineData.FertiEngineDataOut, resultCalc);
                }
                else
                {
                    fertiVariablesWithoutProperty.Add(fertiVariable);
                }
            }

            // The nested Calc gets only the remaining codes as its variable list, so it evaluates
            // their formulas and not the main formula. Prefetch is switched off for that run only.
            if(fertiVariablesWithoutProperty.Count != 0)
            {
                _isPrefetchEnabled = false;
                Calc(fertiEngineData.PlotId, fertiElement, fertiEngineData, fertiVariablesWithoutProperty);
            }           
            
            // Restored after the codes are handled, whether or not a nested Calc ran, so the next
            // Calc prefetches again.
            _isPrefetchEnabled = true;
        }

        /// <summary>
        /// Delegates dose computation to the service, passing null as its second argument. The
        /// calculation details it returns through the out parameter are discarded.
        /// </summary>
        public BusinessResult<Dictionary<Guid, IntakeDoseCollection>> CalcIntakeDose(IntakeDoseParameters intakeDoseParameters)
        {
            return _bellatroFertiEngineService.CalcIntakeDose(intakeDoseParameters, null, out List<string> detailsCalc);
        }

        /// <summary>
        /// Delegates to the service unchanged. No field of this engine is read or changed.
        /// </summary>
        public override FertiMethod GetFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters, Connect connect)
        {
            return _bellatroFertiEngineService.GetFertiMethod(fertiMainFormulaParameters, connect);
        }
    }
}
