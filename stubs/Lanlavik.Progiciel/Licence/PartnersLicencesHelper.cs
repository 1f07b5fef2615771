// Stand-in for the maker's framework class Lanlavik.Progiciel.Licence.PartnersLicencesHelper: updates, from the licence
// service, the licence of a client's partners. No licence service answers here: the update is refused.
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.Progiciel.Licence
{
    public static class PartnersLicencesHelper
    {
        /// <summary>Updates the partners' licence of the client, application and domain given: always refused.</summary>
        public static void Update(string clientId, string applicationName, int domainId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            businessResult.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
        }
    }
}
