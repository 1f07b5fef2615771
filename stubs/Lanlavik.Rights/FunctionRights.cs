// Stand-in for the maker's framework type Lanlavik.Rights.FunctionRights: the right levels of a function, as the right
// types they stand for.
namespace Lanlavik.Rights
{
    public static class FunctionRights
    {
        /// <summary>Consulting: reading.</summary>
        public const RightType Consult = RightType.Read;
    }
}
