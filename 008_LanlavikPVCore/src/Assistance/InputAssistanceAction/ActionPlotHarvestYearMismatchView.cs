/*
 * Wraps an ActionPlotHarvestYearMismatch entity and shows its ActionsOnError list as
 * ActionOnErrorView rows. Execute asks the input assistance action service for actions whose plots
 * sit on another harvest year and, when the result passes CheckBusinessResult, fills the list and
 * shows a success message. ResetData opens an edit and empties the list.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Text;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{    /// <summary>
     /// Data view for <see cref="ActionPlotHarvestYearMismatch"/>
     /// </summary>
    public class ActionPlotHarvestYearMismatchView : EntityViewBase<ActionPlotHarvestYearMismatch>
    {
        /// <summary>
        /// Instances of <see cref="ActionPlotHarvestYearMismatch"/> handled by <see cref="ActionPlotHarvestYearMismatchView"/>
        /// </summary>
        public static readonly EntityInstanceProperty<ActionPlotHarvestYearMismatch, ActionPlotHarvestYearMismatchView> ActionPlotHarvestYearMismatchViewInstance = new();

        /// <summary>
        /// Property ActionsOnError for instances of <see cref="ActionPlotHarvestYearMismatch"/>
        /// </summary>
        public static readonly EntityListProperty<ActionPlotHarvestYearMismatch, ActionPlotHarvestYearMismatchView, ActionOnError, ActionOnErrorView> ActionsOnErrorProperty = new("ActionsOnError");

        /// <summary>
        /// Gets the ActionsOnError
        /// </summary>
        public ListView<ActionOnErrorView> ActionsOnError
        {
            get { return this.GetValue(ActionsOnErrorProperty); }
        }

        /// <summary>
        /// Returns false on every path, including after a successful refresh, so callers cannot use
        /// the return value to tell the two apart.
        /// </summary>
        public bool Execute()
        {
            var result = Module.InstanceOf<IInputAssistanceActionService>().ListActionWithPlotsOnOtherHarvestYear();
            if (CheckBusinessResult(result))
            {
                // Clearing first means the list holds only the latest service results rather than
                // adding them to earlier rows.
                ActionsOnError.Clear();
                ActionsOnError.SetValues(result.Value, false);
                DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));
            }
            return false;
        }
        public void ResetData()
        {
            this.BeginEdit();
            // ResetData tolerates a null list and simply skips clearing it.
            if (ActionsOnError != null)
            {
                ActionsOnError.Clear();
            }

        }
    }
}
