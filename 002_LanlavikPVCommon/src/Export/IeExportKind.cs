using Lanlavik.Data;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>
    /// The scheduled exports of the crop-protection advice tools, each one a row of PV.IE: the data value is the Id of
    /// that row (the export parameters load by it). The first commit does not give these ids; they are chosen here and
    /// must match the rows of PV.IE.
    /// </summary>
    public enum IeExportKind
    {
        /// <summary>No export for the kind.</summary>
        Empty = 0,
        [EnumValueDescription("IeExportKind.ZNT", "96C410AF-32DD-45DC-B0E9-26F730A7C8C8")]
        ZNT = 1,
        [EnumValueDescription("IeExportKind.FOADPhyto", "4497C545-192F-4E63-92DA-9E3DA11023A6")]
        FOADPhyto = 2,
        [EnumValueDescription("IeExportKind.LOADPhyto", "D6E082BC-C28A-4AA2-AC29-2F0C99D9AA90")]
        LOADPhyto = 3
    }
}
