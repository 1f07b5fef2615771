using System.Collections.Generic;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The error answer of the SIEX REA import: the details of its errors.</summary>
    public class SiexImportREAResult
    {
        public List<SiexTrackingDataDetail> SiexImportREADetailsResults { get; set; }
    }
}
