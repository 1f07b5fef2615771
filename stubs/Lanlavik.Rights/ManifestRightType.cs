// Stand-in for the maker's framework type Lanlavik.Rights.ManifestRightType: the right levels a manifest (a module's
// list of functions) gives, compared with the RightType a user holds on a function.
namespace Lanlavik.Rights
{
    public static class ManifestRightType
    {
        /// <summary>The level a manifest asks to see and use a function: reading it is enough (SheetBusinessKindDalService
        /// shows a sheet kind to a user holding at least this right on its functional right).</summary>
        public const RightType ReadWrite = RightType.Read;
    }
}
