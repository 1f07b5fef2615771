/*
 * A List of LookupMileosTechnician entries with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mileos
{
    public class LookupMileosTechnicianCollection : List<LookupMileosTechnician>
    {
    }
}
