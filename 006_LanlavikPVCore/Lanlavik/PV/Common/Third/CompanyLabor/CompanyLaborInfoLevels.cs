using System;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>The parts of a company labor loaded with it.</summary>
    [Flags]
    public enum CompanyLaborInfoLevels
    {
        None = 0,
        Description = 1
    }
}
