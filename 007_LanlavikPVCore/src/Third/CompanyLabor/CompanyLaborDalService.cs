/*
 * Persists and reads company labor records, each made of a PV.Third row and a PV.CompanyLabor row
 * that share one id, always scoped to the current domain. Adding and updating first write the
 * Third part of every item through the base class, then the CompanyLabor rows. Both steps run
 * inside one new transaction, which commits only when businessResult ends without violations.
 * Loading builds a SELECT whose columns and WHERE clause follow the filter's info levels, loading
 * level and sync settings, then maps each row and, by flag, fetches attached users, farm group
 * rights and, on sync reads, full aspects. Deleting hides labors still in use and removes the rest
 * in a second, separate transaction, deleting CompanyLabor rows before their Third rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    using CompanyLabor = Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor;
    /// <summary>
    /// Couche base de donnees pour la table CompanyLabor.
    /// </summary>
    public class CompanyLaborDalService : ThirdDalService
    {
        #region Propriétés et variables

        /// <summary>
        /// Concept lié à la synchronisation des salariés.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.CompanyLabor; } }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Method to add new CompanyLabors (without CompanyLabor alert to convert).
        /// </summary>
        /// <param name="companyLaborFilter">User needs to remember a filter in order to be able to read ???</param>
        /// <param name="companyLabors">Company labors to add.</param>
        /// <param name="businessResult">Returns business result.</param>
        public static void AddCompanyLabors(CompanyLaborFilter companyLaborFilter, CompanyLaborCollection companyLabors, BusinessResult businessResult)
        {
            // All three arguments are checked before a transaction or connection is opened; the
            // filter is needed here only for its FilterInfoLevels.
            ParameterHelper.CheckNullParameter(companyLabors, "companyLabors");
            ParameterHelper.CheckNullParameter(companyLaborFilter, "companyLaborFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // CheckSyncNullParameter is told whether the SynchronizationData bit is set, tested as
            // a bit so it sees the flag even when combined with other levels; later checks in this
            // method compare for exact equality instead.
            SyncSqlQueryService.CheckSyncNullParameter((companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData);

            // RequiresNew gives this add its own transaction, separate from any ambient one, so
            // the Third rows written by AddThird and the CompanyLabor inserts below commit or roll
            // back together.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // A single connection serves the last-code lookup, every AddThird call, every
                // insert and the default filter setup, all enlisted in the scope above.
                using (var connect = new Connect())
                {
                    connect.Open();

                    // The inserted row reuses the entity's Id as CompanyLaborId, the same value
                    // LoadCompanyLabors joins to PV.Third.Id, so the Third row and the
                    // CompanyLabor row describe one person.
                    string addSqlQuery = @"INSERT INTO PV.CompanyLabor (CompanyLaborId, DomainId, CompanyId, IsVisible)
                                            VALUES (@CompanyLaborId, @DomainId, @CompanyId, @IsVisible);";
                    // Null entries are skipped in both loops below; this query is deferred and
                    // enumerated twice, so both passes see the same non-null items only while the
                    // collection is left unchanged.
                    var newCompanyLabors = companyLabors.Where(item => item != null);
                    // Zero means the highest stored code has not been read yet; it is fetched
                    // lazily, on the first item that has no code, and then incremented locally for
                    // each further uncoded item.
                    var lastCompanyLaborCode = 0;

                    foreach (CompanyLabor companyLabor in newCompanyLabors)
                    {
                        // Items that already have a code keep it; only blank codes are numbered.
                        // Example: if the highest numeric code stored for the domain is 41, two
                        // uncoded labors in the batch get "42" and "43". Codes carried by other
                        // items of the same batch are not taken into account.
                        if (string.IsNullOrEmpty(companyLabor.ThirdDescription.Code))
                        {
                            if (lastCompanyLaborCode == 0)
                            {
                                // Only the Value of GetCompanyLaborLastCode is used; its own
                                // BusinessResult is not merged into businessResult.
                                lastCompanyLaborCode = GetCompanyLaborLastCode(connect).Value;
                            }

                            lastCompanyLaborCode++;
                            // Invariant culture keeps the code as plain digits whatever the thread
                            // culture, matching the integer cast the last-code query applies to
                            // PV.Third.Code.
                            companyLabor.ThirdDescription.Code = lastCompanyLaborCode.ToString(CultureInfo.InvariantCulture);
                        }

                        // Every Third row is written before any CompanyLabor row; the first
                        // unsuccessful item stops this loop, and the HasViolations check below
                        // then skips all inserts.
                        AddThird(companyLabor, connect, businessResult);
                        if (!businessResult.IsSuccess)
                        {
                            break;
                        }
                    }

                    // This pass runs only when the Third pass recorded no violation, and it stops
                    // at the first violation or SQL error, leaving the later items without a
                    // CompanyLabor row.
                    if (!businessResult.HasViolations())
                    {
                        foreach (CompanyLabor companyLabor in newCompanyLabors)
                        {
                            try
                            {
                                // A fresh command is created for each item, so no parameter
                                // carries over from the previous row.
                                using (var sqlCommand = connect.CreateSqlCommand(addSqlQuery))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyLaborId", companyLabor.Id));
                                    // DomainId comes from SqlQueryService rather than from the
                                    // entity, so every inserted row belongs to the current domain.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyLabor.Description.CompanyId));
                                    // IsVisible is bound as an int parameter; LoadCompanyLabors
                                    // reads the same column back as a small int.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)companyLabor.Description.IsVisible));

                                    // Attaches the CompanyLabor sync concept to the command before
                                    // it runs, as the update and delete commands of this class do
                                    // too.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    sqlCommand.ExecuteNonQuery();

                                    // InitializeDefaultFilter runs unless FilterInfoLevels is
                                    // exactly SynchronizationData, so a filter combining that flag
                                    // with others still gets default filter setup, here with the
                                    // attached user and farm group rights levels.
                                    if (companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
                                    {
                                        InitializeDefaultFilter(companyLabor, ThirdInfoLevels.AttachedUser | ThirdInfoLevels.FarmGroupRights, connect, businessResult);
                                    }

                                    // A violation from the default filter setup stops the loop,
                                    // leaves later items uninserted and, through the check after
                                    // the connection block, prevents the commit.
                                    if (businessResult.HasViolations())
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The exception is analysed against the failing item so any
                                // violation can be tied to it; the loop then stops and the
                                // remaining items are not inserted.
                                new SqlDataExceptionHandlerCompanyLabor().Analyze(sqlException, companyLabor, businessResult);
                                break;
                            }
                        }
                    }
                }

                // Runs after the connection is disposed; without Complete, disposing the scope
                // rolls back every Third and CompanyLabor row written above.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Retrieves the latest code of the person
        /// </summary>
        /// <param name="connect">Connection to the database.</param>
        /// <returns>Last code found.</returns>
        private static BusinessResult<int> GetCompanyLaborLastCode(Connect connect)
        {
            // Wrapper returned to AddCompanyLabors, which reads only its Value.
            BusinessResult<int> businessResult = new BusinessResult<int>();
            string sqlQuery;
            int lastCode = 0;

            // The session is bound to the caller's connection and reports SQL errors into the
            // local result through the CompanyLabor exception handler.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCompanyLabor>(connect, businessResult))
            {
                // Non-numeric codes count as 0 and numeric ones are cast to integers, so ordering
                // is numeric rather than textual: codes "9", "10" and "AB" give 10. TOP 1 with
                // descending order returns the highest value among labors of the current domain.
                sqlQuery = @"  SELECT      TOP 1 ( CASE ISNUMERIC(PV.Third.Code)
                                                            WHEN 1
                                                            THEN CAST(PV.Third.Code as INTEGER)
                                                            ELSE 0
                                                            END
                                                        ) as LastCode
                                        FROM        PV.Third
                                        INNER JOIN  PV.CompanyLabor ON PV.CompanyLabor.CompanyLaborId = PV.Third.Id
                                        WHERE       PV.Third.DomainId = @DomainId
                                        ORDER BY    LastCode DESC
                                        ";

                using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(sqlQuery))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // ExecuteScalar yields only the first column of the first row; when the domain
                    // has no company labor, no row comes back.
                    DataAccessScalarResult dataAccessResult = dataAccessCommand.ExecuteScalar();

                    // A null result, as for a domain without labors, leaves lastCode at 0, so
                    // numbering in AddCompanyLabors starts at 1.
                    if (dataAccessResult.CommandResultAsInt != null)
                    {
                        lastCode = dataAccessResult.CommandResultAsInt.Value;
                    }
                }

                // Complete marks the session as successful before it is disposed.
                session.Complete();
            }

            businessResult.Value = lastCode;

            return businessResult;
        }

        /// <summary>
        /// Method to search company labors with available filter options (without CompanyLabor alert to convert).
        /// </summary>
        /// <param name="companyLaborFilter">User needs to remember a filter in order to be able to read company labors depending on the filter options selected.</param>
        /// <param name="businessResult">Returns business result.</param>
        /// <returns>Collection of company labors.</returns>
        public CompanyLaborCollection LoadCompanyLabors(CompanyLaborFilter companyLaborFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLaborFilter, "companyLaborFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // LoadingLevel is required on every call; the checks that follow depend on whether
            // this is a sync read.
            ParameterHelper.CheckNullParameter(companyLaborFilter.LoadingLevel, "companyLaborFilter.LoadingLevel");
            SyncSqlQueryService.CheckSyncNullParameter((companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData);

            // For a non-sync read, a DefaultList load needs DefaultFilterSettings for its company
            // list, and any other loading level needs a CompanyLaborId to target a single labor.
            if (companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
            {
                if (companyLaborFilter.LoadingLevel == LoadingLevel.DefaultList)
                {
                    ParameterHelper.CheckNullParameter(companyLaborFilter.DefaultFilterSettings, "companyLaborFilter.DefaultFilterSettings");
                }
                else
                {
                    ParameterHelper.CheckNullParameter(companyLaborFilter.CompanyLaborId, "companyLaborFilter.CompanyLaborId");
                }
            }

            // The sync action is read once and applies to every row: with DeleteEntity only the
            // ids are filled in.
            SyncAction syncActionNeeded = SyncSqlQueryService.GetSyncAction();
            CompanyLaborCollection companyLaborCollection = null;
            CompanyLabor currentCompanyLabor;
            string sqlQuery;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;
            // Stays 0 unless a threshold is fetched below; it is passed to CompleteQuery and
            // SaveLastEntityId either way.
            int thresholdValue = 0;

            using (var connect = new Connect())
            {
                connect.Open();

                // Only the id column is always selected; the other columns are appended by flag,
                // and the reading loop tests the same flags, so it only reads columns that were
                // selected.
                sqlQuery = " @SELECT PV.CompanyLabor.CompanyLaborId as CompanyLaborId ";

                if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.EntityRef) == CompanyLaborInfoLevels.EntityRef)
                {
                    // EntityRef adds the CompanyLabor's own columns, its company and its
                    // visibility.
                    sqlQuery += @", PV.CompanyLabor.CompanyId as CompanyId,
                                                PV.CompanyLabor.IsVisible as IsVisible";
                }

                if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.Description) == CompanyLaborInfoLevels.Description)
                {
                    // Description pulls the person's details from PV.Third; the region level 2
                    // code and the country code come from subqueries on location ids, and the city
                    // name from the left-joined PV.City.
                    sqlQuery += @", PV.Third.FirstName as FirstName ,
                                                PV.Third.Name as Name,
                                                PV.Third.UserId as UserId ,
                                                PV.Third.NationalIdentification as NationalIdentification,
                                                PV.Third.Address as Address,
                                                PV.Third.AddressComplement as AddressComplement,
                                                PV.Third.Region as Region,
                                                (SELECT PV.RegionLevel2.Code
                                                    FROM PV.RegionLevel2
                                                    WHERE PV.RegionLevel2.LocationId = PV.Third.RegionLevel2LocationId
                                                ) as RegionLevel2Code,
                                                (SELECT PV_System.Country.Code
                                                    FROM PV_System.Country
                                                    WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId
                                                ) as CountryCode,
                                                PV.City.Name as City,
                                                PV.Third.CityId as CityId,
                                                PV.Third.CityCode as CityCode,

                                                PV.Third.PostalCode as PostalCode,
                                                PV.Third.PostalCodeCityId as PostalCodeCityId,

                                                PV.Third.PostOfficePostalCode as PostOfficePostalCode,
                                                PV.Third.PostOfficePostalCodeCityId as PostOfficePostalCodeCityId,

                                                PV.Third.PostOfficeCity as PostOfficeCity,
                                                PV.Third.PostOfficeCityId as PostOfficeCityId,
                                                
                                                PV.Third.PostOfficeNumber as PostOfficeNumber,
                                                PV.Third.PostOfficeCedex as PostOfficeCedex,
                                                PV.Third.Telephone as Telephone, 
                                                PV.Third.MobilePhone as MobilePhone, 
                                                PV.Third.Fax as Fax, 
                                                PV.Third.EmailAddress as EmailAddress, 
                                                PV.Third.UrlAddress as UrlAddress, 
                                                PV.Third.Comment as Comment,
                                                PV.Third.ImageId as ImageId,
                                                PV.Third.HasAllFarmGroupRights as HasAllFarmGroupRights,
                                                PV.Third.AspectId as AspectId,
                                                PV.Third.Code as Code ";
                }

                // The inner joins to PV.Third and PV.Company, each matched within the same domain,
                // exclude any CompanyLabor lacking its Third row or its company; the outer join to
                // PV.City keeps rows that have no city.
                sqlQuery += @" @FROM PV.CompanyLabor
                                           INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
                                           INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.CompanyLabor.CompanyId AND PV.Company.DomainId = PV.CompanyLabor.DomainId)
                                           LEFT OUTER JOIN PV.City  ON (PV.City.Id = PV.Third.CityId)
                                            @WHERE PV.CompanyLabor.DomainId = @DomainId ";
                // A non-sync read must be narrowed either to one id or to a non-empty company
                // list; otherwise an empty collection is returned before any query runs.
                if (companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
                {
                    if (companyLaborFilter.LoadingLevel == LoadingLevel.EntityRef)
                    {
                        // EntityRef loading targets one labor through @Id, bound further down.
                        sqlQuery += " AND PV.CompanyLabor.CompanyLaborId = @Id";
                    }
                    else if (companyLaborFilter.DefaultFilterSettings.CompanyIds != null)
                    {
                        if (companyLaborFilter.DefaultFilterSettings.CompanyIds.Count > 0)
                        {
                            // Company ids are passed as a table-valued parameter, bound below
                            // under the same name.
                            sqlQuery += " AND PV.Company.CompanyId IN (SELECT id FROM @companyIdList)";
                        }
                        else
                        {
                            // An empty company list cannot match anything, so an empty collection
                            // is returned without querying the database.
                            return new CompanyLaborCollection();
                        }
                    }
                    else
                    {
                        // Without a company list on a load that is not EntityRef, an empty
                        // collection is returned as well.
                        return new CompanyLaborCollection();
                    }

                    // Hidden labors, those with IsVisible 0 such as labors DeleteCompanyLabors
                    // marked as deleted while still in use, are left out only on DefaultList loads
                    // that ask for visible items only.
                    if (companyLaborFilter.LoadingLevel == LoadingLevel.DefaultList &&
                        companyLaborFilter.DefaultFilterSettings != null && companyLaborFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                    {
                        sqlQuery += " AND PV.CompanyLabor.IsVisible = 1 ";
                    }
                }
                else
                {
                    // On sync reads the id list is optional; without it every labor of the domain
                    // is selected.
                    if (companyLaborFilter.SyncFilter.CompanyLaborIds != null && companyLaborFilter.SyncFilter.CompanyLaborIds.Any())
                    {
                        sqlQuery += " AND PV.CompanyLabor.CompanyLaborId IN (SELECT id FROM @companyLaborIds)";
                    }
                }

                sqlQuery += ";";

                try
                {
                    using (sqlCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        // A threshold is read for sync reads and for any read with
                        // RespectThreshold set; it feeds CompleteQuery, caps the rows kept on
                        // non-sync reads and is stored by SaveLastEntityId on sync reads.
                        if ((companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData || ( companyLaborFilter != null && companyLaborFilter.RespectThreshold))
                        {
                            var thresholdBusinessResult = new BusinessResult();
                            thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.SearchSalariedFarmer, connect, thresholdBusinessResult);
                            // The threshold lookup reports into its own result, merged here; a
                            // failure returns null before the query runs.
                            businessResult.Merge(thresholdBusinessResult);

                            if (!businessResult.IsSuccess)
                            {
                                return null;
                            }
                        }

                        // Parameters are bound under the same conditions that added their
                        // placeholders to the text above, so each placeholder gets its parameter.
                        sqlCommand.Parameters.Clear();
                        if (companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
                        {
                            if (companyLaborFilter.LoadingLevel == LoadingLevel.EntityRef)
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@Id", companyLaborFilter.CompanyLaborId));
                            }
                            else if (companyLaborFilter.DefaultFilterSettings.CompanyIds != null && companyLaborFilter.DefaultFilterSettings.CompanyIds.Count > 0)
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@companyIdList", companyLaborFilter.DefaultFilterSettings.CompanyIds));
                            }
                        }
                        else if (companyLaborFilter.SyncFilter.CompanyLaborIds != null && companyLaborFilter.SyncFilter.CompanyLaborIds.Any())
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@companyLaborIds", companyLaborFilter.SyncFilter.CompanyLaborIds));
                        }
                        // DomainId is bound for every query, since the WHERE clause always filters
                        // on it.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // CompleteQuery receives the table, its key column and the threshold after
                        // all parameters are bound and before the command executes.
                        SqlQueryService.CompleteQuery(sqlCommand, "PV.CompanyLabor", "CompanyLaborId", thresholdValue);

                        using (sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            companyLaborCollection = new CompanyLaborCollection();
                            while (sqlDataReader.Read())
                            {
                                // Sync reads keep every row. Other reads keep every row when
                                // RespectThreshold is off; when it is on, a row is kept while the
                                // collection holds no more than thresholdValue items.
                                if ((companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData &&
                                    ( companyLaborFilter != null && !companyLaborFilter.RespectThreshold || companyLaborCollection.Count <= thresholdValue))
                                    || (companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData)
                                {
                                    currentCompanyLabor = new CompanyLabor();
                                    // The id is read through SyncSqlQueryService rather than
                                    // straight from the reader.
                                    currentCompanyLabor.Id = SyncSqlQueryService.GetEntityId<Guid>(sqlDataReader, "CompanyLaborId");

                                    // For DeleteEntity the entity carries only its id, with
                                    // Description and ThirdDescription left as the constructor set
                                    // them.
                                    if (syncActionNeeded != SyncAction.DeleteEntity)
                                    {
                                        if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.EntityRef) == CompanyLaborInfoLevels.EntityRef)
                                        {
                                            currentCompanyLabor.Description.CompanyId = sqlDataReader.GetGuidFromDataReader("CompanyId");
                                            currentCompanyLabor.Description.IsVisible = sqlDataReader.GetSmallIntFromDataReader("IsVisible");
                                        }
                                        else
                                        {
                                            // Without the EntityRef flag these columns were not
                                            // selected, so Description is set to null rather than
                                            // left with default values.
                                            currentCompanyLabor.Description = null;
                                        }

                                        if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.Description) == CompanyLaborInfoLevels.Description)
                                        {
                                            currentCompanyLabor.ThirdDescription.FirstName = sqlDataReader.GetStringFromDataReader("FirstName");
                                            currentCompanyLabor.ThirdDescription.Name = sqlDataReader.GetStringFromDataReader("Name");
                                            currentCompanyLabor.ThirdDescription.UserId = sqlDataReader.GetNullableGuidFromDataReader("UserId");
                                            currentCompanyLabor.ThirdDescription.Telephone = sqlDataReader.GetStringFromDataReader("Telephone");
                                            currentCompanyLabor.ThirdDescription.MobilePhone = sqlDataReader.GetStringFromDataReader("MobilePhone");
                                            currentCompanyLabor.ThirdDescription.Fax = sqlDataReader.GetStringFromDataReader("Fax");
                                            currentCompanyLabor.ThirdDescription.Email = sqlDataReader.GetStringFromDataReader("EmailAddress");
                                            currentCompanyLabor.ThirdDescription.UrlAddress = sqlDataReader.GetStringFromDataReader("UrlAddress");
                                            currentCompanyLabor.ThirdDescription.Comment = sqlDataReader.GetStringFromDataReader("Comment");
                                            currentCompanyLabor.ThirdDescription.ImageId = sqlDataReader.GetNullableGuidFromDataReader("ImageId");
                                            currentCompanyLabor.ThirdDescription.HasAllFarmGroupRights = sqlDataReader.GetSmallIntFromDataReader("HasAllFarmGroupRights");
                                            // Code stays a string here; AddCompanyLabors derives
                                            // new codes from the highest numeric one.
                                            currentCompanyLabor.ThirdDescription.Code = sqlDataReader.GetStringFromDataReader("Code");

                                            // Only the aspect id is known at this point, so the
                                            // entity gets a placeholder Aspect holding that id;
                                            // LoadAspects swaps in the full aspect on sync reads
                                            // that request it.
                                            var aspectId = sqlDataReader.GetGuidFromDataReader("AspectId");
                                            if (!GuidHelper.IsNullOrEmpty(aspectId))
                                            {
                                                currentCompanyLabor.ThirdDescription.Aspect = new Aspect { Id = aspectId };
                                            }

                                            currentCompanyLabor.ThirdDescription.PostalAddress.Address = sqlDataReader.GetStringFromDataReader("Address");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.AddressComplement = sqlDataReader.GetStringFromDataReader("AddressComplement");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.Region = sqlDataReader.GetStringFromDataReader("Region");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.RegionCode = sqlDataReader.GetStringFromDataReader("RegionLevel2Code");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.CountryCodeISO = sqlDataReader.GetStringFromDataReader("CountryCode");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.City = sqlDataReader.GetStringFromDataReader("City");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.CityCode = sqlDataReader.GetStringFromDataReader("CityCode");
                                            // These nullable Guid columns are turned into strings;
                                            // an absent id becomes an empty string, since
                                            // Nullable<Guid>.ToString returns one when there is no
                                            // value.
                                            currentCompanyLabor.ThirdDescription.PostalAddress.CityId = sqlDataReader.GetNullableGuidFromDataReader("CityId").ToString();
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostalCodeCityId = sqlDataReader.GetNullableGuidFromDataReader("PostalCodeCityId").ToString();
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostalCode = sqlDataReader.GetStringFromDataReader("PostalCode");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficeNumber = sqlDataReader.GetStringFromDataReader("PostOfficeNumber");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficePostalCode = sqlDataReader.GetStringFromDataReader("PostOfficePostalCode");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficeCity = sqlDataReader.GetStringFromDataReader("PostOfficeCity");
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficeCityId = sqlDataReader.GetNullableGuidFromDataReader("PostOfficeCityId").ToString();
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = sqlDataReader.GetNullableGuidFromDataReader("PostOfficePostalCodeCityId").ToString();
                                            currentCompanyLabor.ThirdDescription.PostalAddress.PostOfficeCedex = sqlDataReader.GetStringFromDataReader("PostOfficeCedex");
                                        }
                                        else
                                        {
                                            // Without the Description flag the Third columns were
                                            // not selected, so ThirdDescription is null.
                                            currentCompanyLabor.ThirdDescription = null;
                                        }

                                        if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.AttachedUser) == CompanyLaborInfoLevels.AttachedUser)
                                        {
                                            // The attached user is fetched by a separate call for
                                            // each row, reporting into the caller's
                                            // businessResult.
                                            currentCompanyLabor.AttachedUser = LoadUser(UserInfoLevels.Description, currentCompanyLabor.Id, DirectoryKind.UserRole, businessResult);
                                        }

                                        // Any violation from LoadUser ends the load with null,
                                        // discarding the rows already read.
                                        if (businessResult.HasViolations())
                                        {
                                            return null;
                                        }

                                        if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.FarmGroupRights) == CompanyLaborInfoLevels.FarmGroupRights)
                                        {
                                            // Farm group rights are likewise loaded by a separate
                                            // call for each row, and a violation ends the load
                                            // with null.
                                            currentCompanyLabor.FarmGroupRights = LoadThirdFarmGroupRights(currentCompanyLabor.Id, businessResult);
                                        }

                                        if (businessResult.HasViolations())
                                        {
                                            return null;
                                        }
                                    }

                                    companyLaborCollection.Add(currentCompanyLabor);
                                }
                                else if (companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
                                {
                                    // Once the cap is passed on a non-sync read, the collection is
                                    // dropped and an Info-level HasTooManyItems violation is added
                                    // to businessResult.
                                    companyLaborCollection = null;
                                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Info);
                                }
                            }

                            if (companyLaborFilter.FilterInfoLevels == FilterInfoLevels.SynchronizationData)
                            {
                                // After the rows are read, the sync service stores the last entity
                                // id of this batch together with the threshold.
                                SyncSqlQueryService.SaveLastEntityId(companyLaborCollection, item => item.Id, thresholdValue);
                            }
                        }

                        // Full aspects are loaded only for sync reads that set LoadAspect and
                        // returned at least one labor; other reads keep the id-only placeholders.
                        if (companyLaborFilter.FilterInfoLevels == FilterInfoLevels.SynchronizationData && companyLaborFilter.SyncFilter.LoadAspect
                            && companyLaborCollection != null && companyLaborCollection.Any())
                        {
                            LoadAspects(businessResult, companyLaborCollection, connect);
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // SQL errors are analysed without an entity and end the load with null.
                    new SqlDataExceptionHandlerCompanyLabor().Analyze(sqlException, businessResult);
                    return null;
                }
            }

            // Null on any failure path; otherwise a collection, possibly empty.
            return companyLaborCollection;
        }

        /// <summary>
        /// Charge les aspects des salariés
        /// </summary>
        /// <param name="businessResult">Resultat des données</param>
        /// <param name="companyLabors">Collection de salariés</param>
        /// <param name="connect">Connexion actuelle à la base de donnée</param>
        private static void LoadAspects(BusinessResult businessResult, CompanyLaborCollection companyLabors, Connect connect)
        {
            // Gathers the placeholder aspect ids set while reading rows; repeated ids are passed
            // on as they are.
            var aspectsIdToLoad = companyLabors.Where(item => item.ThirdDescription.Aspect != null && item.ThirdDescription.Aspect.Id != Guid.Empty)
                .Select(item => item.ThirdDescription.Aspect.Id).ToList();

            if (aspectsIdToLoad != null && aspectsIdToLoad.Any())
            {
                BusinessResult aspectBusinessResult = new BusinessResult();
                // Aspects are loaded on the caller's open connection, with their own result merged
                // into businessResult.
                AspectCollection aspectCollection = new AspectDalService().LoadAspects(connect, aspectsIdToLoad, aspectBusinessResult);
                businessResult.Merge(aspectBusinessResult);

                // Replacement happens only when businessResult holds no violation, including ones
                // recorded before this call.
                if (!businessResult.HasViolations() && aspectCollection != null && aspectCollection.Any())
                {
                    foreach (var item in companyLabors)
                    {
                        if (item.ThirdDescription.Aspect != null && item.ThirdDescription.Aspect.Id != Guid.Empty)
                        {
                            // Each labor gets the loaded aspect matching its id; a labor whose
                            // aspect was not returned keeps its id-only placeholder.
                            var aspect = aspectCollection.FirstOrDefault(asp => asp.Id == item.ThirdDescription.Aspect.Id);

                            if (aspect != null)
                            {
                                item.ThirdDescription.Aspect = aspect;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to update company labors (without CompanyLabor alert concept to update).
        /// </summary>
        /// <param name="companyLaborFilter">User needs to remember a filter in order to be able to read a company labor depending on the filter options selected.</param>
        /// <param name="companyLabors">Company labors to update.</param>
        /// <param name="businessResult">Returns business result.</param>
        public static void UpdateCompanyLabors(CompanyLaborFilter companyLaborFilter, CompanyLaborCollection companyLabors, BusinessResult businessResult)
        {
            // All three arguments are checked before a transaction or connection is opened.
            ParameterHelper.CheckNullParameter(companyLabors, "companyLabors");
            ParameterHelper.CheckNullParameter(companyLaborFilter, "companyLaborFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            SyncSqlQueryService.CheckSyncNullParameter((companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData);

            // As in AddCompanyLabors, the Third updates and the CompanyLabor updates share one new
            // transaction, committed only when no violation was recorded.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    var newCompanyLabors = companyLabors.Where(item => item != null);

                    string updateSqlQuery = @"UPDATE PV.CompanyLabor SET
                                                PV.CompanyLabor.CompanyId = @CompanyId,
                                                PV.CompanyLabor.IsVisible = @IsVisible
                                                WHERE PV.CompanyLabor.CompanyLaborId = @Id
                                                AND PV.CompanyLabor.DomainId = @DomainId;";

                    // Third levels come from the filter's Description, AttachedUser and
                    // FarmGroupRights flags; EntityRef is handled by the CompanyLabor update
                    // below.
                    ThirdInfoLevels thirdInfoLevels = SetUpdateCompanyLaborsThirdInfoLevels(companyLaborFilter);

                    foreach (CompanyLabor companyLabor in newCompanyLabors)
                    {
                        // With no Third level requested there is nothing to update on the Third
                        // row, so LockThird is called on the id instead.
                        if (thirdInfoLevels != default(ThirdInfoLevels))
                        {
                            UpdateThird(companyLabor, thirdInfoLevels, connect, businessResult);
                        }
                        else
                        {
                            LockThird(companyLabor.Id, connect, businessResult);
                        }

                        // The first unsuccessful item stops this loop, and the HasViolations check
                        // then skips the whole second pass.
                        if (!businessResult.IsSuccess)
                        {
                            break;
                        }
                    }

                    // Unlike the add path, this loop carries on past recorded violations; only a
                    // SQL exception stops it.
                    if (!businessResult.HasViolations())
                    {
                        foreach (CompanyLabor companyLabor in newCompanyLabors)
                        {
                            try
                            {
                                // The CompanyLabor row is rewritten only with the EntityRef flag,
                                // since CompanyId and IsVisible are taken from Description.
                                if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.EntityRef) == CompanyLaborInfoLevels.EntityRef)
                                {
                                    using (var sqlCommand = connect.CreateSqlCommand(updateSqlQuery))
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", companyLabor.Id));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyLabor.Description.CompanyId));
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)companyLabor.Description.IsVisible));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                        // Zero rows affected means no CompanyLabor with this id
                                        // exists in the current domain; this is recorded as an
                                        // Info-level NotExistError on that entity rather than
                                        // thrown, and it also prevents the commit.
                                        if (sqlCommand.ExecuteNonQuery() == 0)
                                        {
                                            businessResult.EntitiesRef[companyLabor].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Info, "Common.Message.ErrorEntityNotExist");
                                        }
                                    }
                                }
                                else
                                {
                                    // Without EntityRef the row is left unchanged, and
                                    // LockRecordWithSyncContext is called on it with the sync
                                    // concept and its key column.
                                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.CompanyLabor", new List<TableKeyColumn>
                                        { new TableKeyColumn { Name = "CompanyLaborId", Value = companyLabor.Id.ToString() } }, connect, businessResult);
                                }

                                // Default filter setup runs only for labors carrying an attached
                                // user, and not when FilterInfoLevels is exactly
                                // SynchronizationData; it receives the Third levels built above.
                                if (companyLabor.AttachedUser != null && companyLaborFilter.FilterInfoLevels != FilterInfoLevels.SynchronizationData)
                                {
                                    InitializeDefaultFilter(companyLabor, thirdInfoLevels, connect, businessResult);
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The exception is analysed against the failing labor, and the
                                // remaining labors are not processed.
                                new SqlDataExceptionHandlerCompanyLabor().Analyze(sqlException, companyLabor, businessResult);
                                break;
                            }
                        }
                    }
                }

                // Without Complete, both the Third and the CompanyLabor changes are rolled back.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Method to set up Third informations level to update through CompanyLabor.
        /// </summary>
        /// <param name="companyLaborFilter">User needs to remember a filter in order to be able to read a company labor depending on the filter options selected.</param>
        /// <returns>Third informations level set-up for CompanyLabor updates.</returns>
        private static ThirdInfoLevels SetUpdateCompanyLaborsThirdInfoLevels(CompanyLaborFilter companyLaborFilter)
        {
            // Starts with no flag set, the same value as default(ThirdInfoLevels), which
            // UpdateCompanyLabors compares against.
            var thirdInfoLevels = new ThirdInfoLevels();

            // Each CompanyLabor level maps to the ThirdInfoLevels flag of the same name; EntityRef
            // has no counterpart. Example: Description with EntityRef gives
            // ThirdInfoLevels.Description alone.
            if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.Description) == CompanyLaborInfoLevels.Description)
            {
                thirdInfoLevels |= ThirdInfoLevels.Description;
            }

            if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.AttachedUser) == CompanyLaborInfoLevels.AttachedUser)
            {
                thirdInfoLevels |= ThirdInfoLevels.AttachedUser;
            }

            if ((companyLaborFilter.CompanyLaborInfoLevels & CompanyLaborInfoLevels.FarmGroupRights) == CompanyLaborInfoLevels.FarmGroupRights)
            {
                thirdInfoLevels |= ThirdInfoLevels.FarmGroupRights;
            }

            return thirdInfoLevels;
        }

        /// <summary>
        /// Method to delete company labors (without CompanyLabor alert to convert).
        /// </summary>
        /// <param name="companyLaborFilter">User needs to remember a filter in order to be able to read company labors depending on the filter options selected.</param>
        /// <param name="companyLaborIds">Ids of the deleted CompanyLabors.</param>
        /// <param name="deleteScope">Specifies the type of deletion to execute (moving the element to the recycle bin or its definitive deletion).</param>
        /// <param name="businessResult">Returns business result.</param>
        public void DeleteCompanyLabors(CompanyLaborFilter companyLaborFilter, List<Guid> companyLaborIds, DeleteScope deleteScope, BusinessResult businessResult)
        {
            // All four arguments are checked before a transaction or connection is opened.
            ParameterHelper.CheckNullParameter(companyLaborIds, "companyLaborIds");
            ParameterHelper.CheckNullParameter(deleteScope, "deleteScope");
            ParameterHelper.CheckNullParameter(companyLaborFilter, "companyLaborFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            SyncSqlQueryService.CheckSyncNullParameter((companyLaborFilter.FilterInfoLevels & FilterInfoLevels.SynchronizationData) == FilterInfoLevels.SynchronizationData);

            // An empty id list returns before any transaction is opened.
            if (companyLaborIds.Count == 0)
            {
                return;
            }

            // Used ids stay in the database but are hidden; unused ids are deleted in a second
            // transaction. Both lists stay empty if the first phase fails before filling them.
            var usedCompanyLaborIds = new List<Guid>();
            var unusedCompanyLaborIds = new List<Guid>();
            string sqlQuery;
            SqlCommand sqlCommand;
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    try
                    {
                        // MarkedAsDeleted splits the ids into labors still in use, which are only
                        // hidden, and unused ones, which are deleted. Example: with ids A, B and C
                        // and B in use, B gets IsVisible 0 while A and C go on to the second
                        // phase.
                        if (deleteScope == DeleteScope.MarkedAsDeleted)
                        {
                            // The usage check runs on the same connection, inside the first
                            // transaction, and reports into the caller's businessResult.
                            usedCompanyLaborIds = new CompanyLaborRuleService().CheckCompanyLaborUsed(companyLaborIds, connect, businessResult);

                            if (usedCompanyLaborIds != null && usedCompanyLaborIds.Count > 0)
                            {
                                sqlQuery = @"UPDATE PV.CompanyLabor
                                                                SET IsVisible = 0
                                                                WHERE CompanyLaborId IN (SELECT id FROM @usedCompanyLaborIds)
                                                                AND DomainId = @DomainId;";

                                using (sqlCommand = connect.CreateSqlCommand(sqlQuery))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedCompanyLaborIds", usedCompanyLaborIds));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    sqlCommand.ExecuteNonQuery();
                                }
                            }

                            // Except also removes duplicate ids from the list passed on for
                            // deletion.
                            unusedCompanyLaborIds = companyLaborIds.Except(usedCompanyLaborIds).ToList();
                        }
                        else if (deleteScope == DeleteScope.EntireDeletion)
                        {
                            // EntireDeletion sends every id to deletion, in use or not; any other
                            // DeleteScope leaves the unused list empty, so nothing is deleted.
                            unusedCompanyLaborIds = companyLaborIds;
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // A SQL error here always arises before the unused list is filled, so the
                        // second phase is skipped.
                        new SqlDataExceptionHandlerCompanyLabor().Analyze(sqlException, businessResult);
                    }
                }

                // The first transaction commits when UsingError violations are the only ones, so
                // hiding labors still in use survives those violations.
                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null
                            && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                {
                    transactionScope.Complete();
                }
            }

            // Deletion runs in a second, separate transaction after the first has ended;
            // violations accumulate in the same businessResult, so any non-UsingError violation
            // from the first phase also blocks this commit.
            if (unusedCompanyLaborIds != null && unusedCompanyLaborIds.Count > 0)
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            // Désélectionner les salariés qui ont une empreinte de décideur pour les impressions
                            var checkImpressionsBusinessResult = new WorkSheetPrintingSettingsDalService().DeleteIfDecisionMakerAssociated(unusedCompanyLaborIds, connect);
                            // The printing-settings cleanup runs first, on the same connection and
                            // transaction, and its result is merged into the caller's.
                            businessResult.Merge(checkImpressionsBusinessResult);

                            // CompanyLabor rows are deleted before their Third rows, the reverse
                            // of the order used when adding.
                            sqlQuery = @"DELETE CompanyLabor 
                            FROM PV.CompanyLabor 
                            WHERE PV.CompanyLabor.CompanyLaborId IN (SELECT id FROM @unusedCompanyLaborIds)
                            AND PV.CompanyLabor.DomainId = @DomainId;";

                            // The command is created and its parameters bound before the using
                            // block, which still disposes it once it has executed.
                            sqlCommand = connect.CreateSqlCommand(sqlQuery);
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedCompanyLaborIds", unusedCompanyLaborIds));
                            // The sync concept is attached so that the removal of these rows
                            // carries the sync context.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                            using (sqlCommand)
                            {
                                sqlCommand.ExecuteNonQuery();
                            }

                            var deleteThirdBusinessResult = new BusinessResult();
                            // DeleteThirds reports into its own result, merged into the caller's
                            // so its violations decide the commit below.
                            DeleteThirds(unusedCompanyLaborIds, connect, deleteThirdBusinessResult);

                            businessResult.Merge(deleteThirdBusinessResult);
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandlerCompanyLabor().Analyze(sqlException, businessResult);
                        }
                    }

                    // The same rule as the first phase applies: commit only when UsingError
                    // violations are the only ones recorded.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null
                                && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        #endregion
    }
}
