using System.Collections.Generic;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The processing state of a tracked SIEX message and the details of its result.</summary>
    public class SiexTrackingDataResult
    {
        /// <summary>Code of the state; empty while the SIEX service has not answered.</summary>
        public string TrackerStateCodeDetailsId { get; set; }

        public List<SiexTrackingDataDetail> SiexTrackingDataDetails { get; set; }
    }
}
