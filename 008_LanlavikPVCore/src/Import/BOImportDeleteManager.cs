/*
 * Plugs import-specific behaviour into the generic delete manager for import parameter lists, with
 * delete messages taken from the "Core.Import" path. Selected views are narrowed by category and
 * user domain, ids are deleted through the import service, and each handled view's name is
 * collected into the inherited name list.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Contracts.Core.Import;

namespace Lanlavik.PV.Core.Import
{
    public class BOImportDeleteManager : EntityDeleteManager<ImportParameters, ImportParametersView, System.Guid>
    {
        #region constructor and destructor
        public BOImportDeleteManager(UIListModule<ImportParameters, ImportParametersView> module)
            : base(module) { DeleteMessagesPath = "Core.Import"; }
        #endregion
        #region EntityDeleteManager members
        protected override List<ImportParametersView> FilterItemsToDelete(List<ImportParametersView> deletedItems)
        {
            // Keeps an item only if it is in the Export category or the authenticated user's
            // domain matches GetLanlavikDomain; for such a user every item passes.
            return deletedItems.FindAll(importParameters => importParameters.CategoryId == ImportParametersCategoryIdsEnum.Export
                                                            || PVContextManager.AuthenticatedUser.Domain.Id == PVContextManager.GetLanlavikDomain());
        }

        protected override BusinessResult DeleteEntities(List<System.Guid> ids)
        {
            // All ids are sent in a single service call, with null as the second argument.
            return ServiceProviderHelper<IInputBOImportService>.Instance.DeleteImportsParameters(ids, null);
        }
        protected override string GetName(ImportParametersView view)
        {
            return view.Name;
        }
        protected override void UpdateEntityView(ImportParametersView view)
        {
            // Adds this view's name, as GetName reads it, to the inherited NameList.
            NameList.Add(GetName(view));
        }
        #endregion EntityDeleteManager members
    }
}
