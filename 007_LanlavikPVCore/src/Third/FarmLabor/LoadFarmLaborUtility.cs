/*
 * Validates a FarmLaborFilter, builds the matching SQL text and command parameters, and turns each
 * result row into a FarmLabor. AddCommandParameters indexes ids and reads DefaultFilterSettings
 * without null checks of its own, so it relies on what CheckParameters enforces.
 * AddCommandParameters and GetQuery must agree, since every @-name the query text uses (@Id,
 * @FarmLaborIds, @FarmGroupIds, @DomainId) has to be on the command. LoadingLevel and the Sync bit
 * of FilterInfoLevels pick the WHERE conditions, while the FarmLaborInfoLevels flags pick both the
 * selected columns and the ones ReadFarmLabor reads back, so one filter must drive all three.
 * ReadFarmLabor can start further database reads per row for users, farm group rights and supplier
 * farm ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    public static class LoadFarmLaborUtility
    {
        #region Methods

        /// <summary>
        /// Rejects a filter that the later steps could not use. ids is required only when
        /// LoadingLevel is not Default; a Default load needs DefaultFilterSettings instead and may
        /// pass null ids. Failures surface as ParameterHelper errors or, for an empty Single load,
        /// an ArgumentException.
        /// </summary>
        public static void CheckParameters(FarmLaborFilter farmLaborFilter, List<Guid> ids, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLaborFilter, "farmLaborFilter");
            ParameterHelper.CheckNullParameter(farmLaborFilter.LoadingLevel, "farmLaborFilter.LoadingLevel");
            ParameterHelper.CheckNullParameter(farmLaborFilter.FarmLaborInfoLevels, "farmLaborFilter.FarmLaborInfoLevels");

            if (farmLaborFilter.LoadingLevel != LoadingLevel.Default)
            {
                ParameterHelper.CheckNullParameter(ids, "ids");
            }
            else
            { 
                ParameterHelper.CheckNullParameter(farmLaborFilter.DefaultFilterSettings, "farmLaborFilter.DefaultFilterSettings"); 
            }


            // Short-circuit keeps this safe for Default loads with null ids: ids.Count is only
            // read in Single mode, where ids was already checked above. Example: Single with an
            // empty list throws, while Multiple with an empty list passes this check.
            if (farmLaborFilter.LoadingLevel == LoadingLevel.Single && ids.Count == 0)
            {
                throw new ArgumentException("Can't load one farmLabor without ids.");
            }

            // Hands CheckSyncNullParameter a flag telling whether the Sync bit is set, tested
            // bitwise so other bits set alongside Sync still count.
            SyncSqlQueryService.CheckSyncNullParameter((farmLaborFilter.FilterInfoLevels&FilterInfoLevels.Sync)==FilterInfoLevels.Sync);
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
        }


        public static void AddCommandParameters(FarmLaborFilter farmLaborFilter, List<Guid> ids, SqlCommand loadFarmLaborsCommand)
        {
            loadFarmLaborsCommand.Parameters.Clear();

            if (farmLaborFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                if (farmLaborFilter.LoadingLevel == LoadingLevel.Single)
                {
                    // Only the first id is bound, so extra ids in a Single load are ignored; an
                    // empty list would fail here, which CheckParameters prevents.
                    loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@Id", ids[0]));
                }
                else if (farmLaborFilter.LoadingLevel == LoadingLevel.Multiple)
                {
                    // The whole list goes in as one table-valued parameter, which the query reads
                    // through SELECT Id FROM @FarmLaborIds.
                    loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("FarmLaborIds", ids));
                }
                else
                {
                    // The group table is bound only when it has at least one id; with none, the
                    // query text either tests FarmGroupId IS NULL or has no group condition, and
                    // needs no parameter.
                    if (farmLaborFilter.DefaultFilterSettings.FarmGroupIds != null && farmLaborFilter.DefaultFilterSettings.FarmGroupIds.Any())
                    {
                        loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmLaborFilter.DefaultFilterSettings.FarmGroupIds));
                    }

                }
            }
            else
            {
                // Both optional sync lists follow the rule used by GetQuery's sync branch: bound
                // only when non-empty.
                if (farmLaborFilter.SyncFilter.FarmGroupIds != null && farmLaborFilter.SyncFilter.FarmGroupIds.Any())
                {
                    loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmLaborFilter.SyncFilter.FarmGroupIds));
                }

                if (farmLaborFilter.SyncFilter.IdsToLoad != null &&farmLaborFilter.SyncFilter.IdsToLoad.Any())
                {
                    loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborIds", farmLaborFilter.SyncFilter.IdsToLoad));
                }
            }
            loadFarmLaborsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        }



        public static string GetQuery(FarmLaborFilter farmLaborFilter)
        {
            StringBuilder query = new StringBuilder();

            // Top
            query.Append(" @SELECT DISTINCT PV.FarmLabor.FarmLaborId as FarmLaborId");

            // Each block begins with a comma so it can follow the id column or the previous block
            // directly.
            if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.FarmLaborDescription) == FarmLaborInfoLevels.FarmLaborDescription)
            {
                query.Append(
                    ",\r\n                                    PV.FarmLabor.FarmLaborKindId as FarmLaborKindId,\r\n                                    PV.FarmLabor.StartingDate as StartingDate,\r\n                                    PV.FarmLabor.EndingDate as EndingDate,\r\n                                    PV.FarmLabor.IsVisible as IsVisible,\r\n                                    PV.FarmLabor.FarmLaborOrder as FarmLaborOrder,\r\n                                    PV.FarmLabor.ROPONumber as ROPONumber,\r\n                                    PV.FarmLabor.ExpirationDate as ExpirationDate,\r\n                                    PV.FarmLabor.FarmGroupId as FarmGroupId,\r\n                                    PV.FarmLabor.DeliveryName,\r\n                                    PV.FarmLabor.DeliveryDate ");

            }

            // The FROM and domain conditions are written inside this branch too, because the third
            // columns need the left join on PV.City; the else branch writes the same FROM without
            // it. Because FROM is appended here, any new column block has to be appended before
            // this point. The left join keeps a row whose third has no city, with City null.
            if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.ThirdProperty) == FarmLaborInfoLevels.ThirdProperty)
            {
                query.Append(
                    ",\r\n                                    PV.Third.Name as Name,\r\n                                    PV.Third.FirstName as FirstName,                        \r\n                                    PV.Third.UserId as UserId,\r\n                                    PV.FarmLabor.Identification as Identification,\r\n                                    PV.Third.Address as Address,\r\n                                    PV.Third.AddressComplement as AddressComplement,\r\n                                    PV.Third.Region as Region,\r\n                                    (SELECT PV.RegionLevel2.Code\r\n                                        FROM PV.RegionLevel2\r\n                                        WHERE PV.RegionLevel2.LocationId = PV.Third.RegionLevel2LocationId\r\n                                    ) as RegionLevel2Code,\r\n                                    (SELECT PV_System.Country.Code\r\n                                        FROM PV_System.Country\r\n                                        WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId\r\n                                    ) as CountryCode,\r\n                                    PV.City.Name as City,\r\n                                    PV.Third.CityId as CityId,\r\n                                    PV.Third.CityCode as CityCode,\r\n\r\n                                    PV.Third.PostalCode as PostalCode,\r\n                                    PV.Third.PostalCodeCityId as PostalCodeCityId,\r\n\r\n                                    PV.Third.PostOfficePostalCode as PostOfficePostalCode,\r\n                                    PV.Third.PostOfficePostalCodeCityId as PostOfficePostalCodeCityId,\r\n\r\n                                    PV.Third.PostOfficeCity as PostOfficeCity,\r\n                                    PV.Third.PostOfficeCityId as PostOfficeCityId,\r\n                                    \r\n                                    PV.Third.PostOfficeNumber as PostOfficeNumber,\r\n                                    PV.Third.PostOfficeCedex as PostOfficeCedex,\r\n                                    PV.Third.Telephone as Telephone,\r\n                                    PV.Third.MobilePhone as MobilePhone, \r\n                                    PV.Third.Fax as Fax, \r\n                                    PV.Third.EmailAddress as EmailAddress, \r\n                                    PV.Third.UrlAddress as UrlAddress, \r\n                                    PV.Third.Comment as Comment,\r\n                                    PV.Third.ImageId as ImageId,\r\n                                    PV.Third.HasAllFarmGroupRights as HasAllFarmGroupRights,\r\n                                    PV.Third.AspectId as AspectId\r\n                                    @FROM PV.FarmLabor\r\n                                    INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId\r\n                                    LEFT OUTER JOIN PV.City  ON (PV.City.Id = PV.Third.CityId)\r\n                                    @WHERE PV.FarmLabor.DomainId = @DomainId \r\n                                    AND PV.Third.DomainId = @DomainId ");
            }
            else
            {
                query.Append(
                    " @FROM PV.FarmLabor\r\n                                            INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId\r\n                                            @WHERE PV.FarmLabor.DomainId = @DomainId \r\n                                            AND PV.Third.DomainId = @DomainId ");
            }


            // Where
            if (farmLaborFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
            // Outside sync mode exactly one of these applies: the single id, the id table, or, for
            // any other loading level, the farm group filter when the solution is not MonoPlant.
            if (farmLaborFilter.LoadingLevel == LoadingLevel.Single)
            {
                query.Append(" AND PV.FarmLabor.FarmLaborId = @Id");
            }
            else if (farmLaborFilter.LoadingLevel == LoadingLevel.Multiple)
            {
                query.Append(" AND PV.FarmLabor.FarmLaborId IN (SELECT Id FROM @FarmLaborIds)");
            }
                //Filtrage du chargement des fournisseurs selon leurs groupes de fermes si la solution est multi sites
                //On charge les fournisseurs (permet le chargement des prix d'articles fournis par ces fournisseurs)
                //non-visibles appartenant aux même groupes de fermes que les fournisseurs visibles
                else if (FunctionManagerServerHelper.GetSolutionCustomerKind() != CustomerKind.MonoPlant)
                {
            // Empty group ids do not remove the filter: the query then keeps only farm labors
            // without a group. Example: a multi site Default load with an empty FarmGroupIds list
            // yields AND PV.FarmLabor.FarmGroupId IS NULL.
            if (EnumerableHelper.IsNotNullOrEmpty(farmLaborFilter.DefaultFilterSettings.FarmGroupIds))
            {
                        query.Append(" AND PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)");
            }
            else
            {
                        query.Append(" AND PV.FarmLabor.FarmGroupId IS NULL");
                    }
                }

                // The visibility filter applies only to Default loads with
                // DisplayOnlyVisibleInList set, keeping rows whose IsVisible is 1.
                if (farmLaborFilter.LoadingLevel == LoadingLevel.Default && farmLaborFilter.DefaultFilterSettings != null
                    && farmLaborFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                {
                    query.Append(" AND PV.FarmLabor.IsVisible = 1 ");
                }
            }
            else
            {
                // Sync mode always adds a group condition, whatever the customer kind: the group
                // table when ids exist, otherwise FarmGroupId IS NULL.
                if (EnumerableHelper.IsNotNullOrEmpty(farmLaborFilter.SyncFilter.FarmGroupIds))
                {
                    query.Append(" AND PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)");
                }
                else
                {
                    query.Append(" AND PV.FarmLabor.FarmGroupId IS NULL");
            }


                // The optional id restriction stacks on the group condition, so a row must satisfy
                // both.
                if (EnumerableHelper.IsNotNullOrEmpty(farmLaborFilter.SyncFilter.IdsToLoad))
                {
                    query.Append(" AND PV.FarmLabor.FarmLaborId IN (SELECT Id FROM @FarmLaborIds)");
                }
            }
            return query.ToString();
        }

        /// <summary>
        /// Maps the row the reader is currently on into a new FarmLabor without advancing the
        /// reader. Which parts are read follows the same FarmLaborInfoLevels flags GetQuery used,
        /// so a flag set here but absent from the query text would ask for a column that is not
        /// there. Description and ThirdDescription are set to null when their flag is off.
        /// </summary>
        public static Lanlavik.PV.Common.Third.FarmLabor.FarmLabor ReadFarmLabor(FarmLaborFilter farmLaborFilter, BusinessResult businessResult,
            SqlDataReader dataReader)
        {
            Lanlavik.PV.Common.Third.FarmLabor.FarmLabor farmLabor = new Lanlavik.PV.Common.Third.FarmLabor.FarmLabor();
            farmLabor.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "FarmLaborId");
            // When the sync action is Add only the id is filled; the description, third, user and
            // rights steps below are all skipped and those members keep what the constructor gave
            // them.
            if (SyncSqlQueryService.GetSyncAction() != SyncAction.Add)
            {
                if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.FarmLaborDescription) == FarmLaborInfoLevels.FarmLaborDescription)
            {
                farmLabor.Description.StartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "StartingDate", DateTimeKind.Unspecified);
                farmLabor.Description.EndingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingDate", DateTimeKind.Unspecified);
                    farmLabor.Description.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
                    // The kind id is read as an int, turned into invariant-culture text and parsed
                    // into FarmLaborKinds; the invariant culture keeps the digits the same on any
                    // server locale.
                    farmLabor.Description.FarmLaborKind = EnumHelperPV.EnumValueOf<FarmLaborKinds>(SqlQueryService.GetIntFromDataReader(dataReader, "FarmLaborKindId").ToString(CultureInfo.InvariantCulture));
                    farmLabor.Description.FarmGroupId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmGroupId");
                farmLabor.Description.Order = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmLaborOrder");
                farmLabor.Description.ROPONumber = SqlQueryService.GetStringFromDataReader(dataReader, "ROPONumber");
                farmLabor.Description.ExpirationDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "ExpirationDate", DateTimeKind.Unspecified);
                farmLabor.Description.DeliveryName = SqlQueryService.GetStringFromDataReader(dataReader, "DeliveryName");
                    farmLabor.Description.DeliveryDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "DeliveryDate", DateTimeKind.Unspecified);
                    // Kinds are tested as flags, so any kind that includes Supplier, read under a
                    // filter with the Sync bit, costs one extra query per row for its farm ids.
                    if ((FarmLaborKinds.Supplier & farmLabor.Description.FarmLaborKind) == FarmLaborKinds.Supplier && (farmLaborFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync)
                    {
                        //For contextual synchronization
                        farmLabor.Description.SyncFarmIds = GetFarmLaborFarmIds(farmLabor.Id);
                    }

            }
            else
            {
                // The null marks that no description was loaded; the Identification read below
                // checks for it.
                farmLabor.Description = null;
            }

            if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.ThirdProperty) == FarmLaborInfoLevels.ThirdProperty)
            {
                farmLabor.ThirdDescription.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                farmLabor.ThirdDescription.FirstName = SqlQueryService.GetStringFromDataReader(dataReader, "FirstName");
                    // Identification is a FarmLabor column but is stored on Description, so it is
                    // kept only when the description block was loaded as well.
                    if (farmLabor.Description != null)
                    {
                        farmLabor.Description.Identification = SqlQueryService.GetStringFromDataReader(dataReader, "Identification");
                    }
                farmLabor.ThirdDescription.Telephone = SqlQueryService.GetStringFromDataReader(dataReader, "Telephone");
                farmLabor.ThirdDescription.MobilePhone = SqlQueryService.GetStringFromDataReader(dataReader, "MobilePhone");
                farmLabor.ThirdDescription.Fax = SqlQueryService.GetStringFromDataReader(dataReader, "Fax");
                farmLabor.ThirdDescription.Email = SqlQueryService.GetStringFromDataReader(dataReader, "EmailAddress");
                farmLabor.ThirdDescription.UrlAddress = SqlQueryService.GetStringFromDataReader(dataReader, "UrlAddress");
                farmLabor.ThirdDescription.Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");
                    farmLabor.ThirdDescription.UserId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UserId");
                farmLabor.ThirdDescription.ImageId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ImageId");
                farmLabor.ThirdDescription.HasAllFarmGroupRights = SqlQueryService.GetSmallIntFromDataReader(dataReader, "HasAllFarmGroupRights");
                farmLabor.ThirdDescription.PostalAddress.Address = SqlQueryService.GetStringFromDataReader(dataReader, "Address");
                farmLabor.ThirdDescription.PostalAddress.AddressComplement = SqlQueryService.GetStringFromDataReader(dataReader, "AddressComplement");
                farmLabor.ThirdDescription.PostalAddress.Region = SqlQueryService.GetStringFromDataReader(dataReader, "Region");
                farmLabor.ThirdDescription.PostalAddress.RegionCode = SqlQueryService.GetStringFromDataReader(dataReader, "RegionLevel2Code");
                farmLabor.ThirdDescription.PostalAddress.CountryCodeISO = SqlQueryService.GetStringFromDataReader(dataReader, "CountryCode");
                farmLabor.ThirdDescription.PostalAddress.City = SqlQueryService.GetStringFromDataReader(dataReader, "City");
                farmLabor.ThirdDescription.PostalAddress.CityCode = SqlQueryService.GetStringFromDataReader(dataReader, "CityCode");
                // Nullable Guid ToString yields an empty string for a null column, so these id
                // fields hold either Guid text or an empty string.
                farmLabor.ThirdDescription.PostalAddress.CityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CityId").ToString();
                farmLabor.ThirdDescription.PostalAddress.PostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostalCodeCityId").ToString();
                farmLabor.ThirdDescription.PostalAddress.PostalCode = SqlQueryService.GetStringFromDataReader(dataReader, "PostalCode");
                farmLabor.ThirdDescription.PostalAddress.PostOfficeNumber = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeNumber");
                farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCode = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficePostalCode");
                farmLabor.ThirdDescription.PostalAddress.PostOfficeCity = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeCity");
                farmLabor.ThirdDescription.PostalAddress.PostOfficeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostOfficeCityId").ToString();
                farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostOfficePostalCodeCityId").ToString();
                farmLabor.ThirdDescription.PostalAddress.PostOfficeCedex = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeCedex");

                    // An Aspect is created only for a non-empty id; otherwise the property stays
                    // as the constructor left it.
                    Guid aspectId = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");
                    if (!GuidHelper.IsNullOrEmpty(aspectId))
                    {
                        farmLabor.ThirdDescription.Aspect = new Aspect {Id = aspectId};
                    }
            }
            else
            {
                farmLabor.ThirdDescription = null;
            }

            if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.AttachedUser) == FarmLaborInfoLevels.AttachedUser)
            {
                // The attached user is looked up by the farm labor id, in the operator directory
                // for a MonoPlant solution and in the organization directory otherwise.
                farmLabor.AttachedUser = ThirdDalService.LoadUser(UserInfoLevels.FunctionDescription, farmLabor.Id, FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.MonoPlant ? DirectoryKind.OperatorDirectory : DirectoryKind.OrganizationDirectory, businessResult);
            }

            if ((farmLaborFilter.FarmLaborInfoLevels & FarmLaborInfoLevels.FarmGroupRights) == FarmLaborInfoLevels.FarmGroupRights)
            {
                // One more query per row when this flag is set, so its cost grows with the number
                // of rows loaded.
                farmLabor.FarmGroupRights = ThirdDalService.LoadThirdFarmGroupRights(farmLabor.Id, businessResult);
            }
            }
            return farmLabor;
        }

        /// <summary>
        /// Returns the farm ids linked to one farm labor in the current domain, or an empty list
        /// when there are none. The RequiresNew scope and its own Connect keep this read apart from
        /// the caller's transaction and from the connection behind the reader ReadFarmLabor is
        /// still on.
        /// </summary>
        private static List<Guid> GetFarmLaborFarmIds(Guid farmLaborId)
        {
            ParameterHelper.CheckNullParameter(farmLaborId, "farmLaborId");

            List<Guid> farmIds = new List<Guid>();
            using (TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect dbConnection = new Connect())
                {
                    dbConnection.Open();

                     string sqlQuery = @" SELECT FarmId
                                        FROM PV.Farm_FarmLabor
                                        WHERE PV.Farm_FarmLabor.FarmLaborId = @FarmLaborId
                                        AND PV.Farm_FarmLabor.DomainId = @DomainId;";

                    using (SqlCommand cmd = dbConnection.CreateSqlCommand(sqlQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", farmLaborId));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                {
                            // Each row adds one id as read; no DISTINCT is applied, so duplicate
                            // link rows would repeat an id.
                            while (dataReader.Read())
                            {
                                farmIds.Add(
                                    SyncSqlQueryService.GetEntityId<Guid>(dataReader, "FarmId"));
                    }
                }
                    }
                }
            }
            return farmIds;
        }
        #endregion Methods
    }
}
