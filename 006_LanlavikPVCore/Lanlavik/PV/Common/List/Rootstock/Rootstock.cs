using System;

namespace Lanlavik.PV.Common.List.Rootstock
{
    /// <summary>A rootstock from the farm's lists.</summary>
    public class Rootstock
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own item.</summary>
        public Guid? NationalId { get; set; }

        /// <summary>1 when the item is offered in the lists, 0 when hidden.</summary>
        public short IsVisible { get; set; }

        /// <summary>Code of the rootstock in electronic data interchange.</summary>
        public string CodeEDI { get; set; }

        /// <summary>Aspect the item is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }
    }
}
