namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Business kind of a map sheet: its kind, type, scales and the object kinds it holds.</summary>
    public class SheetBusinessKind
    {
        public System.Guid Id { get; set; }

        public string Name { get; set; }

        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public SheetBusinessKindType SheetBusinessKindType { get; set; }

        public SideBarTabs AvailableSideBarTabs { get; set; }

        /// <summary>1 when the sheet kind allows several sheets, else 0.</summary>
        public short IsMultiple { get; set; }

        public short IsNameable { get; set; }

        public short IsVirtualSheet { get; set; }

        public short IsZoomable { get; set; }

        public short IsSecondaryObject { get; set; }

        public short CanAddObjectBusinessKind { get; set; }

        public int MinScale { get; set; }

        public int MaxScale { get; set; }

        public string Icon { get; set; }

        /// <summary>The functional right needed on sheets of this kind.</summary>
        public int FunctionnalRightId { get; set; }

        /// <summary>The right needed at each level a sheet of this kind may be shared at (domain, farm group, farm).</summary>
        public int? DomainRightId { get; set; }

        public int? FarmGroupRightId { get; set; }

        public int? FarmRightId { get; set; }

        public ObjectBusinessKindCollection ObjectBusinessKinds { get; set; }
    }
}
