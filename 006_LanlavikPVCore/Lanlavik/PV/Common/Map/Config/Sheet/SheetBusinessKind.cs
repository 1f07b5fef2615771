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

        public ObjectBusinessKindCollection ObjectBusinessKinds { get; set; }

        /// <summary>The domain the kind belongs to (the Lanlavik domain for the shared kinds).</summary>
        public int? DomainId { get; set; }

        /// <summary>1 when the kind belongs to the current domain, 0 when it is one of the shared Lanlavik domain's.</summary>
        public short IsUser { get; set; }

        /// <summary>Id of the function (right) needed to add a sheet of this kind (PV_System.SheetBusinessKindKind).</summary>
        public int FunctionnalRightId { get; set; }

        /// <summary>Id of the function needed when the sheet is linked at the domain level, if any.</summary>
        public int? DomainRightId { get; set; }

        /// <summary>Id of the function needed when the sheet is linked at the farm-group level, if any.</summary>
        public int? FarmGroupRightId { get; set; }

        /// <summary>Id of the function needed when the sheet is linked at the farm level, if any.</summary>
        public int? FarmRightId { get; set; }
    }
}
