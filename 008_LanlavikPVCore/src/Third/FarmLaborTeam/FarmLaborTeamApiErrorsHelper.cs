using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    /// <summary>
    /// Turns an error of the farm labor teams API into a business violation: its message (its code when it has none),
    /// with the harvest years, farm groups and persons it names by id shown by their label; the ids named are gathered
    /// in the result's value. An error on a team is prefixed with the team's name.
    /// </summary>
    internal class FarmLaborTeamApiErrorsHelper
    {
        private static readonly Regex IdRegex = new Regex("[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}", RegexOptions.None, TimeSpan.FromMilliseconds(100));

        private readonly LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;
        private readonly LookupFarmGroupDataProvider _lookupFarmGroupDataProvider;
        private readonly LookupThirdDataProvider _lookupThirdDataProvider;

        public FarmLaborTeamApiErrorsHelper(LookupHarvestYearDataProvider lookupHarvestYearDataProvider, LookupFarmGroupDataProvider lookupFarmGroupDataProvider, LookupThirdDataProvider lookupThirdDataProvider)
        {
            _lookupHarvestYearDataProvider = lookupHarvestYearDataProvider;
            _lookupFarmGroupDataProvider = lookupFarmGroupDataProvider;
            _lookupThirdDataProvider = lookupThirdDataProvider;
        }

        /// <summary>Adds the error to the result.</summary>
        public void ConvertErrorApiToBusinessResult(BusinessResult<HashSet<Guid>> result, string code, string message, Common.Third.FarmLaborTeam.FarmLaborTeam farmLaborTeam)
        {
            result.Value ??= new HashSet<Guid>();
            string text = string.IsNullOrEmpty(message) ? code : message;
            text = IdRegex.Replace(text ?? string.Empty, match =>
            {
                Guid id = Guid.Parse(match.Value);
                result.Value.Add(id);
                return GetLabel(id) ?? match.Value;
            });
            if (farmLaborTeam != null && !string.IsNullOrEmpty(farmLaborTeam.Name))
            {
                text = farmLaborTeam.Name + " : " + text;
            }
            result.AddError(0, text);
        }

        /// <summary>The label of the harvest year, farm group or person of the id, or null when none of them has it.</summary>
        private string GetLabel(Guid id)
        {
            return _lookupHarvestYearDataProvider?.GetEntity(id)?.Label
                ?? _lookupFarmGroupDataProvider?.GetEntity(id)?.Name
                ?? _lookupThirdDataProvider?.GetEntity(id)?.Name;
        }
    }
}
