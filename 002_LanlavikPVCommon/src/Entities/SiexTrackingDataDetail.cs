namespace Lanlavik.PV.Common.Entities
{
    /// <summary>One detail of the tracking result of a SIEX export: its result code and description.</summary>
    public class SiexTrackingDataDetail
    {
        /// <summary>Code of the tracker result detail, as the SIEX service gives it.</summary>
        public int TrackerResultCodeDetailsCode { get; set; }

        public string Description { get; set; }
    }
}
