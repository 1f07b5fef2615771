/*
 * Declares the fertilizing operations on ferti plots and their actions: loading and fetching
 * FertiPlotCollection data, computing and saving it, generating and recalculating fertilizing
 * actions, and maintaining OAD data for plots. Three status styles coexist. Some members return
 * BusinessResult or BusinessResult<T>, some return the collection and give status through an out
 * BusinessResult, and some fill a BusinessResult that the caller passes in. A caller must read
 * whichever of these the member it calls uses.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contrat du service FertiService
    /// </summary>
    public interface IFertiService
    {
        /// <summary>
        /// Returns void, so the only status a caller sees is what ends up in the BusinessResult it
        /// passes in.
        /// </summary>
        void UpdateUserActionPlotResults(IEnumerable<Guid> plotIds, ActionStatuses actionStatuses, BusinessResult businessResult);

        /// <summary>
        /// Returns void and has no out parameter, so whatever it produces can reach the caller only
        /// through the objects it is given, such as the fertivariables list.
        /// </summary>
        void GetFertiVariable(FertiEngineData fertiEngineData, FertiElements fertiElements, List<string> fertivariables);

        BusinessResult SaveOADValidating(PV.Common.Fertilizing.OADValidating oADValidating);

        BusinessResult<bool> CheckFarmstarCodeUnicity(OADDescription oadDescription);

        /// <summary>
        /// The last argument maps each key Guid to a HashSet of Guids, so the ids under one key
        /// never hold duplicates.
        /// </summary>
        BusinessResult<ActionCollection> GenerateFertilizingActions(DefaultFilterSettings defaultFilterSettings, ActionDomainSettings settings, FertiPlotCollection fertiPlots, Dictionary<Guid, HashSet<Guid>> selectedActionsAndSupportsIds);

        /// <summary>
        /// Overload that starts from plot Guids; the next overload starts from an already loaded
        /// FertiPlotCollection. Both return the collection and give status through the out
        /// parameter.
        /// </summary>
        FertiPlotCollection UpdateFertiActionPlotResults(IEnumerable<Guid> plotIds, out BusinessResult businessResult);

        FertiPlotCollection UpdateFertiActionPlotResults(FertiPlotCollection fertiPlots, out BusinessResult businessResult);

        /// <summary>
        /// Same name as the overload that takes actions and an ActionModes value, but this one
        /// returns the collection directly with an out BusinessResult, while that one wraps the
        /// collection in BusinessResult&lt;T&gt;.
        /// </summary>
        FertiPlotCollection UpdateFertilizingActions(PlotCollection plots, FertiPlotCollection fertiPlots, ActionStatuses actionStatuses, out BusinessResult businessResult);

        /// <summary>
        /// isGRCAction defaults to false, so callers that omit it pass false.
        /// </summary>
        BusinessResult<ActionCollection> CalcFertilizingActions(ActionCollection actions, FertiPlotCollection fertiPlots, PlotCollection plots, Boolean isGRCAction = false);

        BusinessResult<FertiPlotCollection> UpdateFertilizingActions(ActionCollection actions, PlotCollection plots, FertiPlotCollection fertiPlots, ActionModes actionMode);

        BusinessResult<Dictionary<string, List<string>>> LoadFertiUserDataMethods();

        /// <summary>
        /// Takes the collection to process and returns only a status, with no collection back.
        /// </summary>
        BusinessResult DeleteDuplicateFertiPlots(FertiPlotCollection fertiPlots);

        BusinessResult<string> InitCodeOAD(Guid harvestYearId);

        BusinessResult<OADDescription> InitVarietyFarmstar(OADDescription oadDescription, Guid fieldId);

        Guid? GetPlotOAD(Guid plotId);

        /// <summary>
        /// Returns the collection and writes status into the BusinessResult the caller supplies,
        /// not into an out parameter.
        /// </summary>
        FertiPlotCollection UpdateActionPlotResults(ActionCollection actions, List<Guid> supportIds, FertiPlotCollection fertiPlots, BusinessResult businessResult);

        BusinessResult<ActionSupportSupplyCollection> GetUserActionCoefficients(Lanlavik.PV.Common.Action.Action action, PlotCollection plots, LookupSupplyCollection lookupSupplies);

        BusinessResult<ActionSupportSupplyCollection> GetFertiActionCoefficients(Lanlavik.PV.Common.Action.Action action, FertiPlotCollection fertiPlots, LookupSupplyCollection lookupSupplies);

        /// <summary>
        /// Besides the returned FertiPlot, gives two outputs: methodChange as a flag and
        /// businessResult for status. Callers read both after the call.
        /// </summary>
        FertiPlot GetDependencyVariableDefaultValues(string fertiVariableCode, FertiPlot fertiPlot, out bool methodChange, out BusinessResult businessResult);

        BusinessResult<FertiPlot> InitializeOADFertilizingData(FertiPlot fertiPlot);

        /// <summary>
        /// The only member here that takes a ServiceLevel; returns the collection and gives status
        /// through the out parameter.
        /// </summary>
        FertiPlotCollection CalcAndSave(FertiPlotCollection fertiPlots, ServiceLevel serviceLevel, out BusinessResult businessResult);

        BusinessResult<FertiPlotCollection> CalcFertiPlotAction(FertiPlotCollection fertiPlots, ActionStatuses actionStatuses);

        /// <summary>
        /// Looks up an id from both a list kind and a code string; the next member needs only the
        /// kind.
        /// </summary>
        BusinessResult<Guid> GetFertiListDataId(FertiListDataKind fertiListDataKind, string defaultDataCode);

        BusinessResult<Guid> GetFertiListDataDefaultId(FertiListDataKind fertiListDataKind);

        BusinessResult<FertiPlotCollection> LoadFertiPlots(FertiPlotFilter fertiPlotFilter);

        /// <summary>
        /// Overload without the uninitialized list; the next overload also hands back, as an out
        /// list, the Guids named uninitializedPlotIds.
        /// </summary>
        FertiPlotCollection GetFertiPlots(FertiPlotFilter fertiPlotFilter, out BusinessResult businessResult);

        FertiPlotCollection GetFertiPlots(FertiPlotFilter fertiPlotFilter, out List<Guid> uninitializedPlotIds, out BusinessResult businessResult);
    }
}
