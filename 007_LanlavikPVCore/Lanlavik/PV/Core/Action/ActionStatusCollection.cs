/*
 * A List of ActionStatus entries with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action
{
    public class ActionStatusCollection : List<ActionStatus>
    {
    }
}
