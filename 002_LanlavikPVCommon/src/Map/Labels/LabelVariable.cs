using System;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>A variable shown in a label, with its order.</summary>
    public class LabelVariable
    {
        public Guid LabelVariableId { get; set; }

        public int Order { get; set; }

        public bool IsMovable { get; set; }
    }
}
