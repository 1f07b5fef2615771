// Stand-in for the maker's framework interface Lanlavik.ServiceModel.Security.ITokensContext.
namespace Lanlavik.ServiceModel.Security
{
    public interface ITokensContext
    {
        /// <summary>The access token held for an authentication scheme; null or empty when there is none.</summary>
        string ReadAccessToken(string scheme);
    }
}
