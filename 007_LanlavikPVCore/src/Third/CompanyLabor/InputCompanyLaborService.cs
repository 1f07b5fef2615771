/*
 * Handles adding, updating, deleting and loading company labors. Rule checks from
 * PVUserRuleService run first, then CompanyLaborDalService does the work, and every public method
 * returns its outcome through an out BusinessResult. After the data layer succeeds, add and update
 * call SaveAttachedUserAndPartnerLink. That method links the labor's attached user to the partner
 * domain owning the current domain, through the ACL and consent adapters. Checks come before
 * writes, and a write is skipped once the result has failed.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.APISoapAdapter;
using System.Net.Http;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using Lanlavik.Diagnostics;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    /// CompanyLabor Service.
    /// </summary>
    public class InputCompanyLaborService : ServiceBase, IInputCompanyLaborService
    {
        #region Methods

        /// <summary>
        /// Adds the specified companyLabor.
        /// </summary>
        /// <param name="companyLabor">The companyLabor.</param>
        public void AddCompanyLabor(Common.Third.CompanyLabor.CompanyLabor companyLabor, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLabor, "companyLabor");
            businessResult = new BusinessResult();
            // The DAL works on collections, so the single labor is wrapped in a one-item
            // collection and passed with an empty filter.
            var companyLabors = new CompanyLaborCollection { companyLabor};
            CompanyLaborDalService.AddCompanyLabors(new CompanyLaborFilter(), companyLabors, businessResult);
            // If the insert failed, the partner link is left alone, so no ACL call is made for a
            // labor that was not stored.
            if (!businessResult.IsSuccess)
            {
                return;
            }
            // Link errors are merged into the same result, so the labor can be stored while the
            // result still reports a failed link.
            businessResult.Merge(SaveAttachedUserAndPartnerLink(companyLabor));
        }

        #region Delete

        /// <summary>
        /// Deletes the CompanyLabors.
        /// </summary>
        /// <param name="companyLaborIds">list of company labors Id</param>        
        public void DeleteCompanyLabors(List<System.Guid> companyLaborIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLaborIds, "CompanyLaborIds");
            businessResult = new BusinessResult();

            // The result of the last-administrator check replaces the fresh one created above; on
            // any violation nothing is deleted.
            businessResult = new PVUserRuleService().CheckLastAdministrator(companyLaborIds);
            if (businessResult.HasViolations())
            {
                return;
            }
            // Ids are checked in order and the method returns at the first violation; with ids a,
            // b, c where b is still linked, c is never checked and no id is deleted.
            foreach (var item in companyLaborIds)
            {
                businessResult.Merge(PVUserRuleService.CheckLinkBetweenCompanyLaborAndUserPartner(item));
                if (businessResult.HasViolations())
                {
                    return;
                }
            }
            if (!businessResult.HasViolations())
            {
                var dal = new CompanyLaborDalService();
                // ReferentialInfosOnly is passed as the delete scope, and DAL errors are written
                // into the same result.
                dal.DeleteCompanyLabors(new CompanyLaborFilter(), companyLaborIds, DeleteScope.ReferentialInfosOnly, businessResult);
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads the CompanyLabor.
        /// </summary>
        /// <param name="companyLaborId">The CompanyLabor id.</param>
        /// <param name="companyLaborInfoLevel">company labor's information levels</param>
        public Common.Third.CompanyLabor.CompanyLabor LoadCompanyLabor(System.Guid companyLaborId, CompanyLaborInfoLevels companyLaborInfoLevel, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLaborId, "companyLaborId");
            // Light loading filtered on a single id; the requested info levels are passed through
            // to the DAL unchanged.
            var filter = new CompanyLaborFilter
            {
                LoadingLevel = LoadingLevel.Light,
                CompanyLaborId = companyLaborId,
                CompanyLaborInfoLevels = companyLaborInfoLevel
            };
            businessResult = new BusinessResult();
            var CompanyLaborCollection = (new CompanyLaborDalService()).LoadCompanyLabors(filter, businessResult);

            // Returns the first match, or null when the DAL gives nothing back; a null return does
            // not by itself say whether the load failed, so callers should also check
            // businessResult.
            if (CompanyLaborCollection != null && CompanyLaborCollection.Count > 0)
            {
                return CompanyLaborCollection[0];
            }

            return null;
        }

        /// <summary>
        /// Loads all company labors related to the default domain.
        /// </summary>                
        public CompanyLaborCollection LoadCompanyLabors(DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");
            businessResult = new BusinessResult();
            // The info levels are fixed here, combining PV complementary infos, associations and
            // the user role set as flags, and loading is complete.
            var companyLaborInfoLevels = CompanyLaborInfoLevels.InfosPVComplementary | CompanyLaborInfoLevels.Associations | CompanyLaborInfoLevels.UserRoleSet;
            // CompanyLaborId is null so the result is not limited to one labor; the set is bounded
            // by defaultFilterSettings instead.
            var filter = new CompanyLaborFilter
            {
                LoadingLevel = Common.LoadingLevel.Complete,
                CompanyLaborInfoLevels = companyLaborInfoLevels,
                DefaultFilterSettings = defaultFilterSettings,
                CompanyLaborId = null
            };
            return new CompanyLaborDalService().LoadCompanyLabors(filter, businessResult);
        }

        #endregion

        #region Save

        /// <summary>
        /// Updates the specified companyLabor.
        /// </summary>
        /// <param name="companyLabor">The companyLabor.</param>
        public void UpdateCompanyLabor(Common.Third.CompanyLabor.CompanyLabor companyLabor, CompanyLaborInfoLevels companyLaborInfoLevel, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLabor, "companyLabor");
            businessResult = new BusinessResult();

            // Wrapped for the collection-based DAL; the filter carries only the requested info
            // levels.
            var companyLabors = new CompanyLaborCollection { companyLabor} ;
            var filter = new CompanyLaborFilter
            {
                CompanyLaborInfoLevels = companyLaborInfoLevel
            };

            // Flag test: with Associations | UserRoleSet the AND yields UserRoleSet and roles are
            // checked; with Associations alone it yields zero and the role check is skipped.
            if ((companyLaborInfoLevel & CompanyLaborInfoLevels.UserRoleSet) == CompanyLaborInfoLevels.UserRoleSet)
            {
                new PVUserRuleService().CheckUserRoles(companyLabor, null, businessResult);
            }

            // With no attached user, the link between this labor and a user partner is checked,
            // and its result joins the role check result.
            if (companyLabor.AttachedUser == null)
            {
                businessResult.Merge(PVUserRuleService.CheckLinkBetweenCompanyLaborAndUserPartner(companyLabor.Id));
            }
            
            // Both checks have run before this test, so a caller can get the violations of both at
            // once; any failure stops the update before the DAL is called.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            CompanyLaborDalService.UpdateCompanyLabors(filter, companyLabors, businessResult);
            
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // The link is saved only when a user is attached and the update succeeded.
            if (companyLabor.AttachedUser != null)
            {
                businessResult.Merge(SaveAttachedUserAndPartnerLink(companyLabor));
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Links the labor's attached user to the partner domain that owns the current domain and
        /// returns its own result, which stays empty when there is nothing to do. Steps run one
        /// after another; the first failed call returns with error code 1 and the localized message
        /// for the error key it gave back.
        /// </summary>
        private static BusinessResult SaveAttachedUserAndPartnerLink(Common.Third.CompanyLabor.CompanyLabor companyLabor)
        {
            var br = new BusinessResult();
            if (companyLabor.AttachedUser == null)
            {
                return br;
            }
            // One HttpClient serves both adapters and is disposed when the method returns, because
            // of the using declaration.
            using var httpClient = new HttpClient();
            var aclAdapter = new ACLAdapter(new ApiClientHelper(new InternalServiceSideHttpRequestHelper(), httpClient));
            Trace.WriteLine("GetPartnerOwnerDomain_Call", TraceLevel.Variable);
            // Each async adapter call is blocked on with GetAwaiter().GetResult(), so this method
            // runs synchronously on the caller's thread.
            var (ownerDomainId, error) = new ConsentAdapter(new ApiClientHelper(new InternalServiceSideHttpRequestHelper(), httpClient)).GetPartnerOwnerDomain(ServiceContext.Current.DomainId).GetAwaiter().GetResult();
            // A non-empty error string is a resource key, turned into a localized message.
            if (!error.IsNullOrEmpty())
            {
                Trace.WriteLine("GetPartnerOwnerDomain_Result_Failed", TraceLevel.Variable);
                br.AddError(1, ApplicationResources.Instance.GetString(error));
                return br;
            }
            Trace.WriteLine("GetPartnerOwnerDomain_Result_Success", TraceLevel.Variable);

            var partnerDomainId = ownerDomainId;
            // Guid.Empty means no owning partner was found, so no link is made and the empty
            // result counts as success.
            if (partnerDomainId == System.Guid.Empty)
            {
                return br;
            }

            // For a user that is not an API user, this user's link to the partner is deleted and
            // the method returns without posting a new one.
            if (!companyLabor.AttachedUser.IsAPIUser)
            {
                Trace.WriteLine("DeleteUserPartnerLinkAsync_Call", TraceLevel.Variable);
                var (success, err) = aclAdapter.DeleteUserPartnerLinkAsync(partnerDomainId, ((User)companyLabor.AttachedUser).Id).GetAwaiter().GetResult();
                if (!success)
                {
                    Trace.WriteLine("DeleteUserPartnerLinkAsync_Result_Failed", TraceLevel.Variable);
                    br.AddError(1, ApplicationResources.Instance.GetString(err));
                    return br;
                }
                Trace.WriteLine("DeleteUserPartnerLinkAsync_Result_Success", TraceLevel.Variable);
                return br;
            }
            else
            {

                Trace.WriteLine("GetUserPartnerLinkFromPartnerId_Call", TraceLevel.Variable);
                (UserPartnerLinkDTO linkedUser, string AclError) = aclAdapter.GetUserPartnerLinkFromPartnerId(partnerDomainId).GetAwaiter().GetResult();
                if (!AclError.IsNullOrEmpty())
                {
                    Trace.WriteLine("GetUserPartnerLinkFromPartnerId_Result_Failed", TraceLevel.Variable);
                    br.AddError(1, ApplicationResources.Instance.GetString(AclError));
                    return br;
                }
                Trace.WriteLine("GetUserPartnerLinkFromPartnerId_Result_Success", TraceLevel.Variable);

                // An existing link whose mode is not UNDEFINED is kept when it already belongs to
                // this user; otherwise that other user's link is removed before the new one is
                // posted. With no link, or an UNDEFINED mode, the code goes straight to posting.
                if (linkedUser != null && linkedUser.DataConsumptionModeCode != "UNDEFINED")
                {
                    if (linkedUser != null && linkedUser.UserId == ((User)companyLabor.AttachedUser).Id)
                    {
                        return br;
                    }
                    // delete link
                    Trace.WriteLine("DeleteUserPartnerLinkAsync_Result_Call", TraceLevel.Variable);
                    var (success, err) = aclAdapter.DeleteUserPartnerLinkAsync(partnerDomainId, linkedUser.UserId).GetAwaiter().GetResult();
                    if (!success)
                    {
                        Trace.WriteLine("DeleteUserPartnerLinkAsync_Result_Failed", TraceLevel.Variable);
                        br.AddError(1, ApplicationResources.Instance.GetString(err));
                        return br;
                    }
                    Trace.WriteLine("DeleteUserPartnerLinkAsync_Result_Success", TraceLevel.Variable);
                }
            }

            // add link
            Trace.WriteLine("PostUserPartnerLinkAsync_Call", TraceLevel.Variable);
            // Reached only on the API-user branch, once any link held by another user has been
            // removed.
            var (isSuccess, error2) = aclAdapter.PostUserPartnerLinkAsync(partnerDomainId, ((User)companyLabor.AttachedUser).Id).GetAwaiter().GetResult();
            if (!isSuccess)
            {
                Trace.WriteLine("PostUserPartnerLinkAsync_Failed", TraceLevel.Variable);
                br.AddError(1, ApplicationResources.Instance.GetString(error2));
                return br;
            }
            Trace.WriteLine("PostUserPartnerLinkAsync_Success", TraceLevel.Variable);
            return br;
        }
    }
}
