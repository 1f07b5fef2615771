using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Paramètres du message de synchronisation pour la tâche PV
    /// </summary>
    public class SyncDocumentMessageParameters : SyncMessageParameters
    {
        /// <summary>
        /// Constructeur d'une instance de <see cref="SyncDocumentMessageParameters"/>
        /// </summary>
        public SyncDocumentMessageParameters()            
        {        
        }
    }
}
