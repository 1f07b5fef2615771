// Stand-in for the maker's framework class Lanlavik.Rights.Function: a function (right) of the user, held by the
// function manager under its id, with the level of right held on it (see BuiltInFunctionInfo).
namespace Lanlavik.Rights
{
    public class Function : BuiltInFunctionInfo
    {
        public Function()
        {
        }

        public Function(string id, RightType rightType)
        {
            Id = id;
            RightType = rightType;
        }
    }
}
