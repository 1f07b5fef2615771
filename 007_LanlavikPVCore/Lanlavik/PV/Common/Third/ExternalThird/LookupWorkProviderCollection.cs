/*
 * A List of LookupWorkProvider entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    public class LookupWorkProviderCollection : List<LookupWorkProvider>
    {
    }
}
