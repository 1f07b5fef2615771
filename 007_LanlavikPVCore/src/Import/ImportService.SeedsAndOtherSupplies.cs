/*
 * Imports other supplies, seeds and active substances, and provides id-based loaders and SQL
 * lookups for import callers. Each import checks its input through rule services and saves only
 * the items that pass through a DAL service. It counts the saved items in the reallyImported out
 * parameter and merges every message into one returned BusinessResult. Other supplies and seeds
 * are checked and saved one item at a time with their own result, so a failing item does not stop
 * the rest. Active substances are checked up front and then saved in a single data access session,
 * with updates before additions. The loaders build a filter, call a DAL service and return the
 * collection, so the messages they gather locally are not passed back.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Import
{
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Imports each other supply as its own single-item save and returns every item's messages
        /// merged together. reallyImported counts the items whose checks and save produced no
        /// violations. A null or empty list returns an empty result with a count of 0.
        /// </summary>
        public Lanlavik.Data.BusinessResult ImportOtherSupplies(List<OtherSupply> sendAdded, out int reallyImported)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            // Holds the current item's result and is replaced for each item, so one item's
            // violations never block another item's save.
            Lanlavik.Data.BusinessResult businessResult2 = null;
            OtherSupplyDalService otherSupplyDalService = new OtherSupplyDalService();
            reallyImported = 0;
            // These three are created on first use and then reused for every later item.
            OtherSupplyRuleService otherSupplyRuleService = null;
            OtherSupplyRule otherSupplyRule = null;
            OtherSupplyFilter otherSupplyFilter = null;
            if (sendAdded != null && sendAdded.Count > 0)
            {
                foreach (OtherSupply otherSupply in sendAdded)
                {
                    businessResult2 = new Lanlavik.Data.BusinessResult();
                    // The DAL save takes a collection, so each supply is wrapped alone, and
                    // toAdd[0] below is this same supply.
                    OtherSupplyCollection toAdd = new OtherSupplyCollection();
                    toAdd.Add(otherSupply);
                    if (otherSupplyRuleService == null)
                    {
                        otherSupplyRuleService = new OtherSupplyRuleService();
                    }
                    // The warning checks are left out here. The rule-service check and the
                    // rule check both run, and their violations are merged before the save is
                    // decided.
                    Lanlavik.Data.BusinessResult businessResult3 = otherSupplyRuleService.CheckOtherSupply(otherSupply, OtherSupplyInfoLevels.SupplyDescription_Own_Name, isWarningTestNeeded: false);
                    businessResult2.Merge(businessResult3);
                    if (otherSupplyRule == null)
                    {
                        otherSupplyRule = new OtherSupplyRule();
                    }
                    businessResult3 = otherSupplyRule.CheckOtherSupply(otherSupply);
                    businessResult2.Merge(businessResult3);
                    // The save runs only when neither check reported a violation. Its own result
                    // is merged in, so a failed save also keeps the item out of the count.
                    if (!businessResult2.HasViolations())
                    {
                        // A fixed image id is set on every imported other supply just before it is
                        // saved, whatever the input carried.
                        toAdd[0].SupplyDescription.ImageId = new Guid("D53707CE-EA04-40ED-A77C-2EB578A98777");
                        otherSupplyFilter = new OtherSupplyFilter();
                        otherSupplyFilter.FilterInfoLevels = BusinessFilter.FilterInfoLevels.None;
                        businessResult3 = otherSupplyDalService.AddOtherSupplies(toAdd, otherSupplyFilter);
                        businessResult2.Merge(businessResult3);
                    }
                    // This tests the merged checks and save together, so an item counts only when
                    // both passed. For example, 3 supplies where the second fails its rule check
                    // gives reallyImported 2, and the returned result holds that failure.
                    if (!businessResult2.HasViolations())
                    {
                        reallyImported++;
                    }
                    businessResult.Merge(businessResult2);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Imports each seed on its own. It first resolves the seed's botanical species, then runs
        /// the seed rules, fills a missing image from the species, and saves the seed when no
        /// violation remains. reallyImported counts the seeds saved without violations, and every
        /// seed's messages are merged into the returned result.
        /// </summary>
        public Lanlavik.Data.BusinessResult ImportSeeds(List<Seed> sendAdded, out int reallyImported)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            Lanlavik.Data.BusinessResult businessResult2 = null;
            SeedDalService seedDalService = new SeedDalService();
            reallyImported = 0;
            if (sendAdded != null && sendAdded.Count > 0)
            {
                Lanlavik.Data.BusinessResult businessResult3 = null;
                // Receives the id of the saved seed, which this method does not read afterwards.
                Guid savedSeedId;
                SeedRuleService seedRuleService = null;
                foreach (Seed seed in sendAdded)
                {
                    // Starts this seed's own result. The variety lookup below replaces it with the
                    // lookup's result.
                    businessResult3 = new Lanlavik.Data.BusinessResult();
                    SeedCollection seedCollection = new SeedCollection();
                    // Species id 0 means the species is taken from the variety named by
                    // VarietyHarvestId. The lookup's result replaces businessResult3, so its
                    // violations go into this item's result. If no variety is found,
                    // FirstOrDefault returns null and the species becomes null.
                    if (seed.BotanicalSpecies.Id == 0)
                    {
                        LoadListService loadListService = new LoadListService();
                        LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter();
                        // Only the variety named by VarietyHarvestId is requested, with full
                        // loading and all data kinds, so the species can be read from it.
                        lookupVarietyFilter.IdsToLoad = new HashSet<Guid> { seed.VarietyHarvestId };
                        lookupVarietyFilter.LoadingLevel = LoadingLevel.All;
                        lookupVarietyFilter.DataKinds = DataKinds.All;
                        LookupVariety lookupVariety = loadListService.LoadVarieties(lookupVarietyFilter, out businessResult3).FirstOrDefault();
                        seed.BotanicalSpecies = lookupVariety?.BotanicalSpecies;
                    }
                    else
                    {
                        // The seed's species is replaced by the full stored record. If no record
                        // matches, it becomes null, and the image step below is skipped.
                        BotanicalSpeciesDalService botanicalSpeciesDalService = new BotanicalSpeciesDalService();
                        BotanicalSpeciesFilter botanicalSpeciesFilter = new BotanicalSpeciesFilter();
                        int botanicalSpeciesId = seed.BotanicalSpecies.Id;
                        botanicalSpeciesFilter.BotanicalSpeciesId = botanicalSpeciesId;
                        // The load's own result is passed as null and only its first value is
                        // kept, so load messages do not reach this seed's result.
                        seed.BotanicalSpecies = botanicalSpeciesDalService.LoadBotanicalSpecies(botanicalSpeciesFilter, null).Value.FirstOrDefault();
                    }
                    // A seed whose species is not found is reported and not saved.
                    if (seed.BotanicalSpecies == null)
                    {
                        businessResult3.AddError(() => seed.BotanicalSpecies, BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                    }
                    seedCollection.Add(seed);
                    if (seedRuleService == null)
                    {
                        seedRuleService = new SeedRuleService();
                    }
                    // Passed to CheckSeeds as false for every imported seed.
                    bool respectThreshold = false;
                    businessResult2 = seedRuleService.CheckSeeds(seedCollection, respectThreshold);
                    // The rule check runs even when the species is missing, so one seed can report
                    // both problems together.
                    businessResult3.Merge(businessResult2);

                    // An image already set on the seed is kept. Only an empty one is filled from
                    // the species, and only when a species was found.
                    if (GuidHelper.IsNullOrEmpty(seed.SupplyDescription.ImageId) && seed.BotanicalSpecies != null)
                    {
                        seed.SupplyDescription.ImageId = seed.BotanicalSpecies.ImageId;
                    }
                    if (!businessResult3.HasViolations())
                    {
                        // A successful check result is replaced by the save's result here, so the
                        // count test that follows reflects the save alone.
                        businessResult3 = seedDalService.AddSeeds(seedCollection, new SeedFilter(), null, out savedSeedId);
                    }
                    if (!businessResult3.HasViolations())
                    {
                        reallyImported++;
                    }
                    businessResult.Merge(businessResult3);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Returns the import/export threshold for an import and concept under the current
        /// deployment configuration. It asks first with the fourth argument true. Only when that
        /// value is 0 does it ask again with false, and the second result then replaces the first
        /// entirely, messages included.
        /// </summary>
        public Lanlavik.Data.BusinessResult<int> GetIEThreshold(Guid importId, Concept conceptId)
        {
            ConfigurationType configType = DeploymentMode.ConfigType;
            Lanlavik.Data.BusinessResult<int> businessResult = IEDalService.GetIEThresholds(importId, conceptId, configType, true, null);
            if (businessResult.Value == 0)
            {
                businessResult = IEDalService.GetIEThresholds(importId, conceptId, configType, false, null);
            }
            return businessResult;
        }

        /// <summary>
        /// Delegates directly to the DAL service and returns its result unchanged.
        /// </summary>
        public Lanlavik.Data.BusinessResult<Guid> GetCompanyIdForFarmGroup(Guid farmGroupId)
        {
            return IEDalService.GetCompanyIdForFarmGroup(farmGroupId);
        }

        /// <summary>
        /// Reads the image id linked to a botanical species in the current domain. It returns
        /// Guid.Empty when no row matches or when the query fails. A SQL failure is recorded in
        /// businessResult and is not thrown.
        /// </summary>
        public Guid GetImageId(int botanicalSpeciesId, out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(botanicalSpeciesId, "botanicalSpeciesId");
            // The species id is bound to @Code and the domain to @LanlavikDomainId, so only the
            // current domain's image link is read.
            string sql = "\r\nSELECT PV.BotanicalSpecies_Image.ImageId \r\nFROM PV.BotanicalSpecies_Image\r\nWHERE (PV.BotanicalSpecies_Image.BotanicalSpeciesId = @Code\r\nAND PV.BotanicalSpecies_Image.DomainId = @LanlavikDomainId)";
            Guid result = default(Guid);
            businessResult = new Lanlavik.Data.BusinessResult();
            // The read runs in a new transaction scope that is independent of any ambient
            // transaction the caller holds.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    connect.Open();
                    try
                    {
                        using (Microsoft.Data.SqlClient.SqlCommand dataAccessCommand = connect.CreateSqlCommand(sql))
                        {
                            dataAccessCommand.Parameters.Clear();
                            dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Code", botanicalSpeciesId));
                            // ExecuteScalar yields null when no row matches, and the result then
                            // stays default(Guid).
                            object obj = dataAccessCommand.ExecuteScalar();
                            if (obj != null)
                            {
                                result = (Guid)obj;
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException thrown)
                    {
                        // The SqlException is analysed into businessResult instead of being
                        // rethrown, so the caller must check businessResult to tell a failure from
                        // "no image".
                        new SqlDataExceptionHandler<object>().Analyze(thrown, businessResult);
                    }
                }
                // The scope is completed even after a caught SQL error, because that error is only
                // reported through businessResult.
                transactionScope.Complete();
            }
            return result;
        }

        /// <summary>
        /// Loads the farm labors with the given ids at full loading level, including parent name,
        /// farm group name and sending-sales data, with RespectThreshold off. The messages gathered
        /// during the load stay in the local result and are not returned.
        /// </summary>
        public Lanlavik.PV.Common.Third.FarmLabor.FarmLaborCollection LoadFarmLabors(List<Guid> farmLaborIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            FarmLaborFilter farmLaborFilter = new FarmLaborFilter();
            farmLaborFilter.LoadingLevel = LoadingLevel.All;
            farmLaborFilter.FarmLaborInfoLevels = FarmLaborInfoLevels.ParentName |
                                                  FarmLaborInfoLevels.FarmGroupName |
                                                  FarmLaborInfoLevels.SendingSales;
            farmLaborFilter.RespectThreshold = false;
            return new FarmLaborDalService().LoadFarmLabors(farmLaborFilter, farmLaborIds, businessResult);
        }
        /// <summary>
        /// Loads external thirds by id, restricted through the default filter settings to the given
        /// farm groups. It uses the ExcludeFarmGroupIds info level, OnlyFromApi mode and Parent
        /// info level, and returns only the collection. farmGroupIds is converted with ToList, so
        /// it must not be null.
        /// </summary>
        public ExternalThirdCollection LoadFarmExternalThirds(HashSet<Guid> externalThirdIds, HashSet<Guid> farmGroupIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            ExternalThirdFilter filter = new ExternalThirdFilter
            {
                FilterInfoLevels = BusinessFilter.FilterInfoLevels.ExcludeFarmGroupIds,
                Ids = externalThirdIds,
                Mode = ExternalThirdMode.OnlyFromApi,
                DefaultFilterSettings = new Lanlavik.PV.Common.Settings.DefaultFilterSettings
                {
                    FarmGroupIds = farmGroupIds.ToList()
                }
            };
            return ExternalThirdDalService.LoadExternalThirds(filter, ExternalThirdInfoLevels.Parent, businessResult);
        }

        /// <summary>
        /// Loads farms one id at a time at Id loading level with Parent info. A farm is added only
        /// when its query returns exactly one match, so ids with no match or several matches are
        /// left out.
        /// </summary>
        public FarmCollection LoadFarms(List<Guid> farmIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            FarmCollection result = new FarmCollection();
            FarmFilter filter = new FarmFilter();
            filter.LoadingLevel = LoadingLevel.Id;
            filter.FarmInfoLevels = FarmInfoLevels.Parent;
            filter.RespectThreshold = false;

            foreach (Guid item in farmIds)
            {
                // The same filter object is reused, and only FarmId changes between iterations.
                filter.FarmId = item;
                FarmCollection farms = FarmDalService.LoadFarms(filter, businessResult);
                // businessResult is shared by every iteration, so once any load reports a
                // violation, no later farm is added even if it loads correctly.
                if (!businessResult.HasViolations() && !EnumerableHelper.IsNullOrEmpty(farms) && farms.Count == 1)
                {
                    result.Add(farms.First());
                }
            }
            return result;
        }

        /// <summary>
        /// Loads company labors one id at a time at Id loading level, including parent name,
        /// sending-sales and farm group name. Only the first match for each id is kept. Messages
        /// collect in the local result but do not prevent additions and are not returned.
        /// </summary>
        public CompanyLaborCollection LoadCompanyLabors(List<Guid> companyLaborIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            CompanyLaborDalService companyLaborDalService = new CompanyLaborDalService();
            CompanyLaborCollection companyLaborCollection = new CompanyLaborCollection();
            CompanyLaborFilter companyLaborFilter = new CompanyLaborFilter();
            companyLaborFilter.LoadingLevel = LoadingLevel.Id;
            companyLaborFilter.CompanyLaborInfoLevels = CompanyLaborInfoLevels.ParentName | 
                                                        CompanyLaborInfoLevels.SendingSales |
                                                        CompanyLaborInfoLevels.FarmGroupName;
            foreach (Guid item in companyLaborIds)
            {
                companyLaborFilter.CompanyLaborId = item;
                CompanyLaborCollection companyLabors = companyLaborDalService.LoadCompanyLabors(companyLaborFilter, businessResult);
                if (companyLabors != null && companyLabors.Count > 0)
                {
                    companyLaborCollection.Add(companyLabors[0]);
                }
            }
            return companyLaborCollection;
        }

        /// <summary>
        /// Loads islets without synchronisation from a filter built from the id set. The second
        /// argument is passed as null and the local result is discarded.
        /// </summary>
        public IsletCollection LoadIslets(HashSet<Guid> isletIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            return IsletDalService.LoadNoSync(IsletFilter.CreateFromIds(isletIds), null, businessResult);
        }

        /// <summary>
        /// Tells whether a user may act on a farm, where farmId may be either a farm id or a farm
        /// group id. The query runs over the caller's connect and returns 1 or 0. The bool is true
        /// only when the scalar is 1, so a null or failed result gives false. Errors from the two
        /// rights lookups and from the query are collected in the returned result.
        /// </summary>
        public Lanlavik.Data.BusinessResult<bool> HasUserFarmGroupRights(Guid userId, Guid farmId, Connect connect)
        {
            Lanlavik.Data.BusinessResult<bool> businessResult = new Lanlavik.Data.BusinessResult<bool>();
            ParameterHelper.CheckNullParameter(userId, "userId");
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            bool value = false;
            string sql = String.Empty;
            // The narrower query applies only to Coop customers whose current third has the
            // all-farm-group-rights flag set to 1 and whose attached moral third kind is
            // CetaAdherentOrMember. In every other case sql stays empty and the general query
            // below is used.
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Coop)
            {
                short currentThirdHasAllFarmGroupRights = ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(null, businessResult);
                MoralThirdKind currentUserAttachedMoralThirdKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(null, businessResult);
                if (currentThirdHasAllFarmGroupRights == 1 && currentUserAttachedMoralThirdKind == MoralThirdKind.CetaAdherentOrMember)
                {
                    // Grants access when the farm lies in the farm group of the user's own farm
                    // labor record. That subquery is compared with "=", so it must return at most
                    // one row for the user, or SQL Server raises an error.
                    sql = @" IF EXISTS   (Select
                                        PV.Farm.FarmId

                                        FROM PV.Farm
                                         INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId
                                                                    INNER JOIN PV.FarmGroup ON PV.Farm.FarmGroupId = PV.FarmGroup.Id
                                                                    WHERE PV.Farm.DomainId = @DomainId 
                                                                    AND PV.Third.DomainId = @DomainId  
                                        AND PV.Farm.FarmGroupId = 
                                          (SELECT PV.FarmLabor.FarmGroupId
                                             FROM PV.FarmLabor
                                             INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId
                                               WHERE PV.Third.UserId = @UserId
                                             AND PV.FarmLabor.DomainId = @DomainId 
                                              AND PV.Third.DomainId = @DomainId )
                                              AND (PV.Farm.FarmId =  @FarmId or PV.Farm.FarmGroupId = @FarmId))
                                              SELECT 1
                                              ELSE
                                              SELECT 0";
                }

            }
            if (String.IsNullOrEmpty(sql))
            {
                // Returns 1 when the user's third has HasAllFarmGroupRights = 1. Otherwise it
                // returns 1 when a Third_FarmGroup link ties the user's third to the farm group
                // containing the farm, and 0 in any other case.
                sql = @"   IF EXISTS   (
                                            SELECT  PV.Third.Id 
                                            FROM    PV.Third 
                                            WHERE   PV.Third.UserId = @UserId 
                                                AND PV.Third.DomainId = @DomainId 
                                                AND PV.Third.HasAllFarmGroupRights = 1
                                            ) 
                                    SELECT 1 
                                ELSE
                                    IF EXISTS   (
                                                SELECT  TF.ThirdId, TF.FarmGroupId 
                                                FROM    PV.Third_FarmGroup AS TF 
                                                INNER JOIN PV.Third AS T ON T.Id = TF.ThirdId AND T.DomainId = TF.DomainId 
                                                INNER JOIN PV.Farm AS F ON F.FarmGroupId = TF.FarmGroupId AND F.DomainId = TF.DomainId 
                                                WHERE   T.UserId = @UserId 
                                                    AND (F.FarmId = @FarmId OR F.FarmGroupId = @FarmId)
                                                    AND TF.DomainId = @DomainId 
                                                )
                                        SELECT 1 
                                    ELSE 
                                        SELECT 0 
                            ";
            }

            // The session wraps the caller's connection and sends SQL errors into businessResult
            // through the handler type.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sql))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    value = dataAccessCommand.ExecuteScalar().CommandResultAsInt.GetValueOrDefault() == 1;
                }
            }
            businessResult.Value = value;
            return businessResult;
        }

        /// <summary>
        /// Loads every active substance with an empty filter and keeps, in memory, those whose id
        /// appears in activeSubstanceIds. Each stored substance appears at most once, so duplicate
        /// ids do not duplicate results. An empty store returns an empty collection.
        /// </summary>
        public ActiveSubstanceCollection LoadActiveSubstances(List<System.Guid> activeSubstanceIds)
        {
            var activeSubstancesAll = ActiveSubstanceDalService.LoadActiveSubstances(new ActiveSubstanceFilter(), null).Value;
            if (!EnumerableHelper.IsNullOrEmpty(activeSubstancesAll))
            {
                // Contains on a List is a linear search, so the cost grows with the number of
                // stored substances times the number of requested ids.
                return new ActiveSubstanceCollection(activeSubstancesAll.Where(s => activeSubstanceIds.Contains(s.Id)).ToList());
            }
            else
            {
                return new ActiveSubstanceCollection();
            }
        }

        /// <summary>
        /// Loads plots by id at full loading level, with the caller's info levels. Passing the ids
        /// through a HashSet removes duplicates, and the local result is discarded.
        /// </summary>
        public PlotCollection LoadPlotsWIthPlotInfoLevels(List<Guid> plotIds, PlotInfoLevels plotInfoLevels)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            PlotFilter filter = new PlotFilter
            {
                Ids = new HashSet<Guid>(plotIds),
                LoadingLevel = LoadingLevel.All
            };
            PlotDalService dalService = new PlotDalService();
            return dalService.LoadPlots(filter, plotInfoLevels, businessResult);
        }

        /// <summary>
        /// Loads plots with a fixed set of info levels: name, spatial boundary, land unit, resume,
        /// reference system grid and parameters.
        /// </summary>
        public PlotCollection LoadPlots(List<Guid> plotIds)
        {
            return LoadPlotsWIthPlotInfoLevels(
                plotIds,
                PlotInfoLevels.NameOnly | PlotInfoLevels.SpatialBoundaryOnly |
                PlotInfoLevels.LandUnit | PlotInfoLevels.PlotResume |
                PlotInfoLevels.ReferenceSystemGrid | PlotInfoLevels.PlotParameters);
        }

        /// <summary>
        /// Imports active substances in one data access session. Substances that fail the up-front
        /// checks are dropped by id, the valid updates are saved next, and the valid additions are
        /// saved only if the updates succeeded. The session completes only when every step
        /// succeeded. For example, 5 updates with 1 invalid and 3 valid additions give
        /// reallyImported 4 + 3 = 7.
        /// </summary>
        public Lanlavik.Data.BusinessResult ImportActiveSubstances(List<ActiveSubstance> addedSubstances, List<ActiveSubstance> updatedSubstances, out int reallyImported)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            reallyImported = 0;
            HashSet<Guid> substancesInError;
            // The check runs before any save, and its ids decide which substances are skipped. Its
            // messages are held back and merged only at the end.
            Lanlavik.Data.BusinessResult businessResult2 = CheckActiveSubstancesForImport(addedSubstances, updatedSubstances, out substancesInError);
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                if (updatedSubstances != null && !EnumerableHelper.IsEmpty(updatedSubstances))
                {
                    ActiveSubstanceCollection updatedSubstancesValid = new ActiveSubstanceCollection(updatedSubstances.Where(s => !substancesInError.Contains(s.Id)).ToList());
                    if (updatedSubstancesValid.Count > 0)
                    {
                        // Both batch saves use SaveCeilings = false and the session's connection,
                        // so they share one unit of work.
                        businessResult.Merge(ActiveSubstanceDalService.UpdateActiveSubstances(updatedSubstancesValid, new ActiveSubstanceFilter() { SaveCeilings = false }, dataAccessSession.Connection));
                    }
                    if (businessResult.IsSuccess)
                    {
                        // The whole valid batch is counted once the save succeeded, even when the
                        // batch was empty and no save ran.
                        reallyImported += updatedSubstancesValid.Count;
                    }
                }
                // Additions are skipped as soon as the update batch has failed.
                if (businessResult.IsSuccess && addedSubstances != null && !EnumerableHelper.IsEmpty(addedSubstances))
                {
                    ActiveSubstanceCollection addedSubstancesValid = new ActiveSubstanceCollection(addedSubstances.Where(s => !substancesInError.Contains(s.Id)).ToList());
                    if (addedSubstancesValid.Count > 0)
                    {
                        businessResult.Merge(ActiveSubstanceDalService.AddActiveSubstances(addedSubstancesValid, new ActiveSubstanceFilter() { SaveCeilings = false }, dataAccessSession.Connection));
                    }
                    if (businessResult.IsSuccess)
                    {
                        reallyImported += addedSubstancesValid.Count;
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            // The check messages are merged only after a successful save. After a failed save, the
            // result carries the save errors but not the check messages.
            if (businessResult.IsSuccess)
            {
                businessResult.Merge(businessResult2);
            }
            return businessResult;
        }

        /// <summary>
        /// Collects check messages for the import and the ids of substances that must not be saved.
        /// Added substances get a required-fields check and a unicity check over the whole added
        /// list. Updated substances get the required-fields check only. Because errors are keyed by
        /// id, an added and an updated substance that share an id are both excluded.
        /// </summary>
        private static Lanlavik.Data.BusinessResult CheckActiveSubstancesForImport(List<ActiveSubstance> addedSubstances, List<ActiveSubstance> updatedSubstances, out HashSet<Guid> substancesInError)
        {
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            substancesInError = new HashSet<Guid>();
            if (addedSubstances != null && !EnumerableHelper.IsEmpty(addedSubstances))
            {
                foreach (var substance in addedSubstances)
                {
                    // A substance is marked in error only when this check has violations, and only
                    // then are its messages merged.
                    var reqFieldCheck = ActiveSubstanceRule.CheckRequiredFields(substance, true);
                    if (reqFieldCheck.HasViolations())
                    {
                        substancesInError.Add(substance.Id);
                        result.Merge(reqFieldCheck);
                    }
                }
                // Test d'unicité
                var unicityResult = ActiveSubstanceRuleService.CheckActiveSubstancesUnicity(new ActiveSubstanceCollection(addedSubstances));
                // Only unicity violations mark substances as invalid, but the full unicity result
                // is merged below, so other kinds of messages still reach the caller.
                var unicityViolations = unicityResult.AllViolations(BusinessErrorKindsPV.FieldRef.Unicity);
                if (unicityViolations != null && !EnumerableHelper.IsEmpty(unicityViolations))
                {
                    foreach (BusinessViolation violation in unicityViolations)
                    {
                        // Each violation marks the first added substance its entity key matches. A
                        // violation that matches none marks nothing.
                        var substanceInError = addedSubstances.FirstOrDefault(s => violation.EntityRefKey.Match(s));
                        if (substanceInError != null) substancesInError.Add(substanceInError.Id);
                    }
                }
                result.Merge(unicityResult);
            }
            if (updatedSubstances != null && !EnumerableHelper.IsEmpty(updatedSubstances))
            {
                foreach (var substance in updatedSubstances)
                {
                    var reqFieldCheck = ActiveSubstanceRule.CheckRequiredFields(substance, true);
                    if (reqFieldCheck.HasViolations())
                    {
                        substancesInError.Add(substance.Id);
                        result.Merge(reqFieldCheck);
                    }
                }
            }
            return result;
        }

    }
}
