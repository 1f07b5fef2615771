using System;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>A variable a label can show (PV.LabelVariable), as the lookup lists it.</summary>
    public class LookupLabelVariable
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
