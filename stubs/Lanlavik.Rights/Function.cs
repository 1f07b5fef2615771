// Stand-in for the maker's framework class Lanlavik.Rights.Function: a right function and the right the user holds on it.
namespace Lanlavik.Rights
{
    public class Function : IFunction
    {
        public Function(string id, RightType rightType)
        {
            Id = id;
            RightType = rightType;
        }

        public string Id { get; }

        /// <summary>The right the current user holds on the function.</summary>
        public RightType RightType { get; set; }
    }
}
