// Stand-in for the maker's framework class Lanlavik.Rights.FunctionManagerBase: the right functions of a user, by id.
using System;
using System.Collections.Generic;

namespace Lanlavik.Rights
{
    public abstract class FunctionManagerBase
    {
        private readonly Dictionary<string, IFunction> _functions = new Dictionary<string, IFunction>(StringComparer.Ordinal);

        /// <summary>Adds the function, replacing one of the same id.</summary>
        public void AddFunction(IFunction function)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));
            _functions[function.Id] = function;
        }

        /// <summary>Removes the function (by its id); nothing when it is not held.</summary>
        public void RemoveFunction(IFunction function)
        {
            if (function?.Id != null)
                _functions.Remove(function.Id);
        }

        /// <summary>The function of that id; null when there is none.</summary>
        public Function GetFunction(string id) => id != null && _functions.TryGetValue(id, out IFunction function) ? function as Function : null;

        public bool ContainFunctionById(string id) => id != null && _functions.ContainsKey(id);

        public IEnumerable<IFunction> Functions => _functions.Values;
    }
}
