using System.Windows.Documents;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// Carries the synchronization summary text. Both properties are plain storage without
    /// validation, so either stays null until assigned.
    /// </summary>
    public class SyncSyntheticReport
    {
        private string _subtitle;
        private FlowDocument _description;

        /// <summary>
        /// Sous titre de la synthèse
        /// </summary>
        public string Subtitle
        {
            get { return _subtitle; }
            set { _subtitle = value; }
        }

        /// <summary>
        /// FlatDoc présentant les messages de la synthèse sous forme de liste
        /// </summary>
        public FlowDocument Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
