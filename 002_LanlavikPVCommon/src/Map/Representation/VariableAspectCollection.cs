/*
 * A list of VariableAspect items that can start empty or be filled by copying another sequence;
 * null throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Representation
{
    public class VariableAspectCollection : List<VariableAspect>
    {
        public VariableAspectCollection()
        {
        }

        public VariableAspectCollection(IEnumerable<VariableAspect> items)
            : base(items)
        {
        }
    }
}
