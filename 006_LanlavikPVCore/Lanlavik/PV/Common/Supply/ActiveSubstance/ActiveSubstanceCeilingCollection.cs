using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>The ceilings of an active substance.</summary>
    public class ActiveSubstanceCeilingCollection : List<ActiveSubstanceCeiling>
    {
    }
}
