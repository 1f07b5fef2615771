using Lanlavik.Data;

namespace Lanlavik.PV.Core.Platform
{
    /// <summary>
    /// Contract of the FieldView consent service: the link (a "magic link") that opens the consent page of the FieldView
    /// platform for a farm, given by its national identification number. FieldView is outside: stubs/FieldView.Service
    /// stands in for it.
    /// </summary>
    public interface IFieldViewConsentAPIService
    {
        BusinessResult<string> GetFieldViewConsentMagicLink(string nationalIdentification);
    }
}
