// Stand-in for the maker's framework method Lanlavik.Data.BusinessResult.AddError(code, resource key, arguments): adds an
// error whose message is the text of the resource key with the arguments applied.
namespace Lanlavik.Data
{
    public static class BusinessResultResourceExtensions
    {
        public static void AddError(this BusinessResult businessResult, int code, string messageKey, object[] args)
        {
            businessResult.AddError(code, ApplicationResources.Instance.GetString(messageKey, args));
        }
    }
}
