/*
 * Declares checks over farms and farm groups: a farm collection at an info level, farm use, farm
 * group thresholds, farm groups against companies, linked data and unicity. CheckFarms and
 * CheckLinkedData return nothing and take the caller's BusinessResult as an argument. The other
 * checks return a new BusinessResult, typed when they answer with a bool or with the farm group
 * ids found in companies. CheckFarmsUsed also takes a ConnectBase. SetUnicity takes a second
 * collection, dbFarms, beside the farms.
 */
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Contrat du service FarmRuleService
    /// </summary>
    public interface IFarmRuleService
    {
        void CheckFarms(Common.Third.Farm.FarmCollection farms, Common.Third.Farm.FarmInfoLevels farmInfoLevel, FunctionManagerBase functionManager, BusinessResult businessResult);

        BusinessResult CheckFarmsUsed(List<Guid> farmIds, ConnectBase connect);

        BusinessResult CheckFarmsThreshold(IEnumerable<Guid> farmGroupIds);

        BusinessResult<bool> CheckCompanyFarmGroup(Guid farmGroupId, List<Guid> companyIds);

        BusinessResult<List<Guid>> CheckFarmGroupsInCompanies(List<Guid> farmGroupIds, List<Guid> companyIds);

        void CheckLinkedData(FarmCollection farms, BusinessResult businessResult);

        BusinessResult CheckUnicity(FarmCollection farms);

        BusinessResult SetUnicity(FarmCollection farms, FarmCollection dbFarms);
    }
}
