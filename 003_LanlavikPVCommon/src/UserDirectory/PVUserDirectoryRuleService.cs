/*
 * Checks uniqueness rules for users and domains. Each check looks up existing records through a
 * new PVUserDirectoryService. A clash is reported as an Error-level violation on the Login or Id
 * property of the checked entity in a fresh BusinessResult. ParameterHelper checks each input for
 * null before anything else runs. The lookups' own results are kept in a local variable.
 */
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common.UserDirectory
{
    public class PVUserDirectoryRuleService
    {
        /// <summary>
        /// Flags a clash when the users search returns any user for the domain and user details
        /// given.
        /// </summary>
        public void CheckUserUnicity(User userInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");

            businessResult = new BusinessResult();

            BusinessResult result = null;

            // Uses domain id -1 when the user has no domain.
            var users = userInfo.Domain != null ?
                 new PVUserDirectoryService().GetUsers(userInfo.Domain.Id, userInfo, false, out result) :
                 new PVUserDirectoryService().GetUsers(-1, userInfo, false, out result);

            if (users != null && users.Any())
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["Login"].Violations.Add(
                    FrameworkBusinessErrorKinds.DomainRef.UserAlreadyExists,
                    BusinessViolationLevel.Error,
                    Lanlavik.Data.Internal.ResourceTypes.Text,
                    "Startup.Errors.UserAlreadyExists");
            }
        }

        /// <summary>
        /// Flags a clash only when the login belongs to another user, so a user keeping their own
        /// login passes.
        /// </summary>
        public void CheckUserLogOnUnicity(User userInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");

            businessResult = new BusinessResult();

            BusinessResult result = null;

            User user = userInfo.Domain != null ?
                 new PVUserDirectoryService().GetUser(userInfo.Domain.Id, userInfo.Login, false, out result) :
                 new PVUserDirectoryService().GetUser(-1, userInfo.Login, false, out result);

            // Comparing Ids excludes the checked user itself, so an update that leaves the login
            // unchanged produces no violation.
            if (user != null && user.Id != userInfo.Id)
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["Login"].Violations.Add(
                    FrameworkBusinessErrorKinds.DomainRef.UserAlreadyExists,
                    BusinessViolationLevel.Error,
                    Lanlavik.Data.Internal.ResourceTypes.Text,
                    "Startup.Errors.UserAlreadyExists");
            }
        }

        /// <summary>
        /// Flags a clash when a domain with the same Id already exists.
        /// </summary>
        public DomainDescription CheckDomainIdUnicity(DomainDescription domainInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(domainInfo, "domainInfo");

            businessResult = new BusinessResult();

            BusinessResult result = null;

            DomainDescription domain = new PVUserDirectoryService().GetDomain(domainInfo.Id, false, out result);

            if (domain != null)
            {
                businessResult.EntitiesRef[domainInfo].PropertiesRef["Id"].Violations.Add(
                    FrameworkBusinessErrorKinds.DomainRef.DomainIdAlreadyExists,
                    BusinessViolationLevel.Error,
                    Lanlavik.Data.Internal.ResourceTypes.Text,
                     "Startup.Errors.DomainIdAlreadyExists");
            }

            // Returns the input object, not the domain found by the lookup.
            return domainInfo;
        }
    }
}
