using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Core.Printing.Document.InputDocumentCategory;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.Document
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

    /// <summary>
    /// Manager de suppression des catégories de documents.
    /// </summary>
    public class DocumentCategoryDeleteManager : EntityDeleteManager<DocumentCategory, DocumentCategoryView, System.Guid>
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="module">Module.</param>
        public DocumentCategoryDeleteManager(PVModule<DocumentCategory, DocumentCategoryView> module)
            : base(module)
        {
            // Message keys for this delete flow are looked up under this path, so it must match
            // the category resource entries.
            DeleteMessagesPath = "Core.Printing.DocumentCategory";
        }

        /// <summary>
        /// Méthode permettant de supprimer les <see cref="System.Guid" />.
        /// </summary>
        /// <param name="ids">Ids à supprimer..</param>
        /// <param name="businessResult">Résultat de l'opération.</param>
        protected override void DeleteEntities(System.Collections.Generic.List<System.Guid> ids, out BusinessResult businessResult)
        {
            // The out parameter must be assigned on every path; with no ids the caller gets an
            // empty result and no service call is made.
            businessResult = new BusinessResult();

            // An empty list skips the service round trip entirely.
            if (ids.Count > 0)
            {
                // Suppression des catégories de documents.
                businessResult = ServiceProviderHelper<IInputDocumentCategoryService>.Instance.DeleteDocumentCategories(ids);
            }
        }

        /// <summary>
        /// Récupère le nom des entités.
        /// </summary>
        /// <param name="view">Vue à traiter.</param>
        /// <returns>Le nom de l'entité.</returns>
        protected override string GetName(DocumentCategoryView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Filtre les items pour ne garder que les items pouvant être supprimés.
        /// </summary>
        /// <param name="deletedItems">Items à supprimer.</param>
        /// <returns>Items à supprimer</returns>
        protected override System.Collections.Generic.List<DocumentCategoryView> FilterItemsToDelete(System.Collections.Generic.List<DocumentCategoryView> deletedItems)
        {
            // A new list is built so the caller's selection is left unchanged.
            System.Collections.Generic.List<DocumentCategoryView> filteredDeletedItems = new();

            foreach (DocumentCategoryView documentCategory in deletedItems)
            {
                // Only categories whose IsReferential is exactly 0 are kept; any other value marks
                // reference data and is silently dropped, so it never reaches DeleteEntities.
                if (documentCategory.IsReferential == 0)
                {
                    filteredDeletedItems.Add(documentCategory);
                }
            }

            // May be empty when every selected category is reference data.
            return filteredDeletedItems;
        }
    }
}
