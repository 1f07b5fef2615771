/*
 * A List of LookupCompany entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class LookupCompanyCollection : List<LookupCompany>
    {
    }
}
