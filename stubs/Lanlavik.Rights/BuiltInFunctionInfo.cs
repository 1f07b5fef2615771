// Stand-in for the maker's framework class Lanlavik.Rights.BuiltInFunctionInfo: what the function manager tells of a
// function of the application: its id, its label and the level of right the user holds on it.
namespace Lanlavik.Rights
{
    public class BuiltInFunctionInfo : IFunction
    {
        public string Id { get; set; }

        public string Label { get; set; }

        /// <summary>The right the current user holds on the function.</summary>
        public RightType RightType { get; set; }
    }
}
