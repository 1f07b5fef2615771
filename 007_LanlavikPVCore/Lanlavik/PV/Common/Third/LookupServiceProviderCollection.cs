/*
 * A List of LookupServiceProvider entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupServiceProviderCollection : List<LookupServiceProvider>
    {
    }
}
