/*
 * Holds the data for a step that completes realized actions: a plain entity carrying lists of
 * realized and planned actions plus three display flags, and a view that wraps it and exposes each
 * member as a bindable property. The view's static descriptors name the entity members by string,
 * and each view property reads and writes through its descriptor with GetValue and SetValue. The
 * list members appear on the view as ListView<ActionView>. The two WithoutEdit methods instead
 * take raw action lists and hand them to SetValueWithoutEdit.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action.CompleteRealized
{
    /// <summary>
    /// Plain entity wrapped by CompleteRealizedActionsView; it holds data only and has no logic of
    /// its own.
    /// </summary>
    public class CompleteRealizedActions
    {
        /// <summary>
        /// Both lists hold the common Action type; the view presents them wrapped as
        /// ListView&lt;ActionView&gt; through RealizedActionsProperty and PlannedActionsProperty.
        /// </summary>
        public List<Lanlavik.PV.Common.Action.Action> RealizedActions { get; set; }
        public List<Lanlavik.PV.Common.Action.Action> PlannedActions { get; set; }
        /// <summary>
        /// The three flags are plain booleans that default to false, and the view exposes each one
        /// through its own value descriptor.
        /// </summary>
        public bool ShowAllPlanned { get; set; }
        public bool ShowAllAdvised { get; set; }
        public bool RemovePlannedPlots { get; set; }
    }

    public class CompleteRealizedActionsView : EntityViewBase<CompleteRealizedActions>
    {
        /// <summary>
        /// Descriptor that links the entity type to this view type, as opposed to the per-member
        /// descriptors below.
        /// </summary>
        public static readonly EntityInstanceProperty<CompleteRealizedActions, CompleteRealizedActionsView> CompleteRealizedActionsViewInstance = new EntityInstanceProperty<CompleteRealizedActions, CompleteRealizedActionsView>();

        /// <summary>
        /// The string passed here is the name of the entity member this list descriptor stands for.
        /// </summary>
        public static readonly EntityListProperty<CompleteRealizedActions, CompleteRealizedActionsView, Common.Action.Action, ActionView> RealizedActionsProperty =
                        new EntityListProperty<CompleteRealizedActions, CompleteRealizedActionsView, Common.Action.Action, ActionView>("RealizedActions");

        public static readonly EntityListProperty<CompleteRealizedActions, CompleteRealizedActionsView, Common.Action.Action, ActionView> PlannedActionsProperty =
                        new EntityListProperty<CompleteRealizedActions, CompleteRealizedActionsView, Common.Action.Action, ActionView>("PlannedActions");

        public static readonly EntityValueProperty<CompleteRealizedActionsView, bool> ShowAllPlannedProperty =
                new EntityValueProperty<CompleteRealizedActionsView, bool>("ShowAllPlanned");

        public static readonly EntityValueProperty<CompleteRealizedActionsView, bool> ShowAllAdvisedProperty =
                new EntityValueProperty<CompleteRealizedActionsView, bool>("ShowAllAdvised");

        /// <summary>
        /// Like the other value descriptors, this one names the matching entity boolean by string.
        /// </summary>
        public static readonly EntityValueProperty<CompleteRealizedActionsView, bool> RemovePlannedPlotsProperty =
                    new EntityValueProperty<CompleteRealizedActionsView, bool>("RemovePlannedPlots");

        /// <summary>
        /// The getter returns the descriptor's ListView&lt;ActionView&gt;, and the setter writes
        /// through SetValue, not the WithoutEdit path.
        /// </summary>
        public ListView<ActionView> RealizedActions
        {
            get { return GetValue(RealizedActionsProperty); }
            set { SetValue(RealizedActionsProperty, value); }
        }

        public ListView<ActionView> PlannedActions
        {
            get { return GetValue(PlannedActionsProperty); }
            set { SetValue(PlannedActionsProperty, value); }
        }
        public bool ShowAllPlanned
        {
            get { return GetValue(ShowAllPlannedProperty); }
            set { SetValue(ShowAllPlannedProperty, value); }
        }
        public bool ShowAllAdvised
        {
            get { return GetValue(ShowAllAdvisedProperty); }
            set { SetValue(ShowAllAdvisedProperty, value); }
        }
        public bool RemovePlannedPlots
        {
            get { return GetValue(RemovePlannedPlotsProperty); }
            set { SetValue(RemovePlannedPlotsProperty, value); }
        }

        /// <summary>
        /// Takes a raw action list rather than a ListView and stores it through
        /// SetValueWithoutEdit, a different path from the RealizedActions setter.
        /// </summary>
        public void SetRealizedActionsWithoutEdit(List<Common.Action.Action> actions)
        {
            SetValueWithoutEdit(RealizedActionsProperty, actions);
        }

        /// <summary>
        /// Counterpart of SetRealizedActionsWithoutEdit for the planned list, using the same
        /// SetValueWithoutEdit path.
        /// </summary>
        public void SetPlannedActionsWithoutEdit(List<Common.Action.Action> actions)
        {
            SetValueWithoutEdit(PlannedActionsProperty, actions);
        }
    }
}
