using System;
using System.Linq;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Reads the user's default filter settings.</summary>
    public static class DefaultFilterSettingsHelper
    {
        /// <summary>The farm group of the default filter (the first one chosen); Guid.Empty when there is none.</summary>
        public static Guid GetDefaultFarmGroupId(this DefaultFilterSettings defaultFilterSettings)
        {
            return defaultFilterSettings?.FarmGroupIds?.FirstOrDefault() ?? Guid.Empty;
        }

        /// <summary>The farm of the default filter when exactly one is chosen; Guid.Empty otherwise.</summary>
        public static Guid GetDefaultFarmId(DefaultFilterSettings defaultFilterSettings)
        {
            return defaultFilterSettings?.FarmIds?.Count == 1 ? defaultFilterSettings.FarmIds[0] : Guid.Empty;
        }
    

        /// <summary>The company of the default filter (the first one chosen); Guid.Empty when there is none.</summary>
        public static Guid GetDefaultCompanyId(this DefaultFilterSettings defaultFilterSettings)
        {
            return defaultFilterSettings?.CompanyIds?.FirstOrDefault() ?? Guid.Empty;
        }

        /// <summary>Makes the farm group the one of the default filter (nothing done without a filter or a farm group).</summary>
        public static void SetDefaultFarmGroupId(DefaultFilterSettings defaultFilterSettings, Guid? farmGroupId)
        {
            if (defaultFilterSettings != null && farmGroupId.HasValue && farmGroupId.Value != Guid.Empty)
            {
                defaultFilterSettings.FarmGroupIds = new System.Collections.Generic.List<Guid> { farmGroupId.Value };
            }
        }

        /// <summary>Makes the company the one of the default filter (nothing done without a filter or a company).</summary>
        public static void SetDefaultCompanyId(this DefaultFilterSettings defaultFilterSettings, Guid? companyId)
        {
            if (defaultFilterSettings != null && companyId.HasValue && companyId.Value != Guid.Empty)
            {
                defaultFilterSettings.CompanyIds = new System.Collections.Generic.List<Guid> { companyId.Value };
            }
        }
    
        /// <summary>Makes the farm the only one of the filter (nothing done for no filter or an empty id).</summary>
        public static void SetDefaultFarmId(DefaultFilterSettings defaultFilterSettings, Guid farmId)
        {
            defaultFilterSettings?.SetDefaultFarmId(farmId);
        }
    }
}
