using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Naming
{
    /// <summary>A naming (appellation) of a plot's production, with its map aspect; IsReferential is 1 for the national domain's rows.</summary>
    public class LookupNaming
    {
        public Guid Id { get; set; }

        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string CodeEDI { get; set; }

        public short IsReferential { get; set; }

        public short IsVisible { get; set; }

        public string Name { get; set; }

        public Guid? NationalId { get; set; }
    }
}
