using System.Collections.Generic;
using System.Linq;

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

        /// <summary>A copy of the list with a copy of each team (their compositions shared), so that changing the teams
        /// of one leaves the other's as they were.</summary>
        public FarmLaborTeamCollection Clone()
        {
            return new FarmLaborTeamCollection(this.Select(team => team.Clone()));
        }
    }
}
