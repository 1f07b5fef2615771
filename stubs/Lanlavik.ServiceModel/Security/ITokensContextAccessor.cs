// Stand-in for the maker's framework interface Lanlavik.ServiceModel.Security.ITokensContextAccessor.
namespace Lanlavik.ServiceModel.Security
{
    public interface ITokensContextAccessor
    {
        /// <summary>The tokens of the call in progress.</summary>
        ITokensContext TokensContext { get; }
    }
}
