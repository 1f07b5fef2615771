// Stand-in for the maker's framework interface Lanlavik.Rights.IFunction: a right function known by its id.
namespace Lanlavik.Rights
{
    public interface IFunction
    {
        string Id { get; }

        /// <summary>The right the current user holds on the function.</summary>
        RightType RightType { get; }
    }
}
