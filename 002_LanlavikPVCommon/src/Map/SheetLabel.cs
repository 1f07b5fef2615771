using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A variable shown in the labels of a sheet (PV.SheetLabel), at its order.</summary>
    public class SheetLabel
    {
        /// <summary>Id of the variable shown.</summary>
        public Guid Id { get; set; }

        public int? Order { get; set; }
    }
}
