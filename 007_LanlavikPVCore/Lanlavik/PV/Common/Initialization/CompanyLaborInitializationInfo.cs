using System;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common.Third.CompanyLabor;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's main farmer is initialised from: the given company labor, or one made for the user within the company.
    /// </summary>
    public class CompanyLaborInitializationInfo
    {
        public CompanyLabor CompanyLabor { get; set; }

        /// <summary>The user the default company labor is described from.</summary>
        public User User { get; set; }

        /// <summary>The company the default company labor belongs to.</summary>
        public Guid CompanyId { get; set; }
    }
}
