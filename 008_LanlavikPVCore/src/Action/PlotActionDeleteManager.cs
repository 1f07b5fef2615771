/*
 * Builds the delete confirmation text: a single deleted action gives a message formatted with its
 * number of plots, several give one formatted with the action count.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Concerne exclusivement les actions saisies sur une parcelle
    /// </summary>
    public class PlotActionDeleteManager : ActionDeleteManager
    {
        public PlotActionDeleteManager(ReadOnlyCollection<ActionView> deletedItems) : base(deletedItems)
        {
        }

        public PlotActionDeleteManager(UIListModule<Common.Action.Action, ActionView> module) : base(module)
        {
        }

        /// <inheritdoc/>
        public override string GetDeleteRequestMessage(bool withReadOnlyItems)
        {
            if (_deletedItems.Count == 1)
            {
                // The resource string's placeholder receives the plot count, formatted with the
                // invariant culture.
                return string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Action.Message.ConfirmDeleteOneActionInFields"), _deletedItems.First().ActionPlots.Count);
            }

            return string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Action.Message.ConfirmDeleteActionsInFields"), _deletedItems.Count);
        }
    }
}
