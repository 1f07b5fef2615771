/*
 * Shows one sub-control for each assistance action and makes only the control for the currently
 * chosen action usable. The constructor creates the module through the factory. When the form
 * loads, it loads data only if the module has no current item yet. It also binds CurrentAction
 * one-way to the action lookup's SelectedKey. Every change of CurrentAction runs
 * UpdateControlsVisibility. That method gives the matching control Write rights and gives every
 * other control None rights with Collapsed as its default visibility.
 */
using Lanlavik;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// Interaction logic for InputAssistanceActionForm.
    /// </summary>
    public partial class InputAssistanceActionForm : UIForm
    {
        #region Constructor

        #region Initialize methods

        private void InitializeModule()
        {
            InternalModule = UIModuleFactory.CreateModule<InputAssistanceActionModule>();
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public new InputAssistanceActionModule Module
        {
            // The `as` cast yields null when InternalModule holds a different module type, so
            // callers must check before use.
            get { return base.InternalModule as InputAssistanceActionModule; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InputAssistanceActionForm" /> class.
        /// </summary>
        public InputAssistanceActionForm()
            : base()
        {
            this.InitializeComponent();

            InitializeModule();

            // Data is loaded only when no current item exists, so a form that is loaded again
            // keeps the entity and edits it already holds.
            Loaded += new RoutedEventHandler((obj, arg) =>
            {
                if (Module.CurrentItem == null)
                {
                    Module.LoadData();
                }
            });

            // The binding is one-way, so the form follows the lookup's SelectedKey and never
            // writes an action back into the lookup.
            BindingOperations.SetBinding(this, CurrentActionProperty, new Binding("SelectedKey")
           {
               Mode = BindingMode.OneWay,
               Source = this.xActionLookup
           });

            // Runs once with the default action None, so every action control starts collapsed
            // before anything is selected.
            UpdateControlsVisibility();
        }
        #endregion

        #region CurrentAction (dp)

        /// <summary>Gets/Sets the CurrentAction dependency property value.</summary>
        public AssistanceAction CurrentAction
        {
            get { return (AssistanceAction)GetValue(CurrentActionProperty); }
            set { SetValue(CurrentActionProperty, value); }
        }

        /// <summary>Register the CurrentAction dependency property.</summary>
        public static readonly DependencyProperty CurrentActionProperty = DependencyProperty.Register("CurrentAction", typeof(AssistanceAction), typeof(InputAssistanceActionForm), new UIPropertyMetadata(AssistanceAction.None, (d, e) => (d as InputAssistanceActionForm).CurrentActionChanged()));

        private void CurrentActionChanged()
        {
            UpdateControlsVisibility();
        }

        /// <summary>
        /// Maps each action to its named child control, and None maps to null. Any enum value
        /// without a case throws NotImplementedException. UpdateControlsVisibility walks every enum
        /// value, so a new action needs a case here or the form throws.
        /// </summary>
        private UIControl GetControl(AssistanceAction action)
        {
            switch (action)
            {
                case AssistanceAction.None:
                    return null;
                case AssistanceAction.RenameUser:
                    return this.xRenameUser;
                case AssistanceAction.RenameFarmGroup:
                    return this.xRenameFarmGroup;
                case AssistanceAction.UpdateThreshold:
                    return this.xUpdateThreshold;
                case AssistanceAction.UpdateActionThreshold:
                    return this.xUpdateActionThreshold;
                case AssistanceAction.ActionPlotHarvestYearMismatch:
                    return this.xActionPlotHarvestYearMismatch;
                case AssistanceAction.AssociatePreviousPlot:
                    return this.xAssociatePreviousPlot;
                case AssistanceAction.DeletePhytoUse:
                    return this.xDeletePhytoUse;
                case AssistanceAction.UpdateOldRefPhyto:
                    return this.xUpdateOldRefPhyto;
            }

            throw new NotImplementedException();
        }

        private void UpdateControlsVisibility()
        {
            // When CurrentAction is None this is null, so no control matches in the loop below and
            // all controls are hidden.
            var uiControlToShow = GetControl(CurrentAction);

            // None is skipped because it has no control.
            foreach (AssistanceAction value in Enum.GetValues(typeof(AssistanceAction)))
            {
                if (value == AssistanceAction.None)
                {
                    continue;
                }

                var uiControl = GetControl(value);

                // For example, with CurrentAction = DeletePhytoUse, xDeletePhytoUse gets Write and
                // the other seven controls get None.
                FunctionManager.SetOverrideRightType(uiControl, uiControl == uiControlToShow ? RightType.Write : RightType.None);
                // Controls whose right type is None fall back to Collapsed, so only the Write
                // control stays visible.
                FunctionManager.SetDefaultVisibilityWithRightTypeNone(uiControl, Visibility.Collapsed);
            }
        }
        #endregion
    }
}
