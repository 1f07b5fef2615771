using System.Windows.Input;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Routed commands of the action screens (the documents tab's button joining a document to the action).
    /// </summary>
    public static class CoreCommands
    {
        private static readonly RoutedCommand _connectDocumentToAction = new RoutedCommand("ConnectDocumentToAction", typeof(CoreCommands));

        /// <summary>
        /// Joins a document to the current action; sent to the action's documents grid.
        /// </summary>
        public static RoutedCommand ConnectDocumentToAction
        {
            get { return _connectDocumentToAction; }
        }
    }
}
