/*
 * Deletes companies selected in a list module by building on the generic entity-delete base, which
 * is given a message-resource prefix and the labels of entity types related to a company.
 * Companies flagged as organizations are dropped from the selection before anything is deleted.
 * The remaining ids go to the streaming company service only after the user confirms in a warning
 * dialog. If the user declines, or the service returns violations, CancelDelete is set. The wait
 * indicator is turned off while the dialog is open and turned back on afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Third.Company.InputCompany;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Manager for delete Company action
    /// </summary>
    public class CompanyDeleteManager : EntityDeleteManager<Common.Third.Company.Company, CompanyView, Guid>
    {
        #region Protected Methods

        /// <summary>
        /// Get Message Path by UserParameters.DataMode
        /// </summary>
        internal string DeleteMessagePathInternal
        {
            // Gives code in the same assembly read access to the protected message prefix that the
            // constructor assigns.
            get { return base.DeleteMessagesPath; }
        }

        #endregion Protected Methods

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module">Module.</param>
        public CompanyDeleteManager(UIListModule<Common.Third.Company.Company, CompanyView> module)
            : base(module)
        {
            // The prefix is set in the constructor, so it is already in place before any delete
            // runs.
            base.DeleteMessagesPath = "Core.Third.Company";
            // These labels are resolved from resources once, when the manager is constructed.
            base.RelatedEntitiesList.Add(ApplicationResources.Instance.GetString("Core.Third.Company.Message.RelatedCompanyLabor"));
            base.RelatedEntitiesList.Add(ApplicationResources.Instance.GetString("Core.Third.Company.Message.RelatedFarm"));
            base.RelatedEntitiesList.Add(ApplicationResources.Instance.GetString("Core.Third.Company.Message.RelatedEquipment"));
            base.RelatedEntitiesList.Add(ApplicationResources.Instance.GetString("Core.Third.Company.Message.RelatedExternalThird"));
        }

        #endregion Constructors

        #region Private virtual methode

        /// <summary>
        /// Get name of the current Company
        /// </summary>
        /// <param name="view">CompanyView</param>
        /// <returns>Name of the company</returns>
        protected override string GetName(CompanyView view)
        {
            // Assumes ThirdDescription is populated on every view that is passed in.
            return view.ThirdDescription.Name;
        }

        /// <summary>
        /// Filter the list of Company to delete
        /// </summary>
        /// <param name="deletedItems">Items to delete</param>
        /// <returns>Return the list of companies that are not organizations</returns>
        protected override List<CompanyView> FilterItemsToDelete(List<CompanyView> deletedItems)
        {
            // FindAll returns a new list. For example, three selected companies with one
            // organization among them yield two to delete, and an empty selection yields an empty
            // list.
            return deletedItems.FindAll(
                item => !item.IsOrganization);
        }

        /// <summary>
        /// Delete companies
        /// </summary>
        /// <param name="ids">list id</param>
        /// <param name="businessResult">Business Result</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // Assigned up front so the out parameter always holds a result, even when the user
            // declines or no ids are given.
            businessResult = new BusinessResult();
            var deleteMessage = ApplicationResources.Instance.GetString("Core.Third.Company.Message.DeleteConfirmMessage");

            // The wait status is disabled so the modal confirmation dialog can be used.
            Wait.DisableWaitStatus();
            if (DialogBoxService.Warning(deleteMessage, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                Wait.EnableWaitStatus();
                DocumentIdsParameters idsParameter = new DocumentIdsParameters();
                // With an empty id list no service call is made, businessResult stays empty and
                // CancelDelete is left untouched.
                if (ids.Count > 0)
                {
                    idsParameter.Ids = ids;
                    // The business result is read inside the using block, before the stream
                    // response is disposed.
                    using (Lanlavik.ServiceModel.Streaming.StreamResponse response = ServiceProviderHelper<IInputCompanyStreamingService>.Instance.DeleteCompanies(idsParameter))
                    {
                        businessResult = response.Br;
                    }

                    if (businessResult.HasViolations())
                    {
                        // Violations from the service mark this delete as cancelled.
                        CancelDelete = true;

                        return;
                    }
                }
            }
            else
            {
                // Reached when the user answers No; the wait status is restored here as well.
                CancelDelete = true;
                Wait.EnableWaitStatus();
            }
        }
        #endregion Private virtual methode
    }
}
