using System;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>What a load of report layouts reads: their description alone or their layout files too.</summary>
    [Flags]
    public enum ReportInfoLevel
    {
        Simple = 1,
        WithIfmBinary = 2
    }
}
