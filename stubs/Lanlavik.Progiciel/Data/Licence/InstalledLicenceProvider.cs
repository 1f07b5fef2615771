// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.InstalledLicenceProvider: the licence installed for a client, from the
// licence file its provider fetches. The file format is the maker's and is not known here: a file that comes back is not
// read and the licence is refused, as it is when none comes back; no licence is ever made up.
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence
{
    public static class InstalledLicenceProvider
    {
        public static InstalledLicence GetLicence(string clientId, int domainId, string applicationName, LicenceStreamProvider streamProvider,
                                                  out byte[] usedVolumes, out BusinessResult br)
        {
            usedVolumes = null;
            br = new BusinessResult();
            if (streamProvider == null)
            {
                br.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
                return null;
            }

            using var stream = streamProvider(clientId, domainId, applicationName, out _, out _, out _, out usedVolumes, out BusinessResult streamResult);
            br.Merge(streamResult);
            if (br.IsSuccess)
                br.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.Unreadable");
            return null;
        }
    }
}
