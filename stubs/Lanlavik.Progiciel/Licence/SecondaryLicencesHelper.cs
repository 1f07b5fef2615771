// Stand-in for the maker's framework class Lanlavik.Progiciel.Licence.SecondaryLicencesHelper: reads and installs the
// secondary licences the licence service gives. No licence service answers here: no secondary licence is installed, and
// installing one is refused, so nothing passes the licence check.
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.Progiciel.Licence
{
    public static class SecondaryLicencesHelper
    {
        /// <summary>The file of the secondary licence installed for the product; null when none is.</summary>
        public static System.IO.Stream GetSecondaryLicence(int productId)
        {
            return null;
        }

        /// <summary>Installs a secondary licence: always refused.</summary>
        public static BusinessResult InstallSecondaryLicence(System.IO.Stream secondaryLicence)
        {
            var businessResult = new BusinessResult();
            businessResult.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
            return businessResult;
        }
    }
}
