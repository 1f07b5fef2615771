/*
 * Named list of Action items, built empty or from a given sequence, usable wherever a List<Action>
 * is.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionCollection : List<Action>
    {
        public ActionCollection()
        {
        }

        public ActionCollection(IEnumerable<Action> actions)
            : base(actions)
        {
        }
    }
}
