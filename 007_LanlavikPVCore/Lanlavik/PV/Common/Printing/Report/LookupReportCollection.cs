/*
 * A List of LookupReport entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Report
{
    public class LookupReportCollection : List<LookupReport>
    {
    }
}
