using System;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>The date filter of an export: a differential export takes only the actions started between the two dates.</summary>
    public class ExportFilterDatas
    {
        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public bool IsDiferential { get; set; }
    }
}
