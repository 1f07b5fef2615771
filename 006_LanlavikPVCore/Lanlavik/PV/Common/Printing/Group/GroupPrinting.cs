using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Printing.Group
{
    /// <summary>A group printing: the document categories printed, the entities they are printed for (plots, fertilizer
    /// delivery notes, harvests, supplies, actions) and the group printing settings.</summary>
    public class GroupPrinting
    {
        public DocumentCategoryCollection DocumentCategories { get; set; } = new DocumentCategoryCollection();

        public List<Guid> PlotIds { get; set; } = new List<Guid>();

        public List<Guid> FertilizerDeliveryNoteIds { get; set; } = new List<Guid>();

        public List<Guid> HarvestIds { get; set; } = new List<Guid>();

        public List<Guid> SupplyIds { get; set; } = new List<Guid>();

        public List<Guid> ActionIds { get; set; } = new List<Guid>();

        public GroupPrintingSettings GroupPrintingSettings { get; set; }
    }
}
