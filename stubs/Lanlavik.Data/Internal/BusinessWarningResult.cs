// Stand-in for the maker's framework constants Lanlavik.Data.Internal.BusinessWarningResult: the kinds of the warnings a
// view puts on a value the user is asked to give again. The value is the stand-in's own, apart from the error kinds'.
namespace Lanlavik.Data.Internal
{
    public static class BusinessWarningResult
    {
        /// <summary>The value was refused: the user is to enter it again (a grid cell copied where no copy may go).</summary>
        public const int Retry = 9001;
    }
}
