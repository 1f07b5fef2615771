/*
 * A List of LookupCompanyLabor entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    public class LookupCompanyLaborCollection : List<LookupCompanyLabor>
    {
    }
}
