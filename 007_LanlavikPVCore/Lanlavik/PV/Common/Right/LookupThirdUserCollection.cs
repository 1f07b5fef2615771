/*
 * A List of LookupThirdUser entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupThirdUserCollection : List<LookupThirdUser>
    {
    }
}
