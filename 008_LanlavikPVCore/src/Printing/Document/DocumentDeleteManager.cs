using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Core.Printing.Document.InputDocument;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Manager de suppression des modèles de documents.
    /// </summary>
    public class DocumentDeleteManager : EntityDeleteManager<Common.Printing.Document.Document, DocumentView, System.Guid>
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="module">Module.</param>
        public DocumentDeleteManager(UIListModule<Common.Printing.Document.Document, DocumentView> module)
            : base(module)
        {
            // Message keys for this delete flow are looked up under this path, distinct from the
            // category path.
            DeleteMessagesPath = "Core.Printing.Document";
        }

        /// <summary>
        /// Méthode permettant de supprimer les <see cref="System.Guid" />.
        /// </summary>
        /// <param name="ids">Ids à supprimer.</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        protected override void DeleteEntities(System.Collections.Generic.List<System.Guid> ids, out BusinessResult businessResult)
        {
            // The out parameter must be assigned even when nothing is deleted, so an empty id list
            // yields an empty result.
            businessResult = new BusinessResult();

            if (ids.Count > 0)
            {
                // Suppression des documents.
                businessResult = ServiceProviderHelper<IInputDocumentService>.Instance.DeleteDocuments(ids);
            }
        }

        /// <summary>
        /// Récupère le nom des entités.
        /// </summary>
        /// <param name="view">Vue à traiter.</param>
        /// <returns>Le nom de l'entité.</returns>
        protected override string GetName(DocumentView view)
        {
            // The displayed name comes from the nested description, which must be set for each
            // view passed here.
            return view.Entity.DocumentDescription.Name;
        }

        /// <summary>
        /// Filtre les items pour ne garder que les items pouvant être supprimés.
        /// </summary>
        /// <param name="deletedItems">Items à supprimer.</param>
        /// <returns>Items à supprimer.</returns>
        protected override System.Collections.Generic.List<DocumentView> FilterItemsToDelete(System.Collections.Generic.List<DocumentView> deletedItems)
        {
            System.Collections.Generic.List<DocumentView> filteredBodyItems = new();

            foreach (DocumentView document in deletedItems)
            {
                // Only templates whose override right is exactly FullControl are kept; any lesser
                // right drops the item without error, so partially controlled templates are never
                // sent for deletion.
                if (document.IsCustomOverrideRightType == RightType.FullControl)
                {
                    filteredBodyItems.Add(document);
                }
            }

            // The result may be empty when no selected template grants full control.
            return filteredBodyItems;
        }
    }
}
