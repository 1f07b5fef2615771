// Stand-in for the maker's framework class Lanlavik.Windows.Rights.FunctionManager: the functions (rights) of the
// signed-in user on the client, by id; filled at sign-in from the rights the server computes.
using System.Collections.Concurrent;
using Lanlavik.Rights;

namespace Lanlavik.Windows.Rights
{
    public class FunctionManager
    {
        private readonly ConcurrentDictionary<string, Function> _functions = new ConcurrentDictionary<string, Function>();

        public static FunctionManager Instance { get; } = new FunctionManager();

        /// <summary>The function of that id, or null when the user holds none.</summary>
        public Function GetFunction(string functionId)
        {
            return functionId != null && _functions.TryGetValue(functionId, out Function function) ? function : null;
        }

        public bool ContainFunction(string functionId)
        {
            return functionId != null && _functions.ContainsKey(functionId);
        }

        /// <summary>Adds the function, or replaces the one of the same id.</summary>
        public void AddFunction(Function function)
        {
            _functions[function.Id] = function;
        }
    }
}
