// Stand-in for the FieldView consent API's service (IFieldViewConsentAPIService): FieldView is an outside platform, not
// reachable from here, so no consent link is given; the call ends with the error of an unreachable web service.
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Platform
{
    public class FieldViewConsentAPIService : IFieldViewConsentAPIService
    {
        public BusinessResult<string> GetFieldViewConsentMagicLink(string nationalIdentification)
        {
            var result = new BusinessResult<string>();
            result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "The FieldView consent service is not reachable.");
            return result;
        }
    }
}
