// Stand-in for the maker's framework methods Lanlavik.Data.BusinessResult.AddError/AddWarning(code, resource key, arguments):
// add an error or a warning whose message is the text of the resource key with the arguments applied.
namespace Lanlavik.Data
{
    public static class BusinessResultResourceExtensions
    {
        public static void AddError(this BusinessResult businessResult, int code, string messageKey, params object[] args)
        {
            businessResult.AddError(code, ApplicationResources.Instance.GetString(messageKey, args));
        }

        public static Internal.BusinessViolation AddWarning(this BusinessResult businessResult, int code, string messageKey, params object[] args)
        {
            return businessResult.AddWarning(code, ApplicationResources.Instance.GetString(messageKey, args));
        }
    }
}
