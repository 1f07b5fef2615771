using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The categories of thirds a third lookup loads, as flags (also the category of each third loaded, its
    /// ThirdCategoryId): farm labourers (the farm's employees), company labourers and external thirds.</summary>
    [Flags]
    public enum ThirdCategories
    {
        None = 0,
        FarmLabor = 1,
        Employee = FarmLabor,
        CompanyLabor = 2,
        ExternalThird = 4,
        All = FarmLabor | CompanyLabor | ExternalThird,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        External = ExternalThird,
        Individual = FarmLabor,
        Intern = FarmLabor,
        LaborCompany = CompanyLabor,
        LaborExternal = ExternalThird,
        Organization = 8,
        Role = 16,
        WorkProvider = CompanyLabor
    }
}
