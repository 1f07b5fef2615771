// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.InstalledLicenceService: the client of the licence service.
// No licence service exists here and no licence is made: every request is refused (LicenceNotFound, no licence file),
// so the licence check of its callers stays in force.
using System;
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence
{
    public class InstalledLicenceService
    {
        public GetLicenceResponse GetLicence(GetLicenceParameters parameters)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            var response = new GetLicenceResponse { SystemDate = DateTime.UtcNow };
            response.Br.AddError(FrameworkBusinessErrorKinds.DomainRef.LicenceNotFound, "Startup.Licence.NotFound");
            return response;
        }
    }
}
