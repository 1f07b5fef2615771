using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>A list of FarmLaborTeam.</summary>
    public class FarmLaborTeamCollection : List<FarmLaborTeam>
    {
        public FarmLaborTeamCollection()
        {
        }

        public FarmLaborTeamCollection(IEnumerable<FarmLaborTeam> items)
            : base(items)
        {
        }
    }
}
