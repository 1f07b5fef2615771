/*
 * An empty subclass of List<LookupActionStatus> that adds no members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class LookupActionStatusCollection : List<LookupActionStatus>
    {
    }
}
