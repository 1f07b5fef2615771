// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.DBLicenceProvider: the licence database, where the
// volumes used by a client are kept against its licence. No licence database exists here and none is made up: every request is
// refused (LicenceNotFound), so the volume check of its callers stays in force.
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence
{
    public static class DBLicenceProvider
    {
        /// <summary>Records the used volumes of a client's application (null resets them).</summary>
        public static void SetUsedVolumes(string clientId, int domainId, string applicationName, byte[] usedVolumes, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            businessResult.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
        }
    }
}
