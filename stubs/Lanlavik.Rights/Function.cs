// Stand-in for the maker's framework class Lanlavik.Rights.Function: a function (right) of the user, held by the
// function manager under its id, with the level of right held on it.
namespace Lanlavik.Rights
{
    public class Function : IFunction
    {
        public Function()
        {
        }

        public Function(string id, RightType rightType)
        {
            Id = id;
            RightType = rightType;
        }

        public string Id { get; set; }

        public string Label { get; set; }

        /// <summary>The right the current user holds on the function.</summary>
        public RightType RightType { get; set; }
    }
}
