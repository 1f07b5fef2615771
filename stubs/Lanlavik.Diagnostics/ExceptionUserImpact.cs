// Stand-in for the maker's framework enum Lanlavik.Diagnostics.ExceptionUserImpact: how much a traced exception
// touches the user (written with the exception).
namespace Lanlavik.Diagnostics
{
    public enum ExceptionUserImpact
    {
        /// <summary>The user sees nothing of it.</summary>
        None = 0
    }
}
