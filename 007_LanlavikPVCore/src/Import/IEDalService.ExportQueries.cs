/*
 * Runs the domain-scoped SQL behind import and export. It reads third records and their address
 * data, writes a farm's PACIdentification value, lists company labor ids, and checks whether a
 * validating record exists for a farm, harvest year and fertilizing entry. It also maps plots to
 * fertilization plots and cadastral plots, deletes IE associations, and drives the saving of
 * import parameters. Every statement filters on @DomainId, so rows from other domains are never
 * read or changed. Database errors are recorded in the returned BusinessResult rather than thrown:
 * either a catch of SqlException or a DataAccessSession built with an error handler does this. The
 * session methods call Complete only when the result is still a success. SaveImportsParameters
 * chains other save methods of this partial class over one shared local connection.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Third;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.ServiceModel;
using System.Transactions;
using System.Linq.Expressions;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// DAL class IE service
    /// </summary>
    public partial class IEDalService
    {
        /// <summary>
        /// Gets the third export.
        /// </summary>
        /// <param name="thirdIds">The third ids.</param>
        /// <returns>Business result</returns>
        public static BusinessResult<ThirdCollection> GetThirds(List<Guid> thirdIds)
        {
            // The result starts with no value. The catch below sets it back to null, so callers
            // must check success before using Value.
            BusinessResult<ThirdCollection> result = new BusinessResult<ThirdCollection>();
            ThirdCollection returnedValue = new ThirdCollection();

            // RequiresNew runs the read in a scope of its own, apart from any ambient transaction
            // the caller holds.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // The region and country codes come from correlated subqueries, so each yields
                    // NULL when no matching row exists. The LEFT OUTER JOIN on City keeps thirds
                    // that have no city, with a NULL City column. Ids that are missing or belong
                    // to another domain simply produce no row, so the collection can be shorter
                    // than thirdIds. Duplicate ids still give one row each, because they only feed
                    // an IN list. There is no ORDER BY, so rows come back in no guaranteed order.
                    string selectTiers = @" SELECT PV.Third.Id,
                                PV.Third.FirstName as FirstName, 
                                PV.Third.Name as Name,
                                PV.Third.Code as Code,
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
                                PV.Third.Comment as Comment
                            FROM PV.Third 
                            LEFT OUTER JOIN PV.City  ON PV.City.Id = PV.Third.CityId
                            WHERE PV.Third.Id IN (SELECT Id FROM @Ids)
                            AND PV.Third.DomainId = @DomainId"; ;

                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(selectTiers))
                        {

                            command.Parameters.Clear();
                            // The id list goes in as a table-valued parameter that the query reads
                            // through SELECT Id FROM @Ids, so its length does not change the SQL
                            // text.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", thirdIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    Lanlavik.PV.Common.Third.Third clientThird = new Lanlavik.PV.Common.Third.Third();
                                    // Each row becomes one Third object. Scalar columns go to
                                    // ThirdDescription and address columns go to its
                                    // PostalAddress, matched by the column aliases in the query
                                    // above.
                                    clientThird.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    clientThird.ThirdDescription.FirstName = SqlQueryService.GetStringFromDataReader(dataReader, "FirstName");
                                    clientThird.ThirdDescription.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                    clientThird.ThirdDescription.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                    clientThird.ThirdDescription.NationalIdentification = SqlQueryService.GetStringFromDataReader(dataReader, "NationalIdentification");
                                    clientThird.ThirdDescription.Telephone = SqlQueryService.GetStringFromDataReader(dataReader, "Telephone");
                                    clientThird.ThirdDescription.MobilePhone = SqlQueryService.GetStringFromDataReader(dataReader, "MobilePhone");
                                    clientThird.ThirdDescription.Fax = SqlQueryService.GetStringFromDataReader(dataReader, "Fax");
                                    clientThird.ThirdDescription.Email = SqlQueryService.GetStringFromDataReader(dataReader, "EmailAddress");
                                    clientThird.ThirdDescription.UrlAddress = SqlQueryService.GetStringFromDataReader(dataReader, "UrlAddress");
                                    clientThird.ThirdDescription.Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");
                                    clientThird.ThirdDescription.PostalAddress.Address = SqlQueryService.GetStringFromDataReader(dataReader, "Address");
                                    clientThird.ThirdDescription.PostalAddress.AddressComplement = SqlQueryService.GetStringFromDataReader(dataReader, "AddressComplement");
                                    clientThird.ThirdDescription.PostalAddress.Region = SqlQueryService.GetStringFromDataReader(dataReader, "Region");
                                    clientThird.ThirdDescription.PostalAddress.RegionCode = SqlQueryService.GetStringFromDataReader(dataReader, "RegionLevel2Code");
                                    clientThird.ThirdDescription.PostalAddress.CountryCodeISO = SqlQueryService.GetStringFromDataReader(dataReader, "CountryCode");
                                    clientThird.ThirdDescription.PostalAddress.City = SqlQueryService.GetStringFromDataReader(dataReader, "City");
                                    clientThird.ThirdDescription.PostalAddress.CityCode = SqlQueryService.GetStringFromDataReader(dataReader, "CityCode");
                                    // The city-related ids are nullable GUIDs turned into strings.
                                    // A NULL column gives an empty string through
                                    // Nullable<Guid>.ToString(); otherwise the GUID is written in
                                    // its standard hyphenated form.
                                    clientThird.ThirdDescription.PostalAddress.CityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CityId").ToString();
                                    clientThird.ThirdDescription.PostalAddress.PostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostalCodeCityId").ToString();
                                    clientThird.ThirdDescription.PostalAddress.PostalCode = SqlQueryService.GetStringFromDataReader(dataReader, "PostalCode");
                                    clientThird.ThirdDescription.PostalAddress.PostOfficeNumber = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeNumber");
                                    clientThird.ThirdDescription.PostalAddress.PostOfficePostalCode = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficePostalCode");
                                    clientThird.ThirdDescription.PostalAddress.PostOfficeCity = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeCity");
                                    clientThird.ThirdDescription.PostalAddress.PostOfficeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostOfficeCityId").ToString();
                                    clientThird.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostOfficePostalCodeCityId").ToString();
                                    clientThird.ThirdDescription.PostalAddress.PostOfficeCedex = SqlQueryService.GetStringFromDataReader(dataReader, "PostOfficeCedex");
                                    returnedValue.Add(clientThird);
                                }
                                // The value is set after the loop, so a query that matches nothing
                                // yields an empty collection rather than null.
                                result.Value = returnedValue;
                            }


                        }
                    }
                    catch (SqlException ex)
                    {
                        // The handler turns the SqlException into errors on result. Value is
                        // cleared so a partly filled collection is never returned as if complete.
                        // Exceptions of other types are not caught here and propagate to the
                        // caller.
                        new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Lanlavik.PV.Common.Third.Third>().Analyze(ex, result);
                        result.Value = null;
                        return result;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Updates the farm pacage.
        /// </summary>
        /// <param name="farmInfos">The farm infos.</param>
        /// <returns>Business result</returns>
        public static BusinessResult UpdateFarmPacage(List<FarmInfoExport> farmInfos)
        {
            // One scope and one open connection serve every update in the list. Each farm's
            // outcome adds to the same result.
            BusinessResult result = new BusinessResult();
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    foreach (FarmInfoExport farmInfoExport in farmInfos)
                    {
                        // Null entries and entries with an empty Id are skipped silently, without
                        // adding an error.
                        if (farmInfoExport != null && !farmInfoExport.Id.IsNullOrEmpty())
                        {
                            // The update matches the farm by FarmId within the current domain
                            // only, so a farm from another domain counts as not found.
                            string updateFarmPacage = @"UPDATE PV.Farm
                                                     SET PV.Farm.PACIdentification = @Pacage
                                                     WHERE PV.Farm.FarmId = @FarmId
                                                       AND PV.Farm.DomainId = @DomainId
                                                    ";

                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(updateFarmPacage))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Pacage", farmInfoExport.Pacage, false));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmInfoExport.Id));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Zero affected rows means no farm with that id exists in this
                                    // domain. An error is recorded against the Pacage member, and
                                    // the loop continues with the remaining farms.
                                    if (command.ExecuteNonQuery() == 0)
                                    {
                                        result.AddError(() => farmInfoExport.Pacage, BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorEntityNotExist");
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                // A SQL error stops the loop. Because it only breaks,
                                // scope.Complete below still runs, so updates executed before the
                                // failure are kept. If any other exception escapes, the scope is
                                // disposed without Complete.
                                new SqlDataExceptionHandler<FarmInfoExport>().Analyze(ex, result);
                                break;
                            }
                        }
                    }
                    scope.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the company labor ids.
        /// </summary>
        /// <param name="companyLaborCount">The company labor count.</param>
        /// <returns>Business result</returns>
        public static BusinessResult<List<Guid>> GetCompanyLaborIds(out int companyLaborCount)
        {
            // The out count is set to zero first, so it holds a defined value on every return
            // path.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            companyLaborCount = 0;
            List<Guid> thirdIds;


            // Admin status decides below whether the list covers the whole domain or only related
            // companies.
            bool isAdmin = PVContextService.GetCurrentUserIsAdmin(null, result);

            // The INNER JOIN keeps only company labor rows that also have a third row in the same
            // domain.
            const string selectQueryRead = @"  SELECT PV.CompanyLabor.CompanyLaborId
                                FROM PV.CompanyLabor
                                INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
                                WHERE PV.CompanyLabor.DomainId = @DomainId";
            using (var dataAccess = new DataAccessSession<Lanlavik.PV.Core.Third.CompanyLabor.SqlDataExceptionHandlerCompanyLabor>(null, result))
            {
                string selectQuery = selectQueryRead;
                if (!isAdmin)
                {
                    // Non-admins see only company labor rows whose company is linked to the
                    // current user's company labor id, or whose company has CompanyKindId 2. The
                    // appended text adds a closing semicolon to the statement.
                    selectQuery += " AND PV.CompanyLabor.CompanyId IN (SELECT CompanyLabor.CompanyId \r\n                                        FROM PV.CompanyLabor\r\n                                        INNER JOIN PV.Company on PV.Company.CompanyId = CompanyLabor.CompanyId \r\n                                        WHERE PV.CompanyLabor.CompanyLaborId = @CompanyLaborId or CompanyKindId = 2) ;";
                }

                using (var command = dataAccess.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // The current third id is bound in every case. For admins the query text has
                    // no @CompanyLaborId, so the value goes unused.
                    Guid currentCompanyLaborId = PVContextService.GetCurrentThird(null, result);
                    command.SetParam("@CompanyLaborId", currentCompanyLaborId);
                    using (var dataReader = command.ExecuteReader())
                    {
                        thirdIds = new List<Guid>();
                        while (dataReader.Read())
                        {
                            thirdIds.Add(dataReader.GetGuidValue("CompanyLaborId"));
                            // The counter grows once per row, so companyLaborCount always equals
                            // thirdIds.Count when reading completes.
                            companyLaborCount++;
                        }
                        result.Value = thirdIds;
                    }
                }
                // The session is completed only when no error was recorded; otherwise its work is
                // left uncompleted.
                if (result.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            return result;
        }
        /// <summary>
        /// Determines whether [has validate command] [the specified farm id].
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <param name="oADFertilizingId">The o a d fertilizing id.</param>
        /// <param name="harvestYearId">The harvest year id.</param>
        /// <param name="isExportSummaryOAD">if set to <c>true</c> [is export summary o a d].</param>
        /// <returns>Business result</returns>
        public static BusinessResult<bool> HasValidateCommand(Guid farmId, Guid oADFertilizingId, Guid harvestYearId, bool isExportSummaryOAD)
        {
            // The result's Value is true only when the query returns exactly 1.
            BusinessResult<bool> result = new BusinessResult<bool>();
            bool returnValue;


            string selectQueryRead;
            // The flag picks the table to probe. For the summary export, the path runs through
            // FertiPlot to FertiPlotOAD, with the harvest year taken from FertiPlot. Otherwise it
            // probes OADValidating directly by farm, fertilizing entry and harvest year.
            if (isExportSummaryOAD)
            {
                // Both queries use IF EXISTS to return a single scalar: 1 when at least one
                // matching row exists, 0 otherwise.
                selectQueryRead = @"IF EXISTS   (SELECT PV.Farm.FarmId 
                                    FROM PV.Farm	
                                            INNER JOIN PV.Third  ON PV.Third.Id = @FarmId
                                            INNER JOIN PV.FertiPlot  ON PV.FertiPlot.FarmId = PV.Third.Id
											INNER JOIN PV.FertiPlotOAD ON PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId
                                    WHERE PV.FertiPlotOAD.DomainId = @DomainId 
                                        AND PV.FertiPlotOAD.OADFertilizingId = @OADFertilizingId
                                        AND PV.FertiPlot.HarvestYearId = @HarvestYearId)
                                            SELECT 1 
                                                ELSE
                                            SELECT 0 ";
            }
            else
            {
                selectQueryRead = @"  IF EXISTS   (SELECT PV.Farm.FarmId 
                                    FROM PV.Farm	
                                            INNER JOIN PV.Third  On PV.Third.Id = @FarmId
                                            INNER JOIN PV.OADValidating  On (PV.OADValidating.FarmId = PV.Third.Id)
                                    WHERE PV.OADValidating.DomainId = @DomainId 
                                        AND PV.OADValidating.OADFertilizingId = @OADFertilizingId
                                        AND PV.OADValidating.HarvestYearId = @HarvestYearId)
                                            SELECT 1 
                                                ELSE
                                            SELECT 0 ";
            }
            using (var dataAccess = new DataAccessSession<Lanlavik.PV.Core.Third.Farm.SqlDataExceptionHandlerFarm>(null, result))
            {
                string selectQuery = selectQueryRead;

                using (var command = dataAccess.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@FarmId", farmId);
                    command.SetParam("@OADFertilizingId", oADFertilizingId);
                    command.SetParam("@HarvestYearId", harvestYearId);

                    // GetValueOrDefault turns a missing scalar into 0, which gives false. For
                    // example, a returned 1 gives true, and 0 or no value gives false.
                    returnValue = (command.ExecuteScalar().CommandResultAsInt.GetValueOrDefault() == 1);
                    result.Value = returnValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the fertilization plot ids keyed by plot id.
        /// </summary>
        /// <param name="ids">L'ids.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>
        /// Business result
        /// </returns>
        public static BusinessResult<Dictionary<Guid, Guid>> GetFertiPlotIds(List<Guid> ids, ConnectBase connect)
        {

            // The id list is checked before the query is built.
            ParameterHelper.CheckNullParameter(ids, "ids");
            Dictionary<Guid, Guid> fertiPlotPlotIds = null;


            BusinessResult<Dictionary<Guid, Guid>> result = new BusinessResult<Dictionary<Guid, Guid>>();

            string selectQuery = @"  SELECT PV.FertiPlot.Id ,PV.FertiPlot.PlotId
                            FROM PV.FertiPlot
                            WHERE PV.FertiPlot.DomainId = @DomainId
                            AND PV.FertiPlot.PlotId IN (SELECT Id FROM @PlotIds);";
            // Passing the caller's ConnectBase lets this read run on the caller's connection.
            using (var dataAccess = new DataAccessSession<Lanlavik.PV.Engine.Fertilizing.SqlDataExceptionHandlerFertiPlot>(connect, result))
            {
                using (var command = dataAccess.CreateSqlCommand(selectQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));
                    DataAccessReaderResult dataReader;
                    using (dataReader = command.ExecuteReader())
                    {
                        // The dictionary is created only once the reader opens, so it stays null
                        // if execution never reaches this point.
                        fertiPlotPlotIds = new Dictionary<Guid, Guid>();
                        while (dataReader.Read())
                        {
                            Guid id = dataReader.GetGuidValue("Id");
                            // The key is the PlotId and the value is the FertiPlot Id. If two
                            // FertiPlot rows in the domain share a PlotId, Dictionary.Add throws
                            // an ArgumentException for the duplicate key.
                            fertiPlotPlotIds.Add(dataReader.GetGuidValue("PlotId"), id);
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            // Value is assigned whether or not result is a success. It is null only when reading
            // never started.
            result.Value = fertiPlotPlotIds;
            return result;
        }
        /// <summary>
        /// Gets the cadastral plot ids.
        /// </summary>
        /// <param name="selectedIds">The selected ids.</param>
        /// <returns>Business result</returns>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> GetCadastralPlotIds(List<Guid> selectedIds)
        {
            Dictionary<Guid, List<Guid>> clientCadastralPlotIds = null;

            BusinessResult<Dictionary<Guid, List<Guid>>> result = new BusinessResult<Dictionary<Guid, List<Guid>>>();

            // Reads the link table between plots and cadastral plots for the given plots in the
            // current domain.
            const string selectQueryRead = @"  SELECT PCP.PlotId AS PlotId, PCP.CadastralPlotId AS CadastralPlotId
                            FROM PV.Plot_CadastralPlot AS PCP
                            WHERE PCP.PlotId IN (SELECT Id FROM @PlotIds)
                                    AND PCP.DomainId  = @DomainId ";

            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                using (var command = dataAccess.CreateSqlCommand(selectQueryRead))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedIds));

                    using (var dataReader = command.ExecuteReader())
                    {
                        // Rows are grouped by plot. For example, rows (P1,C1), (P1,C2) and (P2,C3)
                        // give {P1: [C1, C2], P2: [C3]}. Plots with no cadastral link do not
                        // appear as keys at all.
                        clientCadastralPlotIds = new Dictionary<Guid, List<Guid>>();
                        while (dataReader.Read())
                        {
                            if (!clientCadastralPlotIds.ContainsKey(dataReader.GetGuidValue("PlotId")))
                            {
                                clientCadastralPlotIds.Add(dataReader.GetGuidValue("PlotId"), new List<Guid>());
                            }
                            clientCadastralPlotIds[dataReader.GetGuidValue("PlotId")].Add(dataReader.GetGuidValue("CadastralPlotId"));
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            // As in GetFertiPlotIds, Value is set outside the session regardless of success, and
            // it is null only if the reader was never opened.
            result.Value = clientCadastralPlotIds;
            return result;
        }

        /// <summary>
        /// Delete associations according to the IE id
        /// </summary>
        /// <param name="iEId"> IE id in parameter</param>
        /// <param name="connect">in parameter</param>
        public static BusinessResult DeleteAssociationsFromSelectedIE(Guid iEId, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            // Both arguments are checked before any SQL runs. The connection is required because
            // the delete runs on the caller's connection.
            ParameterHelper.CheckNullParameter(iEId, "iEId");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // The batch deletes IEAssociatedItem_Variable rows first, found through their join to
            // items of this IE. Only then does it delete the IEAssociatedItem rows themselves, so
            // no variable row is left referring to a removed item. Both statements are limited to
            // the given IEId and the current domain.
            string selectQuery = " DELETE PV.IEAssociatedItem_Variable " +
                        "                       FROM PV.IEAssociatedItem_Variable, PV.IEAssociatedItem " +
                        "                    WHERE PV.IEAssociatedItem.Id = PV.IEAssociatedItem_Variable.IEAssociatedItemId" +
                        "                        AND PV.IEAssociatedItem.IEId= @IEId " +
                        "                        AND PV.IEAssociatedItem.DomainId= @DomainId;" +
                        "                    DELETE PV.IEAssociatedItem" +
                        "                        FROM PV.IEAssociatedItem" +
                        "                    WHERE PV.IEAssociatedItem.IEId= @IEId " +
                        "                        AND PV.IEAssociatedItem.DomainId= @DomainId;";
            using (var dataAccess1 = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var command = dataAccess1.CreateSqlCommand(selectQuery))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@IEId", iEId);
                    // The affected row count is ignored, so an IE with no associations counts as
                    // success.
                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    dataAccess1.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Saves each import parameter in turn. All steps add to one result and share one local
        /// connection.
        /// </summary>
        public static BusinessResult SaveImportsParameters(ImportParametersCollection importParametersCollection, IEFilter ieFilter, bool isBO)
        {
            BusinessResult result = new BusinessResult();
            // This single local connection is passed to every save step below that accepts a
            // connection.
            var connect = DalHelper.GetConnectLocal(null);
            BusinessResult domainResult;
            foreach (var ieParameter in importParametersCollection)
            {
                // Full save happens for the Client category, outside the back office, or when the
                // current domain is the reference domain that GetLanlavikDomain returns; in every
                // other case only associations are replaced.
                if (ieParameter.CategoryId == (int)ImportCategory.Client || !isBO || (ServiceContext.Current.DomainId == PVContextService.GetLanlavikDomain(out domainResult)))
                {
                    // Instance rights are saved only for the Client category, and before the
                    // description.
                    if (ieParameter.CategoryId == (int)ImportCategory.Client)
                        result.Merge(SaveInstanceRights(ieParameter, connect, ieFilter));
                    // The violation checks read the shared result. A violation recorded for an
                    // earlier parameter therefore also skips these steps for every later
                    // parameter.
                    if (!result.HasViolations())
                    {
                        result.Merge(SaveImportDescription(ieParameter, isBO, connect));
                        if (!result.HasViolations())
                        {
                            if (ieParameter.CategoryId == (int)ImportCategory.Client)
                                result.Merge(SaveImportInstanceRights(ieParameter));
                            // Imported data is saved only when the parameter has exactly one
                            // concept and that concept is not None.
                            if (!result.HasViolations() && ieParameter.ImportConcepts != null && ieParameter.ImportConcepts.Count == 1 && ieParameter.ImportConcepts[0].Concept != Common.Concept.None)
                            {
                                // Past that check, data is written for the Client category, for
                                // the reference domain, or when the filter level is
                                // EntitiesWithoutPeriod.
                                if (ieParameter.CategoryId == Convert.ToInt32(EnumHelperPV.StringValueOf(ImportCategory.Client), CultureInfo.InvariantCulture)
                                    || ServiceContext.Current.DomainId == PVContextService.GetLanlavikDomain(out domainResult)
                                    || ieFilter.FilterInfoLevels == FilterInfoLevels.EntitiesWithoutPeriod)
                                {
                                    result.Merge(SaveImportedData(ieParameter, connect));
                                }
                            }
                            if (!result.HasViolations())
                            {
                                if (ieParameter.IEAssociations != null)
                                {
                                    // Associations are saved directly here; nothing from
                                    // SaveAssociations is merged into result.
                                    SaveAssociations(ieParameter.IEAssociations, ieParameter.Id, ieFilter);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In the associations-only case, the existing associations of this IE are
                    // deleted and then saved anew. SaveAssociations runs even if the delete
                    // recorded errors.
                    if (ieParameter.IEAssociations != null)
                    {
                        result.Merge(DeleteAssociationsFromSelectedIE(ieParameter.Id, connect));
                        SaveAssociations(ieParameter.IEAssociations, ieParameter.Id, ieFilter);
                    }
                }
                // Settings are saved for every parameter, whichever branch ran and whatever
                // violations exist.
                result.Merge(SaveIESettings(ieParameter, connect));
                // Planification is skipped when violations exist or when the filter level is
                // EntitiesWithoutPeriod.
                if (!result.HasViolations() && ieFilter.FilterInfoLevels != FilterInfoLevels.EntitiesWithoutPeriod)
                {
                    result.Merge(SaveIEPlanification(ieParameter, ieFilter, connect, null));
                }

            }
            // The merged result carries every error from all parameters and all steps.
            return result;
        }
    }
}
