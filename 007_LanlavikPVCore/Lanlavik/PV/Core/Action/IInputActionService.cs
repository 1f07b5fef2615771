/*
 * Declares the action service contract by combining the generic loader and merger for Action and
 * ActionFilter with action-specific operations. Results come back in two styles: older members set
 * an out BusinessResult next to their return value or other outputs, while newer ones wrap the
 * data in BusinessResult<T>.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action
{
    using Action = Lanlavik.PV.Common.Action.Action;

    /// <summary>
    /// The action input service (InputActionService) as the client calls it: actions added, loaded, updated, deleted
    /// and generated from a reference plot's actions; it is the loader of the actions (<see cref="ILoader{TEntity,TFilter}.LoadData"/>)
    /// that the action screen's loading manager calls.
    /// </summary>
    public interface IInputActionService : ILoader<Action, ActionFilter>, IMerger<Action, ActionFilter>
    {
        /// <summary>
        /// Besides the result, this hands back an order value through actionOrder;
        /// unitConversionMode is UnitConversionMode.None when the caller omits it.
        /// </summary>
        void AddAction(Action action, DiagnosisKind diagnoses, out BusinessResult businessResult, out int actionOrder, UnitConversionMode unitConversionMode = UnitConversionMode.None);

        ActionCollection LoadActions(List<Guid> actionIds, LoadingLevel loadingLevel, ActionInfoLevels actionInfoLevels, ActionFilter actionFilter, out BusinessResult businessResult);

        BusinessResult<List<Guid>> LoadActionIds(List<Guid> farmIds, Guid harvestYearId, ActionStatuses actionStatuses);

        /// <summary>
        /// Besides the result, this fills advisedActionsNewIds with a Guid-to-Guid map whose name
        /// points to advised actions paired with new ids.
        /// </summary>
        void UpdateActions(ActionCollection actions, ActionInfoLevels actionInfoLevels, DiagnosisKind diagnoses, out Dictionary<Guid, Guid> advisedActionsNewIds, out BusinessResult businessResult, UnitConversionMode unitConversionMode = UnitConversionMode.None);

        void DeleteActions(List<Guid> actionIds, ActionDeleteMode actionDeleteMode, out BusinessResult businessResult);

        /// <summary>
        /// Support ids and action ids are passed as separate lists, alongside DeleteKinds and
        /// ActionStatuses values.
        /// </summary>
        void DeleteActionSupports(List<Guid> supportIds, List<Guid> actionIds, DeleteKinds deleteKinds, ActionStatuses actionStatuses, out BusinessResult businessResult);

        /// <summary>
        /// The input maps each action Guid to a list of plot Guids, and the output maps Guids to
        /// one Point2d each.
        /// </summary>
        BusinessResult<Dictionary<Guid, Point2d>> GetCentroidActions(Dictionary<Guid, List<Guid>> idActionsWithIdPlots);

        BusinessResult<ActionCollection> LoadActionHistory(Guid plotId, int nbHarvestYears);

        /// <summary>
        /// Takes the target plot ids, one reference plot, the chosen reference action ids and a
        /// double offset.
        /// </summary>
        BusinessResult<ActionGenerationResult> Generate(IList<Guid> plotIds, Guid refPlotId, IList<Guid> refActionIds, double offset);

        BusinessResult TestSiexIds(Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings);
    }
}
