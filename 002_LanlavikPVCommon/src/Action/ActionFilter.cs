using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Filter of the actions: the kept action filter settings (statuses, period), the ids the actions are narrowed to
    /// (plots, supports, supplies, crops...), what is loaded with them (ActionInfoLevel) and how they are written
    /// or deleted.
    /// </summary>
    public class ActionFilter : FilterBase
    {
        public ActionFilterSettings ActionFilterSettings { get; set; }

        public ActionInfoLevels ActionInfoLevel { get; set; }

        public List<Guid> ActionIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> SupportIds { get; set; }

        public List<Guid> OperationIds { get; set; }

        public List<Guid> CropIds { get; set; }

        public List<Guid> GrowthStageIds { get; set; }

        public List<Guid> HarvestIds { get; set; }

        public List<Guid> SupplyIds { get; set; }

        public List<Guid> ThirdIds { get; set; }

        public List<Guid> EquipmentIds { get; set; }

        /// <summary>Only the actions entered from these sources.</summary>
        public List<short> SourceIds { get; set; }

        /// <summary>Only the actions using supplies of these categories (none: any).</summary>
        public SupplyCategories SupplyCategories { get; set; }

        /// <summary>The kinds of operation of the actions loaded; None: every kind.</summary>
        public Lanlavik.PV.Common.List.Operation.OperationKinds OperationKinds { get; set; }

        /// <summary>Only the actions that are visible.</summary>
        public bool LoadOnlyVisibleActions { get; set; }

        /// <summary>Advised actions are loaded only when they exist and are not closed.</summary>
        public bool OnlyExistingUnClosedAdvisedLoaded { get; set; }

        public bool WithDiagnosisInfo { get; set; }

        /// <summary>The supplies of the actions are read in their order.</summary>
        public bool AddSupplyOrder { get; set; }

        /// <summary>An action load is cut in blocks by the input threshold unless told otherwise.</summary>
        public ActionFilter()
        {
            RespectThreshold = true;
        }

        /// <summary>The time of the action dates is left out of the comparisons.</summary>
        public bool IsActionTimeExcluded { get; set; }

        /// <summary>Whether the user holds the ferti actions right; null until read.</summary>
        public bool? HasFertiActionsRight { get; set; }

        /// <summary>The action itself is deleted with its supports, not only the supports.</summary>
        public bool IsCompleteDelete { get; set; }

        /// <summary>Deleting supports may delete the action left with none.</summary>
        public bool CanDeleteAction { get; set; } = true;

        /// <summary>What depends on the actions is not invalidated after they are written.</summary>
        public bool NoInvalidation { get; set; }

        /// <summary>The computations that follow the writing of actions are not run.</summary>
        public bool IsCalcActionsDisabled { get; set; }

        /// <summary>The actions are written by an import.</summary>
        public bool IsLaunchImport { get; set; }

        /// <summary>The actions are updated, not added.</summary>
        public bool IsUpdating { get; set; }
    }
}
