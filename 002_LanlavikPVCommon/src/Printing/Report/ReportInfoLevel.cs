using System;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>What a load of report layouts reads: their description alone or their layout files too.</summary>
    [Flags]
    public enum ReportInfoLevel
    {
        Simple = 1,
        WithIfmBinary = 2,
        /// <summary>The description and the layout files.</summary>
        All = Simple | WithIfmBinary,
        /// <summary>The full data of the reports: as <see cref="All"/>.</summary>
        Data = All,
        /// <summary>The description alone.</summary>
        Default = Simple
    }
}
