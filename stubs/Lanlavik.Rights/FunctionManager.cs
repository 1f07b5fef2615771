// Stand-in for the maker's framework class Lanlavik.Rights.FunctionManager: the function manager of a user's session.
// Instance is the one of the session running (the host sets it once the user's rights are computed; a session with none
// set holds no function, so every right reads as none).
using System.Threading;

namespace Lanlavik.Rights
{
    public class FunctionManager : FunctionManagerBase
    {
        private static readonly AsyncLocal<FunctionManager> current = new AsyncLocal<FunctionManager>();

        public static FunctionManager Instance
        {
            get { return current.Value ?? (current.Value = new FunctionManager()); }
            set { current.Value = value; }
        }
    }
}
