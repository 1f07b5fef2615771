/*
 * Declares the read side for thirds and the lookups around them: external thirds, companies,
 * company labors, farms, farm groups, users, roles, work and service providers, juridical statuses
 * and several kinds. Most loads take a filter object and report through an out BusinessResult. The
 * rest return a BusinessResult directly, so a caller checks whichever form the member uses. Some
 * members return bool answers about one third. Others return id lists for the current user's farms
 * and farm groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Third.Company;
using System.ServiceModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third.CompanyLabor;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Progiciel;
using Lanlavik.Rights;
using System.Transactions;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Core.Third;
using Lanlavik;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Farm;
using Newtonsoft.Json;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Contrat du service LoadThirdService
    /// </summary>
    public interface ILoadThirdService
    {
        /// <summary>
        /// Unlike the other members it takes a Progiciel.Data.Connect, not a ConnectBase, alongside
        /// the filter.
        /// </summary>
        Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdCollection LoadExternalThirds(Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter lookupExternalThirdFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult);

        List<Guid> LoadCurrentUserFarmGroupIds(out BusinessResult businessResult);

        List<Guid> LoadCurrentUserFarmIds(out BusinessResult businessResult);

        /// <summary>
        /// Takes, beside the id, a dictionary of already loaded LookupCompanyLabor values keyed by
        /// Guid. It returns the LookupCompanyLabor bare, with no BusinessResult at all.
        /// </summary>
        LookupCompanyLabor GetCompanyLabor(Guid companyLaborId, Dictionary<Guid, LookupCompanyLabor> memorizedCompanyLabors);

        BusinessResult<LookupCompanyLaborCollection> LoadCompanyLabors(LookupCompanyLaborFilter lookupCompanyLaborFilter);

        LookupJuridicalStatusCollection LoadJuridicalStatuses(out BusinessResult businessResult);

        /// <summary>
        /// All its criteria come in one LoadFarmIdsParams object, and the ids come back inside a
        /// BusinessResult instead of an out parameter.
        /// </summary>
        BusinessResult<List<Guid>> LoadFarmIds(LoadFarmIdsParams parameters);

        LookupThirdCollection LoadThirds(LookupThirdFilter lookupThirdFilter, out BusinessResult businessResult);

        LookupCompanyCollection LoadCompanies(CompanyKind companyKind, out BusinessResult businessResult);

        BusinessResult<Guid> GetCompanyOrganizationId();

        LookupThirdUserCollection LoadThirdUsers(LookupThirdUserFilter lookupThirdUserFilter, out BusinessResult businessResult);

        LookupThirdKindCollection LoadThirdKinds(out BusinessResult businessResult);

        LookupFarmLaborKindCollection LoadFarmLaborKinds(out BusinessResult businessResult);

        List<Guid> LoadAffectedUserIds(out BusinessResult businessResult);

        RoleCollection LoadRoles(UserRoleFilter query, out BusinessResult businessResult);

        LookupWorkProviderCollection LoadWorkProviders(LookupWorkProviderFilter lookupWorkProviderFilter, out BusinessResult businessResult);

        LookupServiceProviderCollection LoadServiceProviders(LookupServiceProviderFilter lookupServiceProviderFilter, out BusinessResult businessResult);

        BusinessResult<bool> CheckIsUserUsed(Guid thirdId);

        /// <summary>
        /// Overloaded: this form takes a ConnectBase, and the next one takes the third id alone.
        /// Both answer with a bool inside a BusinessResult.
        /// </summary>
        BusinessResult<bool> CheckThirdUseInAction(Guid thirdId, ConnectBase connect);

        BusinessResult<bool> CheckThirdUseInAction(Guid thirdId);

        BusinessResult<Common.Third.Farm.LookupFarmBenefitKindCollection> LoadFarmBenefitKinds();

        BusinessResult<List<Common.Third.Farm.LookupEnvironmentalCertification>> LoadEnvironmentalCertifications();

        LookupFarmGroupCollection LoadFarmGroups(LookupFarmGroupFilter lookupFarmGroupFilter, out BusinessResult businessResult);

        /// <summary>
        /// The collection argument is declared nullable, so null is a legal input for this
        /// signature. The answer is a LookupThirdCollection inside a BusinessResult.
        /// </summary>
        BusinessResult<LookupThirdCollection> GetThirdKinds(LookupThirdCollection? thirds);

        LookupFarmCollection LoadFarms(LookupFarmFilter lookupFarmFilter, out BusinessResult businessResult);
    }
}
