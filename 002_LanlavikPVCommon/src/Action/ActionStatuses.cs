using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Statuses of an action. Values as in 018 (Lanlavik.PV.ParcelActivity.Orchestrator.Activities.Enums.ActionStatuses);
    /// Completed (justified) is the realised status, Lost (not realised, loss) is added here.
    /// </summary>
    [Flags]
    public enum ActionStatuses
    {
        Undefined = 0,
        Realized = 1,
        Planned = 2,
        Advised = 4,
        Lost = 8,
        Completed = Realized,

        // The names the prints give the statuses (010 Printing); Ongoing, Warning and PlanLabelStocked are states of
        // their own.
        None = Undefined,
        COMPLETED = Realized,
        Performed = Realized,
        Valide = Realized,
        Done = Realized,
        ExecutedOrder = Realized,
        PLANNED = Planned,
        Plan = Planned,
        Prev_For_Real = Planned,
        ToDo = Planned,
        Scheduled = Planned,
        Previsionnel = Planned,
        ONGOING = 16,
        EnCours = ONGOING,
        Warning = 32,
        PlanLabelStocked = 64,

        // Other names the engine's queries give the realised (done, approved) and planned statuses.
        APPROVED = Realized,
        Validated = Realized,
        Valid = Realized,
        ENABLE = Realized,
        Carried_Out = Realized,
        Applied = Realized,
        Previsional = Planned,
        /// <summary>An action waiting for confirmation (the platform export selects it); the flag is chosen here.</summary>
        ToBeConfirmed = 128,

        /// <summary>The state of an advised (recommended) action, which a split or a conversion may change.</summary>
        ApplicationRecommended = Advised,
        Yes = Realized,

        // The statuses the fertilizing engine names: the initial plan and the running season read the plan's
        // settings, Checked is the realised status its queries test, Available the doses already there, Simulation
        // the fertilization plan's results.
        Initial = 256,
        Running = 512,
        Checked = Realized,
        Available = Realized | Planned,
        Simulation = 1024,
        // The statuses the ferti diagnoses name: the job (realised) and programme (planned) actions, the actions on a
        // crop entered in stock (checked against the realised ones as well), and the actions yet to come (planned or
        // advised) whose doses follow the corrected remains.
        ACT_JOB = Realized,
        ACT_PROGRAM = Planned,
        ACT_STOCK = 2048,
        Future = Planned,
        Standin = Advised,
        /// <summary>The real (realized) status, as the delivery note loads name it.</summary>
        REAL = Realized,
        /// <summary>Taken into account: an operation counts as used by the realised actions.</summary>
        Prise = Realized,
        // The names the fertilizing and supply services give the statuses.
        Achieved = Realized,
        ActionExecuted = Realized,
        Realised = Realized,
        ActionInPlanted = Planned,
        ActionToBeExecuted = Planned,
        NotRealized = Planned,
        Recommended = Advised,
        PreventionAction = Advised,
        Current = ONGOING,
        IN_PROGRESS = ONGOING,
        All = Realized | Planned | Advised,
        /// <summary>The closed (done) actions the ferti plots to update are narrowed to when no plan is calculated.</summary>
        Closed = Realized,
        // The names the action services give the statuses: the executed and rule-checked actions are the realised ones,
        // the current advised and the suggestions the advised ones.
        Executed = Realized,
        RuleChecked = Realized,
        CurrentAdvised = Advised,
        Suggestion = Advised,
        // The groups of statuses an action filter shows (the action load reads the status ids of the flags set): the
        // active actions (realised and planned), the advised actions of advices still open, and those of closed advices
        // (a flag of its own, which users without the fertilizing right lose, whose status id is the advised one).
        ActiveActions = Realized | Planned,
        UnclosedAdvisedActions = Advised,
        [Lanlavik.Data.EnumValueDescription("ClosedActions", "4")]
        ClosedActions = 4096,
        // The plot services' names: the status bits (1, 2, 4) the plot use check ORs over a plot's actions (performed,
        // planned, and the third as the cancelled one); a plot cut recomputes its posted (realised) and calculated
        // (planned) ferti actions; a plot moved to another farm loses its actions of every status.
        WithPerformedAction = Realized,
        WithActionPlanned = Planned,
        WithCanceledAction = Advised,
        Posted = Realized,
        Calculated = Planned,
        Updated = All,
        /// <summary>The export's name of the actions under way.</summary>
        InProgress = ONGOING,
        /// <summary>The planned actions confirmed as done: the import recomputes the ferti calendar of realised actions.</summary>
        PlanificationConfirmedDone = Realized,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Computed = 8192,
        Initialized = 16384,
        NotYetTaken = 32768,
        Predicted = 65536,
        SupplyCount = 131072,
        // The import, action and mobility screens' names of the same statuses (Abandon the lost one, Demand, New and
        // NotAdvised states of their own: the next free bits).
        Abandon = Lost,
        Advice = Advised,
        COMPLETED_REALIZED = Realized,
        Conseille = Advised,
        Demand = 262144,
        New = 524288,
        NonRealise = Planned,
        NotAdvised = 1048576,
        NotStarted = Planned,
        OnGoing = ONGOING,
        Prevu = Planned,
        Realise = Realized,
        Realisee = Realized,
        ToConfirm = ToBeConfirmed,
        /// <summary>The advised actions still to be carried out (the action filter's advised status).</summary>
        Stillto_be_advise = Advised,
        Forced = 2097152,
        // The plot screen's names: the distributed actions (sent out, which its action commands leave alone: the next free bit),
        // and the status it proposes for the actions a split makes of advised ones (planned: chosen, the code gives none).
        Black = 4194304,
        Near = Planned
    }
}
