using System;

namespace Lanlavik.PV.Core.Printing.Report
{
    /// <summary>Sections a serialized report holds (its flags byte).</summary>
    [Flags]
    public enum ReportStreamContent
    {
        None = 0,
        Name = 1,
        NameResourceId = 2,
        NoIdentity = 4,
        IfmStream = 8
    }
}
