/*
 * Declares create, read, update and delete operations on company labors, either one entity at a
 * time or by a list of ids. Each operation reports its outcome through an out BusinessResult
 * rather than a return value. The loads return the entity or a CompanyLaborCollection beside that
 * result, and the bulk load is driven by DefaultFilterSettings. The single load and the update
 * both take a CompanyLaborInfoLevels argument, while the add takes the entity alone.
 */
namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    using Lanlavik.Data;
    using Lanlavik.Diagnostics;
    using Lanlavik.PV.APISoapAdapter;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.CompanyLabor;
    using Lanlavik.Progiciel.Data.Domain;
    using Lanlavik.Progiciel.ServiceModel;
    using Lanlavik.ServiceModel;
    using System.Collections.Generic;
    using System.Net.Http;

    /// <summary>Contract of the service InputCompanyLaborService.</summary>
    public interface IInputCompanyLaborService
    {
        void AddCompanyLabor(Common.Third.CompanyLabor.CompanyLabor companyLabor, out BusinessResult businessResult);

        void DeleteCompanyLabors(List<System.Guid> companyLaborIds, out BusinessResult businessResult);

        Common.Third.CompanyLabor.CompanyLabor LoadCompanyLabor(System.Guid companyLaborId, CompanyLaborInfoLevels companyLaborInfoLevel, out BusinessResult businessResult);

        CompanyLaborCollection LoadCompanyLabors(DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult);

        void UpdateCompanyLabor(Common.Third.CompanyLabor.CompanyLabor companyLabor, CompanyLaborInfoLevels companyLaborInfoLevel, out BusinessResult businessResult);
    }
}
