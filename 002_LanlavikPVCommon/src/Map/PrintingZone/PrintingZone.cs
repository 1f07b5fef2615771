using System;

namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>A printing zone (PV.PrintingZone): the part of a farm's map printed on a page, drawn by a map object, with
    /// its format, scale and page number.</summary>
    public class PrintingZone
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.PrintingZone";

        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public PredefinedPrintingFormats PrintingFormat { get; set; }

        public double? Scale { get; set; }

        public int? PageNumber { get; set; }

        /// <summary>A copy of the zone (all its values are plain: a shallow copy is whole).</summary>
        public PrintingZone Clone() => (PrintingZone)MemberwiseClone();
    }
}
