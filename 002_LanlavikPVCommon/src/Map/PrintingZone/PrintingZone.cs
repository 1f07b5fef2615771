namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>A printing zone: the part of the map printed on a page.</summary>
    public class PrintingZone
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.PrintingZone";

        public System.Guid FarmId { get; set; }

        public string Name { get; set; }
    }
}
