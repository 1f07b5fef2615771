/*
 * Sets up a PV domain in the application database and its companion Geo database. It creates,
 * flags, checks or deletes the PV.Domain row for the current domain and seeds the domain's
 * companies, harvest years, labors, roles, rights, sheets, maps, aspects, settings and
 * synchronization tasks. It can also gather the existing data of an organism-mobility domain back
 * into initialization infos that these same methods accept. Results flow through BusinessResult
 * objects: most steps merge into or replace a shared result, and a recorded violation usually ends
 * the sequence early. Direct SQL runs either in a new TransactionScope around a Connect or in a
 * DataAccessSession, and each is committed only while the result holds no violation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Task;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;
using Lanlavik.Security.Cryptography;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Credential;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Initialization;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.SheetBusinessKind;
using Lanlavik.PV.Core.Map.Config.SheetDataSource;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Core.Upgrade;
using Lanlavik.PV.Core.Characteristic;


namespace Lanlavik.PV.Core.Initialization
{
    using Map = Lanlavik.PV.Common.Map;

    /// <summary>
    /// Classe du service d'initialisation
    /// </summary>
    public class InitializationService : ServiceModel.ServiceBase, IInitializationService
    {
        #region Activation du domaine
        /// <summary>
        /// Activation du domaine
        /// </summary>
        /// <param name="businessResult">Retourne les erreurs survenues lors de l'activation du domaine</param>
        public void ActivateDomain(out BusinessResult businessResult)
        {
            // The result starts empty and nothing in this method adds a violation to it. The scope
            // therefore completes whenever the UPDATE runs without an exception, and a
            // SqlException leaves the method with the change uncommitted.
            businessResult = new BusinessResult();
            string sqlQuery;
            // RequiresNew gives the flag change its own transaction, separate from any ambient
            // transaction of the caller, so it is committed or rolled back on its own.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // Sets IsInitialized on the row whose Id matches the current domain parameter.
                    // If no row matches, the statement simply affects nothing and raises no error,
                    // so calling this before the domain row is inserted changes nothing.
                    sqlQuery = @"UPDATE PV.Domain
                                                SET PV.Domain.IsInitialized = 1
                                                WHERE PV.Domain.Id = @DomainId";
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            // The command is freshly created; clearing first guarantees that the
                            // domain id is its only parameter.
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException)
                    {
                        throw;
                    }

                    if (!businessResult.HasViolations())
                    {
                        // Disposing the scope without Complete rolls the update back, so the flag
                        // is only persisted on this path.
                        scope.Complete();
                    }
                }
            }
        }
        #endregion

        #region Rattachement à la base Géo
        /// <summary>
        /// Rattachement à la base Géo
        /// </summary>
        /// <param name="businessResult">Retourne les erreurs survenues lors du rattachement à la base Géo</param>
        public void AttachGeoDataBase(out BusinessResult businessResult)
        {
            // This empty result is replaced right away by the one the overload returns.
            businessResult = new BusinessResult();
            // The Geo database name is derived from the name of the database the default Connect
            // points to, read from its current connection.
            string applicationDatabaseName = new Connect().CurrentConnection.Database;
            string lanlavikDomainId = PVDomainHelperService.GetLanlavikDomainIdFromDatabase();
            // A null data source makes the overload fall back to the SqlHelper default data
            // source.
            businessResult = AttachGeoDataBase(applicationDatabaseName, lanlavikDomainId, null);
        }

        /// <summary>
        /// Ensures a Geo database exists next to the application database and stamps it with the
        /// maximum base version. The returned result comes from the copy step, or is empty when the
        /// Geo database already existed and no copy was attempted.
        /// </summary>
        public BusinessResult AttachGeoDataBase(string applicationDatabaseName, string lanlavikDomainId, string dataSource)
        {
            string dataFileName;
            string logFileName;

            string newGeoDatabase;
            string newGeoMdf;
            BusinessResult businessResult = new BusinessResult();
            DataBaseFiles dataBaseFiles;
            SqlHelper refDataBaseSqlHelper = null;

            refDataBaseSqlHelper = new SqlHelper();

            // InitializationRule turns the application database name into the Geo database name.
            // The .mdf path joins the SqlHelper database directory and that name with a backslash;
            // with directory C:\Sql and name AppGeo it is C:\Sql\AppGeo.mdf.
            newGeoDatabase = new InitializationRule().GetDbGeoName(applicationDatabaseName);
            newGeoMdf = refDataBaseSqlHelper.DatabaseDirectoryPath + "\\" + newGeoDatabase + ".mdf";

            // An empty string is treated like null, so both select the SqlHelper default data
            // source.
            if (string.IsNullOrEmpty(dataSource))
            {
                dataSource = refDataBaseSqlHelper.DataSource;
            }

            // The Geo database is created by copying a reference file pair only when it does not
            // exist yet. The file names carry the maximum base version and the Lanlavik domain id.
            if (!refDataBaseSqlHelper.ExistBase(newGeoDatabase))
            {
                // The reference file names embed the version and domain id with invariant
                // formatting; with VersionBaseMax 12 and domain id 7 they are
                // PV-12_7_Standard_Geo.mdf and PV-12_7_Standard_Geo_log.ldf.
                dataFileName = string.Format(CultureInfo.InvariantCulture, "PV-{0}_{1}_Standard_Geo.mdf", ConfigurationDeployment.ApplicationInformations.VersionBaseMax,
                    lanlavikDomainId);
                logFileName = string.Format(CultureInfo.InvariantCulture, "PV-{0}_{1}_Standard_Geo_log.ldf", ConfigurationDeployment.ApplicationInformations.VersionBaseMax,
                    lanlavikDomainId);

                dataBaseFiles = new DataBaseFiles { DataFileName = dataFileName, LogFileName = logFileName };
                // The result is passed by reference, so the copy can fill or replace it; the check
                // below also covers the case where it comes back null.
                DomainSqlHelper.CreateApplicationDataBaseByCopy(dataSource, newGeoDatabase, newGeoMdf, dataBaseFiles, new ApplicationDescription(), ref businessResult);

                // A failed copy is only traced, with the data source, target name, path and
                // reference file names, followed by every violation message at error level. The
                // method keeps going, and the second existence check decides what happens next.
                if (businessResult != null && !businessResult.IsSuccess)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Probleme lors du rattachement de la base Geo (DataSource={0};newGeoDatabase={1};newGeoMdf={2};refDataBaseFiles={3}/{4})", dataSource, newGeoDatabase, newGeoMdf, dataBaseFiles.DataFileName, dataBaseFiles.LogFileName));
                    Trace.WriteLine(businessResult.GetAllViolationMessages(), TraceLevel.Error);
                }
            }

            // The existence test is repeated instead of reusing the first one, so the version is
            // written both for a Geo database that already existed and for one just copied, and
            // skipped when the copy left no database.
            if (refDataBaseSqlHelper.ExistBase(newGeoDatabase))
            {
                // The Geo database is addressed through the chosen data source and its derived
                // name, not the default connection.
                UpgradeDatabaseDalService.UpdateDatabaseGeoVersion(dataSource, newGeoDatabase, ConfigurationDeployment.ApplicationInformations.VersionBaseMax);
            }

            return businessResult;
        }
        #endregion

        #region Domaine

        /// <summary>
        /// Vérifie que le domaine existe bien dans la base de données.
        /// </summary>
        /// <param name="domainId">identifiant du domaine</param>
        /// <param name="currentApplicationName"></param>
        /// <param name="dataSetLabel">Nom de la base</param>
        /// <param name="checkOldSqlServerInstances">Flag de vérification d'instances SQL</param>
        /// <param name="isToolDomainExist"></param>
        /// <param name="isPVDomainExist">Retourne si le domaine existe dans PV</param>
        /// <param name="isPVDomainInitialized">Retourne si le domaine a été initialisé ou non.</param>
        /// <param name="br">The BusinessResult</param>
        public void DomainExistsInDatabase(int domainId, string currentApplicationName, string dataSetLabel, bool checkOldSqlServerInstances, out bool isToolDomainExist, out bool isPVDomainExist, out bool isPVDomainInitialized, out BusinessResult br)
        {
            // Every output starts false, so each early return below reports that nothing was
            // found.
            br = new BusinessResult();
            isToolDomainExist = false;
            isPVDomainInitialized = false;
            isPVDomainExist = false;

            string[] dataSources = null;
            // With the flag set, candidate servers come only from the semicolon-separated
            // OldSqlServerInstances setting; a value of A;;B yields A and B because empty entries
            // are dropped. A missing setting leaves dataSources null. Without the flag, the
            // current data sources from SqlHelper are searched instead.
            if (checkOldSqlServerInstances)
            {
                if (SetupParameters.Default != null && SetupParameters.Default.Service != null && !string.IsNullOrEmpty(SetupParameters.Default.Service.OldSqlServerInstances))
                {
                    string[] tabOldInstances = SetupParameters.Default.Service.OldSqlServerInstances.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!EnumerableHelper.IsNullOrEmpty(tabOldInstances))
                    {
                        dataSources = tabOldInstances;
                    }
                }
            }
            else
            {
                dataSources = SqlHelper.GetDataSources();
            }
            // No candidate server means nothing to search, so all three flags stay false and the
            // result stays empty.
            if (dataSources == null || !dataSources.Any())
            {
                return;
            }

            // The tool-level domain is searched across all candidate servers by application name,
            // data set label and domain id; any non-null answer counts as existing.
            isToolDomainExist = DomainSqlHelper.GetApplicationDomain(dataSources, currentApplicationName, dataSetLabel, domainId) != null;
            if (!isToolDomainExist)
            {
                return;
            }
            if(checkOldSqlServerInstances)
            {
                // on considére que dès lors que le domaine existe dans une ancienne base, il est au moins initialisé
                isPVDomainExist = true;
                isPVDomainInitialized = true;
            }
            else
            {
                // Only this branch reads the PV database itself, and its result replaces br, so a
                // SQL failure inside CheckDomainExistence surfaces as a false existence with an
                // empty result.
                isPVDomainExist = CheckDomainExistence(out isPVDomainInitialized, out br);
            }
        }

        /// <summary>
        /// Vérifie si le domaine en cours a déja été initialisé
        /// </summary>
        /// <param name="isInitialized">Retourne si le domaine a déja été initialisé</param>
        /// <param name="businessResult">Retourne les erreurs survenues</param>
        /// <returns>True si le domaine existe déjà</returns>
        public bool CheckDomainExistence(out bool isInitialized, out BusinessResult businessResult)
        {
            // Reads IsInitialized for the current domain row on the default connection. The return
            // value tells whether a row exists; isInitialized is meaningful only when it is true.
            string sqlQuery = null;
            businessResult = new BusinessResult();
            isInitialized = false;

            SqlCommand dbCommand;
            bool isFind = false;
            SqlDataReader dataReader;
            using (Connect connect = new Connect())
            {
                connect.Open();
                sqlQuery = @"   SELECT
                                            PV.Domain.IsInitialized as IsInitialized
                                        FROM 
                                            PV.Domain
                                        WHERE 
                                            PV.Domain.Id = @DomainId ;
                                    ";
                try
                {
                    using (dbCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (dataReader = dbCommand.ExecuteReader())
                        {
                            if (dataReader.Read())
                            {
                                isFind = true;
                                // The column is read as a small integer and any nonzero value
                                // counts as initialized, so 1 gives true and 0 gives false.
                                isInitialized = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsInitialized") != 0;
                            }
                        }
                    }
                    // isFind stays false when the reader returns no row, which is how a missing
                    // domain is reported.
                    return isFind;
                }
                catch (SqlException)
                {
                    // A SqlException is swallowed: the method returns false and records nothing in
                    // businessResult, so callers cannot tell a query error from a missing domain.
                    return false;
                }
            }
        }

        /// <summary>
        /// Suppression du domaine et de toutes les données d'initialisation
        /// </summary>
        /// <param name="deleteDomainTableData">Indique si l'on supprime les données de la table PV.Domain</param>
        /// <param name="businessResult">Retourne les erreurs survenues lors de la suppression de l'initialisation</param>
        public void DeleteDomainInitialization(bool deleteDomainTableData, out BusinessResult businessResult)
        {
            businessResult = null;
            // The result is immediately replaced by the one CheckDomainExistence hands back below.
            businessResult = new BusinessResult();
            bool isPVDomainExist;
            bool isInitialized;

            // When the domain row is absent or the check recorded a violation, nothing is deleted
            // and no domain row is re-created.
            isPVDomainExist = CheckDomainExistence(out isInitialized, out businessResult);

            if (!businessResult.HasViolations() && isPVDomainExist)
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    SqlHelper sqlHelper = new SqlHelper();
                    // The row filter is built with invariant formatting from the current domain
                    // id, so domain 42 gives Id=42. The delete runs on its own opened connection
                    // with no TransactionScope around it, and 300 is passed to DeleteCascade as
                    // given.
                    sqlHelper.DeleteCascade(connect, "PV.Domain", String.Format(CultureInfo.InvariantCulture, "Id={0}", SqlQueryService.GetCurrentDomainId(true)), 300);
                }

                // The domain row is re-inserted, uninitialized, unless both conditions hold: the
                // customer kind is not Lanlavik and the caller asked to delete the domain table
                // data. In every other case the domain keeps existing after the cascade delete.
                if (!(FunctionManagerServerHelper.GetSolutionCustomerKind() != CustomerKind.Lanlavik && deleteDomainTableData))
                {
                    // The re-insert result is merged into the result from the existence check.
                    businessResult.Merge(InsertPVDomain());
                }
            }
        }



        /// <summary>
        /// Re-creates the domain row as uninitialized and non-Lanlavik after a cascade delete. It is
        /// committed only when the session reports success.
        /// </summary>
        private static BusinessResult InsertPVDomain()
        {
            BusinessResult businessResult = new BusinessResult();

            // The session is tied to the method's result and is completed only while that result
            // stays successful after the insert; disposing it without completion leaves the row
            // unwritten.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Writes the same column values as InitializeDomain, but as literals, with only
                // the domain id passed as a parameter.
                string sqlQuery = @"
                INSERT INTO PV.Domain (Id, IsInitialized,IsLanlavikDomain)
                VALUES (@DomainId,0,0)
                ";

                using (DataAccessCommand dbCommand = session.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dbCommand.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region Companies

        /// <summary>
        /// Initialisation des sociétés à partir des sociétés passées en paramètres ou avec les companies par défaut
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation des sociétés sous forme d'objet <see cref="CompanyInitializationInfo"/></param>
        /// <param name="businessResult">Retourne les erreurs survenues suite à l'initialisation des sociétés</param>
        /// <returns>Identifiant de la société principale</returns>
        public Guid InitializeCompanies(CompanyInitializationInfo initializationInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");
            businessResult = new BusinessResult();
            CompanyCollection companies;
            Guid mainCompanyId;
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // The commercial module flags are masked with AgriculturalThirds; the module counts as
            // available only when that bit is set, whatever other bits are present.
            bool isAgricultureThirdsModuleAvailable = (FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult) & ICommercialModuleKind.AgriculturalThirds) == ICommercialModuleKind.AgriculturalThirds;
            // With no companies supplied, two defaults are built: a main company and an ordinary
            // company. Their names are set only for the Provider and Lanlavik customer kinds.
            if (initializationInfo.Companies == null)
            {
                Company mainCompany;
                // Each default company gets fresh default third data for the solution country and
                // no user. Failures are recorded in businessResult but do not stop the method, and
                // the companies are still sent to AddCompanies.
                new InitializationRule().InitializeThirdDefaultData(out mainCompany, null, FunctionManagerServerHelper.GetSolutionCountryCode(), businessResult);
                Company company;
                new InitializationRule().InitializeThirdDefaultData(out company, null, FunctionManagerServerHelper.GetSolutionCountryCode(), businessResult);
                mainCompany.Description = new CompanyDescription();
                // CompanyKindId holds the enum member's data value parsed as an integer with
                // invariant culture.
                mainCompany.Description.CompanyKindId = int.Parse(EnumHelper.GetDataValue(CompanyKind.MainCompany), CultureInfo.InvariantCulture);
                company.Description = new CompanyDescription();
                company.Description.CompanyKindId = int.Parse(EnumHelper.GetDataValue(CompanyKind.Company), CultureInfo.InvariantCulture);

                // For CustomerKind.Lanlavik the main company receives a fixed literal name while
                // the ordinary company takes a resource string; any other kind keeps whatever
                // names the default data supplied.
                if (customerKind == CustomerKind.Provider)
                {
                    mainCompany.ThirdDescription.Name = ApplicationResources.Instance.GetString("Core.Initialization.Initialization.ProviderMainCompany");
                    company.ThirdDescription.Name = ApplicationResources.Instance.GetString("Core.Initialization.Initialization.ProviderCompany");
                }
                else if (customerKind == CustomerKind.Lanlavik)
                {
                    mainCompany.ThirdDescription.Name = "Holding Exemple";
                    company.ThirdDescription.Name = ApplicationResources.Instance.GetString("Core.Initialization.Initialization.LanlavikCompany");
                }

                CompanyCollection companyCollection = new CompanyCollection { mainCompany, company };

                companies = companyCollection;
                // Both companies are saved either way; only the id returned as the main company
                // changes, being the main company with AgriculturalThirds and the ordinary company
                // without it.
                if (isAgricultureThirdsModuleAvailable)
                {
                    mainCompanyId = mainCompany.Id;
                }
                else
                {
                    mainCompanyId = company.Id;
                }
            }
            else
            {
                // Supplied companies are saved as given and the first one is taken as the main
                // company, so the collection must hold at least one company.
                companies = initializationInfo.Companies;
                mainCompanyId = companies[0].Id;
            }
            // AddCompanies writes into its own fresh result, which comes back in response.Br and
            // is merged. The main id is returned whether or not the save recorded violations, and
            // the response is disposed on the way out.
            using (StreamResponse response = CompanyDalService.AddCompanies(new CompanyFilter(), companies, new BusinessResult()))
            {
                businessResult.Merge(response.Br);
                return mainCompanyId;
            }
        }

        #endregion
        /// <summary>
        /// Initialisation de la base PV via la licence (l'utilisateur root et le domaine PV soient deja init)
        /// </summary>
        /// <param name="businessResult"></param>
        public void InitializeDomain(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            string sqlQuery;
            // The insert gets its own RequiresNew transaction, committed only when the statement
            // runs and no violation was recorded.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // The domain is inserted as neither initialized nor a Lanlavik domain. A second
                    // call for the same domain id reaches the database again and its error
                    // propagates.
                    sqlQuery = "INSERT INTO PV.Domain (Id, IsInitialized, IsLanlavikDomain) VALUES (@DomainId, @IsInitialized, @IsLanlavikDomain);";
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Both flags are sent as small integers with value 0, so the new
                            // domain starts uninitialized until ActivateDomain sets IsInitialized.
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsInitialized", 0));
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsLanlavikDomain", 0));
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException)
                    {
                        throw;
                    }

                    // Nothing in this method records a violation, so reaching this line with no
                    // exception means the insert is committed.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }
        }

        #region Donnees de Domaine
        /// <summary>
        /// Initialisation des donnees de Domaine à partir des Domaine passées en paramètres ou avec le data de Domaine pas défaut
        /// </summary>
        /// <param name="domainDataInitializationInfo">Information d'initialisation des donnees de Domaine sous forme d'objet <see cref="DomainDataInitializationInfo"/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation des donnees de Domaine</param>
        private static void InitializeSheets(DomainDataInitializationInfo domainDataInitializationInfo, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(domainDataInitializationInfo, "domainDataInitializationInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Both arguments must be non-null; the DuplicateLanlavikSheetDomain call records into
            // the caller's result, which later steps test.
            SheetDalService sheetDalService = new SheetDalService();
            // The Lanlavik sheet domain is duplicated first. Each later step runs only when the
            // previous one left no violation, and empty or null collections are skipped.
            sheetDalService.DuplicateLanlavikSheetDomain(null, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            if (domainDataInitializationInfo.SheetBusinessKinds != null && domainDataInitializationInfo.SheetBusinessKinds.Count > 0)
            {
                // The flag passed is true exactly when no Aspects were supplied, the same
                // condition under which InitializeDomainData and DuplicateAspects copy the default
                // aspects.
                businessResult.Merge(SheetBusinessKindDalService.AddSheetBusinessKinds(new FilterBase(),
                                    domainDataInitializationInfo.SheetBusinessKinds,
                                    domainDataInitializationInfo.Aspects == null));

                if (businessResult.HasViolations())
                {
                    return;
                }
            }

            if (domainDataInitializationInfo.SheetCategories != null && domainDataInitializationInfo.SheetCategories.Count > 0)
            {
                new SheetCategoryDalService().AddSheetCategories(new SheetCategoryFilter(), domainDataInitializationInfo.SheetCategories, businessResult);

                if (businessResult.HasViolations())
                {
                    return;
                }
            }

            // Sheet data sources and sheets are added without a violation check between them, so
            // sheets are still attempted after a data source failure and the caller sees the
            // combined result.
            if (domainDataInitializationInfo.SheetDataSources != null && domainDataInitializationInfo.SheetDataSources.Count > 0)
            {
                new SheetDataSourceDalService().Add(domainDataInitializationInfo.SheetDataSources, businessResult);
            }

            if (domainDataInitializationInfo.Sheets != null && domainDataInitializationInfo.Sheets.Count > 0)
            {
                // AddSheets is static while the data source and category services are
                // instantiated; all of them write into the shared result.
                SheetDalService.AddSheets(new SheetFilter(), domainDataInitializationInfo.Sheets, businessResult);
            }
        }

        /// <summary>
        /// Initialisation des donnees de Domaine à partir des données passées en paramètres ou avec les données par défaut
        /// </summary>
        /// <param name="domainDataInitializationInfo">Information d'initialisation des donnees de Domaine sous forme d'objet <see cref="DomainDataInitializationInfo"/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation des donnees de Domaine</param>
        private static void InitializeConfigMaps(DomainDataInitializationInfo domainDataInitializationInfo, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(domainDataInitializationInfo, "domainDataInitializationInfo");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ConfigMapService configMapService = new ConfigMapService();
            BusinessResult br;
            // With no maps supplied, every config map is loaded, renumbered and written back for
            // this domain; supplied maps are written as given, stopping at the first map whose
            // update records a violation.
            if (domainDataInitializationInfo.Maps == null)
            {
                MapCollection configMaps = configMapService.LoadAllConfigMap(true, new ConfigMapFilter { FilterInfoLevels = FilterInfoLevels.All }, out br);
                businessResult.Merge(br);

                if (!businessResult.HasViolations())
                {
                    foreach (Map.Map map in configMaps)
                    {
                        foreach (MapCategory mapCategory in map.MapCategories)
                        {
                            // Every category and each of its category sheets receives a fresh Guid
                            // before the update, so the rows written carry ids different from the
                            // loaded ones.
                            mapCategory.Id = Guid.NewGuid();
                            foreach (MapCategorySheet mapCategorySheet in mapCategory.MapCategorySheets)
                            {
                                mapCategorySheet.Id = Guid.NewGuid();
                            }
                        }

                        // Each map is written with a full-info filter and its renumbered
                        // categories; a violation after any map ends the method, leaving the
                        // remaining maps untouched.
                        configMapService.UpdateConfigMap(new ConfigMapFilter { FilterInfoLevels = FilterInfoLevels.All }, map.Id, map.MapCategories, out br);
                        businessResult.Merge(br);

                        if (businessResult.HasViolations())
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                // Supplied maps keep their category ids, since no renumbering happens on this
                // path.
                foreach (Map.Map map in domainDataInitializationInfo.Maps)
                {
                    configMapService.UpdateConfigMap(new ConfigMapFilter { FilterInfoLevels = FilterInfoLevels.All }, map.Id, map.MapCategories, out br);
                    businessResult.Merge(br);

                    if (businessResult.HasViolations())
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Initialisation des donnees de Domaine à partir des Domaine passées en paramètres ou avec les data de Domaine pas défaut
        /// </summary>
        /// <param name="domainDataInitializationInfo">Information d'initialisation des donnees de Domaine sous forme d'objet <see cref="DomainDataInitializationInfo"/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation des donnees de Domaine</param>
        public void InitializeDomainData(DomainDataInitializationInfo domainDataInitializationInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(domainDataInitializationInfo, "domainDataInitializationInfo");
            ParameterHelper.CheckNullParameter(domainDataInitializationInfo.SynchronizationInitializationInfo, "domainDataInitializationInfo.SynchronizationInitializationInfo");

            businessResult = new BusinessResult();
            // The steps run in a fixed order and most stop at the first violation: sheets, config
            // maps, spatial reference systems, ZNT and unit visibility, treatment kinds, aspects,
            // the two synchronizations, rights, the referential-update switch and plot settings.
            InitializeSheets(domainDataInitializationInfo, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            InitializeConfigMaps(domainDataInitializationInfo, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            // The spatial reference system is updated before the domain's own system is
            // initialized, both writing into the shared result.
            new MapDomainSettingsDalService().UpdateSpatialReferenceSystem(null, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            MapDomainSettingsDalService.InitDomainSpatialReferenceSystem(null, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            // From here on several services return a new result through an out parameter or a
            // return value that replaces the accumulated one; only the newest result's violations
            // decide whether to continue.
            new InputZNTKindService().DuplicateZNTKindVisibility(out businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }
            new InputUnitService().DuplicateUnitVisibility(out businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            // #74667 - Renvoi des données pour les traitements. 
            // Si la liste est vide alors on duplique depuis le référentiel
            // A noter : le JSON retourner un objet null, pas une liste vide
            if (domainDataInitializationInfo.TreatmentKinds == null)
            {
                // An empty collection is not null, so it skips the duplication just like a filled
                // one; the mobility infos set an empty collection for this reason.
                businessResult = new InputPhytoService().DuplicateTreatmentKind();
                if (businessResult.HasViolations())
                {
                    return;
                }
            }
            // Aspects works as one switch: when it is null, soil kind aspects, object business
            // kind aspects and every family in DuplicateAspects are copied from the reference. Any
            // non-null collection, even an empty one, skips them all.
            if (domainDataInitializationInfo.Aspects == null)
            {
                new InputSoilKindService().DuplicateSoilKindAspect(out businessResult);
                if (businessResult.HasViolations())
                {
                    return;
                }
            }
            if (domainDataInitializationInfo.Aspects == null)
            {
                new AspectService().DuplicateAspectsObjectBusinessKind(out businessResult);
                if (businessResult.HasViolations())
                {
                    return;
                }
            }
            // DuplicateAspects returns its own result, which is merged here. A violation from it
            // stops the method before the sync duplication.
            businessResult.Merge(DuplicateAspects(domainDataInitializationInfo));
            if (businessResult.HasViolations())
            {
                return;
            }

            // Duplication des synchronisations
            SynchronizationInitializationInfo synchronizationInitializationInfo = new SynchronizationInitializationInfo();
            // The same info object serves both duplications: only ReferentialId changes between
            // them, and its LastSyncVersions stays null, so no sync versions are copied here.
            synchronizationInitializationInfo.ExecutionMode = TaskPVExecutionMode.SynchronizationOnceAndAfterEachNextLaunch;
            // The referential task id is the string value attached to the TaskPVs member, parsed
            // as a Guid, so that string must be in Guid format.
            synchronizationInitializationInfo.ReferentialId = new Guid(EnumHelperPV.StringValueOf(TaskPVs.Referentials));
            businessResult = DuplicateSynchronization(synchronizationInitializationInfo);
            if (businessResult.HasViolations())
            {
                return;
            }

            // The second synchronization is duplicated only when the first recorded no violation.
            synchronizationInitializationInfo.ReferentialId = new Guid(EnumHelperPV.StringValueOf(TaskPVs.ConsosLimites));
            businessResult = DuplicateSynchronization(synchronizationInitializationInfo);
            if (businessResult.HasViolations())
            {
                return;
            }

            // InitializeRights merges into the current result without ending the method; its
            // violations are seen by the condition that follows.
            InitializeRights(businessResult);

            // On décale la mise à jour du référentiel en attendant la solution définitive.
            if (!ServiceContext.Current.InstalledLicence.Domain.Name.ToLower(CultureInfo.CurrentCulture).Contains("settings")
                && !businessResult.HasViolations()
                && DeploymentMode.isFAH)
            {
                // The referential update is disabled only when the licence domain name,
                // lowercased, does not contain settings, no violation is pending, and
                // DeploymentMode.isFAH is set; a domain named MySettings skips it.
                businessResult.Merge(new SettingsService().DisableReferentialUpdate());
            }
            // Plot settings run last and are attempted even when rights or the referential step
            // recorded a violation.
            InitializePlotSettings(businessResult);
        }


        /// <summary>
        /// Initialise les CharacteristicTypes, CharacteristicCalculationGroups, Characteristics, 
        /// </summary>
        /// <returns></returns>
        public BusinessResult InitializeCharacteristics()
        {
           // Delegates entirely to InputCharacteristicService.Duplicate and returns its result
           // unchanged; InitializeDomainData does not call it.
           return InputCharacteristicService.Duplicate();
        }

        private static BusinessResult DuplicateAspects(DomainDataInitializationInfo domainDataInitializationInfo)
        {
            // With Aspects supplied every block is skipped and this empty result is returned at
            // once.
            var businessResult = new BusinessResult();
            if (domainDataInitializationInfo.Aspects == null)
            {
                // The first family replaces the local result through the out parameter; every
                // later family merges into it, so earlier messages are kept from there on.
                new VariableAspectService().InitializeVariableAspects(out businessResult);
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                // Each family below follows the same pattern: duplicate from the reference with a
                // null first argument, merge, and return at the first violation so later families
                // are not copied.
                businessResult.Merge(FarmingKindAspectDalService.DuplicateFarmingKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(ALRARIXComparisonKindAspectDalService.DuplicateALRARIXComparisonKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(OADFertilizingAspectDalService.DuplicateOADFertilizingAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(SpecificAreaKindAspectDalService.DuplicateSpecificAreaKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(AdviceModeAspectDalService.DuplicateAdviceModeAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(ProtectionKindAspectDalService.DuplicateProtectionKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(IrrigationKindAspectDalService.DuplicateIrrigationKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(SensitiveAreaAspectDalService.DuplicateSensitiveAreaKindAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(PACCropAspectDalService.DuplicatePACCropAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(ZDHDensityAspectDalService.DuplicateZDHDensityAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }
            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(CulturalPracticeAspectDalService.DuplicateAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }

            if (domainDataInitializationInfo.Aspects == null)
            {
                businessResult.Merge(GrassingKindAspectDalService.DuplicateAspects(null));
                if (businessResult.HasViolations())
                {
                    return businessResult;
                }
            }
            if (domainDataInitializationInfo.Aspects == null)
            {
                // Spreading ability aspects are duplicated last, inside their own data session
                // that shares this result.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    // The DAL service is handed the session's connection, cast with as, and the
                    // shared result, so its writes happen in the session and its errors land in
                    // businessResult.
                    SpreadingAbilityAspectDalService spreadingAbilityAspectDalService = new SpreadingAbilityAspectDalService
                    {
                        Connect = session.Connection as Connect,
                        Br = businessResult
                    };

                    // The session is completed only when the duplication left the result
                    // successful; both branches return the same result.
                    spreadingAbilityAspectDalService.Duplicate();

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                        return businessResult;
                    }
                    return businessResult;
                }
            }
            return businessResult;
        }
        #endregion

        #region Main Farmer

        /// <summary>
        /// Initialisation du main farmer à partir du main farmer passé en paramètre ou avec un mainfarmer par défaut
        /// </summary>
        /// <param name="user">Utilisateur à associer au main farmer</param>
        /// <param name="farmGroupId">Identifiant de l'exploitation à associer au main farmer</param>
        /// <param name="harvestId">Identifiant du millésime à associer au main farmer</param>
        /// <param name="businessResult">Retourne les erreurs survenues suite à l'initialisation du main farmer</param>
        /// <returns>Identifiant du main farmer</returns>
        public Guid InitializeFarmLabor(User user, Guid farmGroupId, Guid harvestId, out BusinessResult businessResult)
        {
            // Builds one field-operation farm labor for the user in the given farm group and saves
            // it. The labor id is returned on every path, including early returns after a
            // violation, so callers must check businessResult before using it.
            businessResult = new BusinessResult();
            FarmLaborCollection fieldOperations;
            FarmLabor farmLabor;
            InitializationRule rule = new InitializationRule();
            rule.InitializeThirdDefaultData(out farmLabor, user, FunctionManagerServerHelper.GetSolutionCountryCode(), businessResult);
            farmLabor.Description = new FarmLaborDescription();
            // Default values are applied before the violation check, so a failure in
            // InitializeThirdDefaultData is only acted on after this call.
            FarmLaborRule.InitializeDefaultValues(farmLabor, farmGroupId, FarmLaborKinds.FieldOperation);
            if (businessResult.HasViolations())
            {
                return farmLabor.Id;
            }

            // The third description is filled from the user after the defaults, so user data wins
            // where both set a value.
            rule.InitializeThirdDescriptionByUser(farmLabor.ThirdDescription, user, businessResult);
            if (businessResult.HasViolations())
            {
                return farmLabor.Id;
            }

            fieldOperations = new FarmLaborCollection();
            fieldOperations.Add(farmLabor);

            FarmLaborFilter filter = new FarmLaborFilter { FarmLaborInfoLevels = FarmLaborInfoLevels.Basic };
            // The labor is saved at the Basic info level, and its id is returned whatever
            // AddFarmLabors records.
            new FarmLaborDalService().AddFarmLabors(filter, fieldOperations, businessResult);
            return farmLabor.Id;
        }

        #endregion

        #region Harvest

        /// <summary>
        ///  Initialisation du millésime à partir du millésime passé en paramètre ou avec un millésime par défaut
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation du millésime sous forme d'objet <see cref="HarvestYearInitializationInfo "/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation du millésime</param>
        /// <returns>Identifiant du millésime</returns>
        public Guid InitializeHarvestYear(HarvestYearInitializationInfo initializationInfo, out BusinessResult businessResult)
        {
            // A null info is rejected; a null HarvestYear inside it selects the default two-year
            // set.
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");
            HarvestYearCollection harvestYears;
            HarvestYear harvestYear1;
            HarvestYear harvestYear2;
            HarvestYearDalService harvestYearDalService = new HarvestYearDalService();
            businessResult = new BusinessResult();
            if (initializationInfo.HarvestYear == null)
            {
                // The local clock decides which two harvest years are created.
                DateTime today = DateTime.Now;
                int year1;
                int year2;

                // Months up to July belong to the season ending this year: for month 3 of year Y
                // the years are Y-1 and Y, and for month 9 they are Y and Y+1.
                if (today.Month <= 7)
                {
                    year1 = today.Year - 1;
                    year2 = today.Year;
                }
                else
                {
                    year1 = today.Year;
                    year2 = today.Year + 1;
                }

                // Both default years are created visible with new ids; the second is the one whose
                // id is returned.
                harvestYear1 = new HarvestYear
                {
                    Id = Guid.NewGuid(),
                    IsVisible = 1,
                    YearId = year1
                };

                harvestYear2 = new HarvestYear
                {
                    Id = Guid.NewGuid(),
                    IsVisible = 1,
                    YearId = year2
                };

                harvestYears = new HarvestYearCollection { harvestYear1, harvestYear2 };

                // For CustomerKind.Lanlavik, when exactly one harvest year already exists, it is
                // rewritten to the second year's value and kept visible instead of adding a new
                // one.
                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik)
                {
                    var currentHarvestYear = harvestYearDalService.LoadHarvestYears(null, new HarvestYearFilter { DefaultFilterSettings = new DefaultFilterSettings(), LoadingLevel = LoadingLevel.All }, businessResult);

                    // A load violation or any count other than one leaves both default years in
                    // the insert list.
                    if (!businessResult.HasViolations() && currentHarvestYear != null && currentHarvestYear.Count == 1)
                    {
                        var newMillesime = currentHarvestYear.FirstOrDefault();
                        newMillesime.YearId = harvestYear2.YearId;
                        newMillesime.IsVisible = 1;

                        // harvestYear2 takes the existing id, so the id returned below is the
                        // reused harvest year's, and on a successful update it is removed so only
                        // harvestYear1 is added.
                        harvestYear2.Id = newMillesime.Id;
                        harvestYearDalService.UpdateHarvestYears(new HarvestYearCollection { newMillesime }, new HarvestYearFilter(), businessResult);

                        if (!businessResult.HasViolations())
                        {
                            harvestYears.Remove(harvestYear2);
                        }
                    }
                }
            }
            else
            {
                // A supplied harvest year is saved alone and its own id is returned.
                harvestYears = new HarvestYearCollection { initializationInfo.HarvestYear };
                harvestYear2 = initializationInfo.HarvestYear;
            }

            // Any violation recorded so far, including a failed update on the reuse path, skips
            // the insert entirely.
            if (!businessResult.HasViolations())
            {
                harvestYearDalService.AddHarvestYears(harvestYears, new HarvestYearFilter(), businessResult);
            }
            // The later of the two years is returned, or the supplied one when a harvest year was
            // given.
            return harvestYear2.Id;
        }

        #endregion

        #region CompanyLaborInitialization

        /// <summary>
        /// Initialisation du main farmer à partir du main farmer passé en paramètre ou avec un mainfarmer par défaut
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation des main farmer sous forme d'objet <see cref="CompanyLaborInitializationInfo "/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation du main farmer</param>
        /// <returns>Identifiant du main farmer</returns>
        public Guid InitializeCompanyLabor(CompanyLaborInitializationInfo initializationInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");
            businessResult = new BusinessResult();
            CompanyLabor companyLabor;
            // Without a supplied company labor, one is built from the user: default third data,
            // company labor defaults for CompanyId, then the third description from the user.
            if (initializationInfo.CompanyLabor == null)
            {
                string countryCode = FunctionManagerServerHelper.GetSolutionCountryCode();
                InitializationRule rule = new InitializationRule();
                rule.InitializeThirdDefaultData(out companyLabor, initializationInfo.User, countryCode, businessResult);
                if (businessResult.HasViolations())
                {
                    // Guid.Empty marks failure on every early return of this method.
                    return Guid.Empty;
                }

                companyLabor.Description = new CompanyLaborDescription();
                new CompanyLaborRule().InitializeDefaultValues(companyLabor, initializationInfo.CompanyId, businessResult);
                if (businessResult.HasViolations())
                {
                    return Guid.Empty;
                }
                rule.InitializeThirdDescriptionByUser(companyLabor.ThirdDescription, initializationInfo.User, businessResult);
                if (businessResult.HasViolations())
                {
                    return Guid.Empty;
				}
				
				// The built labor is given rights on all farm groups and a default postal address
				// for the solution country.
				companyLabor.ThirdDescription.HasAllFarmGroupRights = 1;

                // The country code fetched once above is reused, so the address matches the
                // default third data.
                PostalAddressRule.InitializeDefaultValues(companyLabor.ThirdDescription.PostalAddress, countryCode);
            }
            else
            {
                companyLabor = initializationInfo.CompanyLabor;
            }
            
                // Built and supplied company labors are saved the same way, in a one-item
                // collection.
                var filter = new CompanyLaborFilter();
                CompanyLaborCollection companyLabors = new CompanyLaborCollection { companyLabor };
                CompanyLaborDalService.AddCompanyLabors(filter, companyLabors, businessResult);
                if (businessResult.HasViolations())
                {
                    return Guid.Empty;
                }
                // For the Lanlavik customer kind, the predefined Settings and Sync users are
                // created under the same company once the company labor is saved. Their result
                // replaces the current one.
                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik && !businessResult.HasViolations())
                {
                    InitializeReferentialCompanyLabors(initializationInfo.CompanyId, out businessResult);
                }

            // The id of the main company labor is returned even when the referential labors step
            // recorded a failure.
            return companyLabor.Id;
        }

        #endregion

        #region Roles
        /// <summary>
        /// Initialiser les droits et la règle (manageable à 0)
        /// </summary>
        /// <param name="businessResult">Résultat de l'opération que l'on renvoie</param>
        private void InitializeRights(BusinessResult businessResult)
        {

            // Loads the role rights for the right id passed here, clears IsManageable on the first
            // entry only, and writes the whole list back as a Visibility update. An empty or null
            // list, or a load violation, leaves everything unchanged.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var inputRightService = new InputRightService();
            List<RoleRight> roleRights;
            BusinessResult br;

            // On récupère la règle manageable
            roleRights = inputRightService.LoadRoleRights(119, new RightFilter(), null, out br);
            businessResult.Merge(br);

            // On la desactive
            if (roleRights != null && roleRights.Any() && !businessResult.HasViolations())
            {
                // Only the first entry is changed, but every loaded entry is sent to the update.
                roleRights.First().IsManageable = 0;
                inputRightService.UpdateRoleRight(roleRights, RightKinds.Visibility, new RightFilter(), out br);
                businessResult.Merge(br);
            }
        }
        #endregion

        #region FarmGroup

        /// <summary>
        /// Initialise une exploitation vide.
        /// </summary>
        /// <param name="businessResult">BusinessResult.</param>
        /// <returns>Exploitation vide.</returns>
        public FarmGroup InitializeFarmGroup(out BusinessResult businessResult)
        {
            // An empty farm group with a new id and empty name and customer id is prepared.
            FarmGroup farmGroup = new FarmGroup();
            farmGroup.Id = Guid.NewGuid();
            farmGroup.Name = string.Empty;
            farmGroup.CustomerId = string.Empty;

            FarmDalService farmDalService = new FarmDalService();
            businessResult = new BusinessResult();
            // GetFarmGroup receives the group and the result; the same instance is returned
            // whatever that call did to it.
            farmDalService.GetFarmGroup(farmGroup, null, businessResult);
            return farmGroup;
        }
        #endregion

        #region DefaultFilterSettings

        /// <summary>
        /// Initialiser les settings par défautn lors de la première connexion.
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation des settings par défaut sous forme d'objet <see cref="DefaultFilterSettingsInitializationInfo "/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation des settings par défaut</param>
        public void InitializeDefaultFilterSettings(DefaultFilterSettingsInitializationInfo initializationInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");
            // HarvestYearId is required only when no client settings are supplied, because only
            // then is it copied into new defaults.
            if (initializationInfo.ClientDefaultFilterSettings == null)
            {
                ParameterHelper.CheckNullParameter(initializationInfo.HarvestYearId, "initializationInfo.HarvestYearId");
            }
            DefaultFilterSettings defaultFilterSettings;
            if (initializationInfo.ClientDefaultFilterSettings == null)
            {
                // The built defaults show on load, are always updated, list every item and not
                // just visible ones, open on the Farm screen, and get a fresh settings id.
                defaultFilterSettings = new DefaultFilterSettings();
                defaultFilterSettings.HarvestYearId = initializationInfo.HarvestYearId;
                defaultFilterSettings.IsShowOnLoad = true;
                defaultFilterSettings.IsSettingsAlwaysUpdated = true;
                defaultFilterSettings.DisplayOnlyVisibleInList = false;
                defaultFilterSettings.StartingScreen = StartingScreen.Farm;
                defaultFilterSettings.SettingsId = Guid.NewGuid();
            }
            else
            {
                defaultFilterSettings = initializationInfo.ClientDefaultFilterSettings;
            }
            var defaultFilterSettingsDalService = new DefaultFilterSettingsDalService();
            // Settings are saved at the Client level for the current domain, and the save's out
            // result becomes the method's result.
            defaultFilterSettingsDalService.SaveDataBaseSettings(PVContextLevel.Client, null, ServiceContext.Current.DomainId, defaultFilterSettings, null, out businessResult);
        }

        #endregion

        #region PlotSettings
        /// <summary>
        /// Initialiser les settings par défautn lors de la première connexion.
        /// </summary>
        /// <param name="br"></param>
        private static void InitializePlotSettings(BusinessResult br)
        {
            // For viti solutions, plot settings are copied from the Lanlavik domain to the client
            // level with a new id, and secondary and undersown crops are turned off. The OAD entry
            // is added in all cases.
            if (InformationRuleService.IsViti())
            {
                var plotSettingsDalService = new PlotSettingsDalService();
                // Plot settings are read from the Lanlavik context level using the Lanlavik domain
                // id and cast with as; the load result is merged before the copy is changed.
                var plotSettings = plotSettingsDalService.LoadDataBaseSettings(PVContextLevel.Lanlavik, null, SqlQueryService.GetLanlavikDomainId(), null, out var businessResult) as PlotSettings;
                br.Merge(businessResult);
                // Both crop flags are set to 0 on the copy before it is saved for the client.
                plotSettings.IsSecondaryCropsManaged = 0;
                plotSettings.IsUndersownCropsManaged = 0;
                // A new SettingsId makes the client-level copy carry its own id instead of the
                // loaded one.
                plotSettings.SettingsId = Guid.NewGuid();
                plotSettingsDalService.SaveDataBaseSettings(PVContextLevel.Client, null, ServiceContext.Current.DomainId, plotSettings, null, out businessResult);
                br.Merge(businessResult);
            }
            // The OAD entry is added and merged whether or not the viti branch ran or recorded
            // violations.
            br.Merge(OADPhytoSettingsDalService.AddOADMileos());
        }
        #endregion

        #region Rôles

        /// <summary>
        /// Initialisation des rôles à partir des rôles passés en paramètres ou avec les rôles pas défaut
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation des rôles sous forme d'objet <see cref="RoleInitializationInfo"/> </param>
        /// <param name="businessResult">Retourner les erreurs survenues suite à l'initialisation des rôles</param>
        public void InitializeRoles(RoleInitializationInfo initializationInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");

            businessResult = new BusinessResult();
            RoleCollection roles;
            Guid companyLaborRoleId = Guid.Empty;
            Guid driverRoleId = Guid.Empty;
            // Without supplied roles a default set is built: a system Administrator role assigned
            // to ThirdId always, a Driver role for CustomerKind.Company, and Collaborator and
            // Farmer roles for CustomerKind.Provider.
            if (initializationInfo.Roles == null)
            {
                roles = new RoleCollection();
                // The administrator role is the only system role and the only one that starts with
                // a third attached.
                roles.Add(new Role
                {
                    Id = Guid.NewGuid(),
                    CommentResourceId = "PV.UserRole.AdministratorDescription",
                    IsSystem = 1,
                    ThirdUsers = new ThirdUserCollection { new ThirdUser { ThirdId = initializationInfo.ThirdId } },
                    UserRoleKindCode = UserRoleKinds.Assigned,
                    NameResourceId = "PV.UserRole.Administrator"
                });

                // The customer kind is fetched for each test, and at most one of the Company and
                // Provider branches applies.
                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Company)
                {
                    driverRoleId = Guid.NewGuid();
                    roles.Add(new Role
                    {
                        Id = driverRoleId,
                        CommentResourceId = "PV.UserRole.DriverDescription",
                        IsSystem = 0,
                        ThirdUsers = new ThirdUserCollection(),
                        UserRoleKindCode = UserRoleKinds.Assigned,
                        NameResourceId = "PV.UserRole.Driver"
                    });
                }

                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Provider)
                {
                    companyLaborRoleId = Guid.NewGuid();
                    roles.Add(new Role
                    {
                        Id = companyLaborRoleId,
                        CommentResourceId = "PV.UserRole.CompanyLaborDescription",
                        IsSystem = 0,
                        ThirdUsers = new ThirdUserCollection(),
                        UserRoleKindCode = UserRoleKinds.Assigned,
                        NameResourceId = "PV.UserRole.Collaborator"
                    });

                    // The Farmer role is NotAssigned, unlike the other roles, and receives no
                    // technical limits below.
                    roles.Add(new Role
                    {
                        Id = Guid.NewGuid(),
                        CommentResourceId = "PV.UserRole.MainFarmerDescription",
                        IsSystem = 0,
                        ThirdUsers = new ThirdUserCollection(),
                        UserRoleKindCode = UserRoleKinds.NotAssigned,
                        NameResourceId = "PV.UserRole.Farmer"
                    });
                }
            }
            else
            {
                roles = initializationInfo.Roles;
            }

            // Roles are saved with full info levels; a violation ends the method before rights are
            // touched.
            RoleDalService.AddRoles(roles, new RoleFilter { FilterInfoLevels = FilterInfoLevels.All }, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // UpdateDomainRights replaces the result through its out parameter, so only its
            // violations are checked next.
            new InputRightService().UpdateDomainRights(out businessResult);
            
            if (businessResult.HasViolations())
            {
                return;
            }
            // Technical limits apply only to roles created in this call; with supplied roles both
            // ids stay empty and both blocks are skipped.
            if (!Guid.Equals(companyLaborRoleId, Guid.Empty))
            {
                // The role gets two entries for the same right id, one LoadLimit and one
                // ModificationLimit, each with value 0 and maximum 1.
                List<TechnicalRoleRight> technicalRoleRights = new List<TechnicalRoleRight>
                {
                    new TechnicalRoleRight { RoleId = companyLaborRoleId, Value = 0, MaxValue = 1, RightId = 148, Kind = TechnicalRightKinds.LoadLimit },
                    new TechnicalRoleRight { RoleId = companyLaborRoleId, Value = 0, MaxValue = 1, RightId = 148, Kind = TechnicalRightKinds.ModificationLimit }
                };


                businessResult.Merge(TechnicalRightDalService.UpdateTechnicalRoleRights(technicalRoleRights));
            }

            if (!Guid.Equals(driverRoleId, Guid.Empty))
            {
                // The Driver role gets the same pair of limits under its own right id; both
                // updates merge into the current result.
                List<TechnicalRoleRight> technicalRoleRights = new List<TechnicalRoleRight>
                {
                    new TechnicalRoleRight { RoleId = driverRoleId, Value = 0, MaxValue = 1, RightId = 324, Kind = TechnicalRightKinds.LoadLimit },
                    new TechnicalRoleRight { RoleId = driverRoleId, Value = 0, MaxValue = 1, RightId = 324, Kind = TechnicalRightKinds.ModificationLimit }
                };

                businessResult.Merge(TechnicalRightDalService.UpdateTechnicalRoleRights(technicalRoleRights));
            }
        }

        /// <summary>
        /// Initialisation des utilisateurs prédéfinis, pour l'instant uniquement utilisé dans le cadre d'une Mobilité organisme
        /// </summary>
        /// <param name="companyId">Identifiant de la coopérative à laquelle seront rattachés les utilisateurs prédéfinis</param>
        /// <param name="businessResult">Retourne les erreurs survenues lors de l'init</param>
        private static void InitializeReferentialCompanyLabors(Guid companyId, out BusinessResult businessResult)
        {
            RoleCollection roles;
            Role role = null;
            User user;
            var rolesName = new List<string>() { "Settings", "Sync" };
            businessResult = new BusinessResult();
            CompanyLaborCollection companyLabors = new CompanyLaborCollection();
            // The static User.EncryptPassword value is saved so it can be restored after users are
            // built with it forced on.
            var encryptPassword = User.EncryptPassword;
            try
            {
                // The flag is forced on for the whole build, and the finally block restores it
                // even after an early return or exception.
                User.EncryptPassword = true;

                foreach (string roleName in rolesName)
                {
                    // On charge pour chaque utilisateur, le role associé
                    roles = RoleDalService.LoadRoles(false, new RoleFilter { FilterInfoLevels = FilterInfoLevels.All }, businessResult);
                    // The role chosen is the first whose Name contains the role name followed by
                    // Role, such as SettingsRole or SyncRole. The variable is declared outside the
                    // loop and is not reset between passes.
                    if (!businessResult.HasViolations() && roles.Any())
                    {
                        // Roles are reloaded on every pass through the loop.
                        role = roles.FirstOrDefault(item => item.Name.Contains(roleName + "Role"));
                    }

                    // On rempli le user associé 
                    user = new User();
                    user.Id = Guid.NewGuid();
                    user.LastName = roleName + "User";
                    user.Domain = new DomainDescription { Id = ServiceContext.Current.DomainId };
                    // Bug 56227 / 56230 - le login et le mot de passe pour l'utilisateur Sync doivent être sauvegardés en sync pour permettre la synchronisation
                    if (roleName == "Sync")
                    {
                        // The Sync user gets its login from SyncHelper for the current domain and
                        // is marked root.
                        user.Login = SyncHelper.GetSyncLogin(user.Domain.Id);
                        user.IsRoot = true;

                        // The Sync user's password is the referential sync access key read through
                        // ThirdPartyAppCredentialGetter.
                        user.Password = new ThirdPartyAppCredentialGetter(null, businessResult).GetReferentialSyncUserDecryptedAccessKey();
                        // A failed credential read returns at once: the finally block restores the
                        // flag and no labor is saved.
                        if(!businessResult.IsSuccess) return;
                    }
                    else
                    {
                        // The Settings user gets a fixed login built from its role name and is not
                        // root; its password is the referential user access key.
                        user.Login = roleName + "User";
                        user.IsRoot = false;

                        user.Password = new ThirdPartyAppCredentialGetter(null, businessResult).GetReferentialUserDecryptedAccessKey();
                        if (!businessResult.IsSuccess) return;
                    }

                    // On remplit le CompanyLabor avec les informations précédentes
                    new InitializationRule().InitializeThirdDefaultData(out CompanyLabor companyLabor, user, FunctionManagerServerHelper.GetSolutionCountryCode(), businessResult);
                    // The labor is built from default third data for this user and attached to
                    // companyId; its third name becomes, for example, SettingsThird.
                    companyLabor.Description = new CompanyLaborDescription();
                    new CompanyLaborRule().InitializeDefaultValues(companyLabor, companyId, businessResult);
                    companyLabor.ThirdDescription.Name = roleName + "Third";

                    companyLabors.Add(companyLabor);

                    // On assoicie le role 
                    companyLabor.ThirdDescription.HasAllFarmGroupRights = 1;
                    // The attached user receives exactly one role, assigned and non-system, that
                    // of the matched role.
                    companyLabor.AttachedUser.Roles = new List<UserRole> { new UserRole { Id = role.Id, IsAffected = 1, IsSystem = 0, UserRoleKindCode = UserRoleKinds.Assigned } };
                }
            }
            finally
            {
                // The flag is restored before the labors are saved in the loop below.
                User.EncryptPassword = encryptPassword;
            }

            // Sauvegarde la coopérative avec les utilisateurs associés
            foreach (CompanyLabor companyLabor in companyLabors)
            {
                // Each labor is saved in its own call with a one-item collection into the same
                // result, so a failure for the first does not stop the second.
                var filter = new CompanyLaborFilter();
                CompanyLaborCollection companyLaborCollection = new CompanyLaborCollection { companyLabor };
                CompanyLaborDalService.AddCompanyLabors(filter, companyLaborCollection, businessResult);
            }
        }

        /// <summary>
        /// Duplication de la synchronisation pour les TaskPVs précisés
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation de la synchronisation (TaskPVs) sous forme d'objet <see cref="SynchronizationInitializationInfo"/> </param>
        /// <returns>Erreurs initialisation</returns>
        public BusinessResult DuplicateSynchronization(SynchronizationInitializationInfo initializationInfo)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, "initializationInfo");
            BusinessResult businessResult;
            string sqlQuery;

            // taskPVId becomes the new TaskPV id, its IP task id and the Synchronization id;
            // syncServerId keys the new sync server row.
            Guid taskPVId = Guid.NewGuid();
            Guid syncServerId = Guid.NewGuid();

            // The Lanlavik domain number is needed to find the reference task; a lookup violation
            // returns before any database work.
            int lanlavikDomain = PVContextService.GetLanlavikDomain(out businessResult);
            if (businessResult.HasViolations())
            {
                return businessResult;
            }
            Guid? taskGroupId = null, taskTypeId = null;
            // The read runs in its own RequiresNew scope, and a SqlException is analyzed into the
            // result instead of propagating.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Reads the task group and task type of the IP task behind the reference
                    // TaskPV for the Lanlavik domain; with no matching row both stay null.
                    sqlQuery = @"SELECT TaskGroupId, TaskTypeId
                                     FROM IP.Task WHERE Id = (SELECT TOP 1 TaskId
                                                              FROM PV.TaskPV AS ReferentialTask
                                                              WHERE ReferentialTask.DomainId = @LanlavikDomainId
                                                              AND ReferentialTask.Id = @ReferentialTaskId ) ;";

                    try
                    {
                        using (SqlCommand dbCommand = connect.CreateSqlCommand(sqlQuery))
                        {
                            dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferentialTaskId", initializationInfo.ReferentialId));
                            dbCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomain));
                            using (SqlDataReader dataReader = dbCommand.ExecuteReader())
                            {
                                if (dataReader.Read())
                                {
                                    taskGroupId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TaskGroupId");
                                    taskTypeId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TaskTypeId");
                                }
                            }
                        }
                    }
                    catch (SqlException exc)
                    {
                        // The analyzed exception becomes a violation, which skips both the task
                        // creation and the inserts below.
                        new SqlDataExceptionHandler<object>().Analyze(exc, businessResult);
                    }

                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            if (!businessResult.HasViolations())
            {
                TaskDescription taskDescription = new TaskDescription();
                taskDescription.Id = taskPVId;
                taskDescription.DomainId = ServiceContext.Current.DomainId;
                // Group and type are copied only when the reference had them; otherwise
                // TaskDescription keeps its defaults.
                if (taskGroupId.HasValue)
                {
                    taskDescription.TaskGroupId = taskGroupId.Value;
                }
                if (taskTypeId.HasValue)
                {
                    taskDescription.TaskTypeId = taskTypeId.Value;
                }
                // AddTask's result replaces the current one, and the task is created outside both
                // TransactionScopes of this method.
                businessResult = TaskManagerHelper.AddTask(taskDescription);
            }

            if (!businessResult.HasViolations())
            {
                // All inserts and sync-version writes share one RequiresNew scope and connection,
                // so they are committed together or not at all.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        // A single batch inserts a sync server with IsConsoServer 1, a TaskPV
                        // copied from the reference's name, kind and order, an available task
                        // setting with the requested execution mode, and a synchronization copied
                        // from the reference's task group and contracts, marked complete and
                        // enabled. If the reference rows are absent, the INSERT SELECT statements
                        // add nothing while the sync server and setting rows are still written.
                        sqlQuery = @"INSERT INTO PV.SyncServer
                                                                   (PV.SyncServer.Id
                                                                   ,PV.SyncServer.DomainId
                                                                   ,PV.SyncServer.IsConsoServer
                                                                   ,PV.SyncServer.ContextId)
                                                             VALUES
                                                                   (@SyncServerId,
                                                                    @DomainId,
                                                                    1,
                                                                    NULL); 

                                                        INSERT INTO PV.TaskPV
                                                                   (PV.TaskPV.Id,
                                                                    PV.TaskPV.TASKID,
                                                                    PV.TaskPV.NameResourceId,
                                                                    PV.TaskPV.DomainId,
                                                                    PV.TaskPV.TaskPVKindCode,
                                                                    PV.TaskPV.TaskPVOrder)
                                                             SELECT
                                                                    @TaskPVId,
                                                                    @TaskPVId,
                                                                    ReferentialTask.NameResourceId,
                                                                    @DomainId,
                                                                    ReferentialTask.TaskPVKindCode,
                                                                    ReferentialTask.TaskPVOrder
                                                            FROM PV.TaskPV AS ReferentialTask
                                                            WHERE ReferentialTask.DomainId = @LanlavikDomainId
                                                            AND ReferentialTask.Id = @ReferentialTaskId; 

                                                        INSERT INTO PV.TaskPVSetting
                                                                   (Id,
                                                                   TaskPVId,
                                                                   ThirdId,
                                                                   TaskPVExecutionModeCode,
                                                                   IsAvailable,
                                                                   DomainId)
                                                             VALUES
                                                                   (NEWID(),
                                                                   @TaskPVId,
                                                                   NULL,
                                                                   @TaskPVExecutionModeCode,
                                                                   1,
                                                                   @DomainId)

                                                        INSERT INTO PV.Synchronization 
                                                                   (PV.Synchronization.Id,
                                                                    PV.Synchronization.DeploymentKindId,  
                                                                    PV.Synchronization.SyncServerId,
                                                                    PV.Synchronization.SyncTaskGroupId,
                                                                    PV.Synchronization.SyncDomainId,
                                                                    PV.Synchronization.DomainId,
                                                                    PV.Synchronization.LastSyncDate, 
                                                                    PV.Synchronization.IsSyncComplete,
                                                                    PV.Synchronization.ClientSyncManagerContract,
                                                                    PV.Synchronization.ServerSyncManagerContract,
                                                                    PV.Synchronization.IsEnabled)
                                                            SELECT  @TaskPVId,
                                                                    1,
                                                                    @SyncServerId,
                                                                    ReferentialSynchro.SyncTaskGroupId,
                                                                    @DomainId,
                                                                    @DomainId,
                                                                    @LastSyncDate,
                                                                    1,
                                                                    ReferentialSynchro.ClientSyncManagerContract,
                                                                    ReferentialSynchro.ServerSyncManagerContract,
                                                                    1
                                                            FROM PV.Synchronization AS ReferentialSynchro
                                                            INNER JOIN PV.TaskPV AS ReferentialTask ON ReferentialTask.Id = ReferentialSynchro.Id 
                                                            WHERE ReferentialSynchro.DomainId = @LanlavikDomainId 
                                                            AND ReferentialTask.Id = @ReferentialTaskId;";

                        try
                        {
                            using (SqlCommand dbCommand = connect.CreateSqlCommand(sqlQuery))
                            {
                                dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferentialTaskId", initializationInfo.ReferentialId));
                                dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVId", taskPVId));
                                dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncserverId", syncServerId));
                                dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                dbCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomain));
                                dbCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@LastSyncDate", DateTime.Now));
                                // The execution mode is stored as the string value attached to its
                                // enum member.
                                dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@TaskPVExecutionModeCode", EnumHelperPV.StringValueOf(initializationInfo.ExecutionMode)));
                                dbCommand.ExecuteNonQuery();
                            }


                            // Dupliquer les derniers client sync version initial
                            if (initializationInfo.LastSyncVersions != null)
                            {
                                // Each supplied version pair is recorded for the new sync server
                                // and the entry's domain and concept on the same connection. Each
                                // call replaces the result, and the first violation stops the loop
                                // and prevents the commit.
                                foreach (SyncVersionsInitializationInfo i in initializationInfo.LastSyncVersions)
                                {
                                    SyncVersions syncVersions = new SyncVersions
                                    {
                                        LastServerSyncVersion = i.LastServerSyncVersion,
                                        LastClientSyncVersion = i.LastClientSyncVersion

                                    };
                                    businessResult = new SyncManagerService().AddAndUpdateSynchronizationVersions(syncServerId, i.DomainId,
                                      i.Concept, new HashSet<SyncVersions> { syncVersions }, null, connect);
                                    if (businessResult.HasViolations())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        catch (SqlException exc)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(exc, businessResult);
                        }

                        // Any violation left by the batch or the version loop leaves the whole
                        // scope uncommitted.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                }
            }
            // The returned result is the last one produced, from the lookup, AddTask, the version
            // loop or the exception analysis.
            return businessResult;
        }
        #endregion

        #region User

        /// <summary>
        /// Retourne le User par son identifiant
        /// </summary>
        /// <param name="userId">Identifiant du user</param>
        /// <param name="businessResult">Retourne les erreurs survenues lors la recuperation du user</param>
        public User GetUser(Guid userId, out BusinessResult businessResult)
        {
            // Delegates to the directory service, which fills the out result.
            return UserDirectoryManager.DirectoryService.GetUser(userId, out businessResult);
        }
        #endregion userModifie

        #region Filtre

        /// <summary>
        /// Mettre à jour les exploitations du filtre par défaut en mode production premiere mise en production
        /// </summary>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="businessResult">Retourne les erreurs survenues lors la recuperation du user</param>
        public void UpdateDefaultFilterSettings(Guid farmId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var defaultFilterSettingsDalService = new DefaultFilterSettingsDalService();
            // The database-level default filter is loaded and cast with as; its farm list is then
            // replaced by the single given farm.
            DefaultFilterSettings defaultFilterSettings = defaultFilterSettingsDalService.LoadSettings(PVContextLevel.DataBase, null, out businessResult) as DefaultFilterSettings;
            defaultFilterSettings.FarmIds = new List<Guid> { farmId };
            // The save's out result replaces the load's, so the returned result reflects only the
            // save.
            defaultFilterSettingsDalService.SaveSettings(defaultFilterSettings, PVContextLevel.DataBase, out businessResult);
        }


        #endregion

        #region DataSetLabel

        #region InitializeDataSetLabel

        /// <summary>
        /// Initialiser le nom de la source de données en utilisant la balise initializationInfo
        /// </summary>
        /// <param name="initializationInfo">Information d'initialisation de la base</param>
        /// <returns>resultat de l'opération</returns>
        public BusinessResult<string> InitializeDataSetLabel(DataBaseInitializationInfo initializationInfo)
        {
            ParameterHelper.CheckNullParameter(initializationInfo, nameof(initializationInfo));
            BusinessResult<string> businessResult = new BusinessResult<string>();
            // The label update's result is merged into a typed result.
            businessResult.Merge(CommonDalService.UpdateDataSetLabel(initializationInfo.DataSetLabel));
            // Value is set to the supplied label even when the update recorded a violation.
            businessResult.Value = initializationInfo.DataSetLabel;
            return businessResult;
        }
        #endregion
        #endregion

        #region Mobilité

        /// <summary>
        /// Récupère les InitializationInfos pour la mobilité organisme
        /// </summary>
        /// <param name="businessResult">Retourne les données propres à l'utilisateur actuel</param>
        /// <returns>Identifiant de la société principale</returns>
        public SilentInitializationInfos GetOrganismMobilitySilentInitializationInfos(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var initInfos = new SilentInitializationInfos();
            // Infos are gathered in dependency order, and any violation returns null, discarding
            // what was gathered so far.
            initInfos.UserInitializationInfo = GetOrganismMobilityUserInitializationInfo(businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            initInfos.LicenceInitializationInfo = GetOrganismMobilityLicenceInitializationInfo(businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            initInfos.CompanyInitializationInfo = GetOrganismMobilityCompanyInitializationInfo(businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            initInfos.CompanyLaborInitializationInfo = GetOrganismMobilityCompanyLaborInitializationInfo(businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }


            // The company labor's id is passed as the third id linked to the administrator role.
            initInfos.RoleInitializationInfo = GetOrganismMobilityRoleInitializationInfo(initInfos.CompanyLaborInitializationInfo.CompanyLabor.Id, businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            // The main company ids become the company list of the client default filter.
            initInfos.DefaultFilterSettingsInitializationInfo = GetOrganismMobilityDefaultFilterSettingsInitializationInfo(initInfos.CompanyInitializationInfo.Companies.Select(company => company.Id).ToList(), businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }


            // The harvest year info is the one matching that filter's HarvestYearId.
            initInfos.HarvestYearInitializationInfo = GetOrganismMobilityHarvestYearInitializationInfo(initInfos.DefaultFilterSettingsInitializationInfo.ClientDefaultFilterSettings, businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }


            initInfos.DomainDataInitializationInfo = GetOrganismMobilityDomainDataInitializationInfo(businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="HarvestYearInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="defaultFilterSettings">filtre par défaut</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="DefaultFilterSettingsInitializationInfo"/></returns>
        private static HarvestYearInitializationInfo GetOrganismMobilityHarvestYearInitializationInfo(DefaultFilterSettings defaultFilterSettings, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            BusinessResult br;
            HarvestYearCollection harvestYears = new InputHarvestYearService().LoadHarvestYears(defaultFilterSettings, out br);
            businessResult.Merge(br);

            if (businessResult.HasViolations())
            {
                return null;
            }
            // First requires a match: when no loaded harvest year has the filter's HarvestYearId,
            // it throws rather than returning null.
            return new HarvestYearInitializationInfo { HarvestYear = harvestYears.First(item => item.Id == defaultFilterSettings.HarvestYearId) };
        }

        /// <summary>
        /// Récupère l'objet <see cref="DefaultFilterSettingsInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="companyIds">Liste d'identifiant de sociétés à modifier</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="DefaultFilterSettingsInitializationInfo"/></returns>
        private static DefaultFilterSettingsInitializationInfo GetOrganismMobilityDefaultFilterSettingsInitializationInfo(List<Guid> companyIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(companyIds, "companyIds");
            BusinessResult br;
            DefaultFilterSettingsInitializationInfo defaultFilterSettingsInitializationInfo = new DefaultFilterSettingsInitializationInfo();
            // The client-level default filter is loaded and then adjusted in place.
            defaultFilterSettingsInitializationInfo.ClientDefaultFilterSettings = new SettingsService().LoadDefaultFilter(PVContextLevel.Client, out br);
            businessResult.Merge(br);

            if (businessResult.HasViolations())
            {
                return null;
            }

            // The filter keeps only the given company ids and gets empty farm group and farm
            // lists.
            defaultFilterSettingsInitializationInfo.ClientDefaultFilterSettings.CompanyIds = companyIds;
            defaultFilterSettingsInitializationInfo.ClientDefaultFilterSettings.FarmGroupIds = new List<Guid>();
            defaultFilterSettingsInitializationInfo.ClientDefaultFilterSettings.FarmIds = new List<Guid>();


            return defaultFilterSettingsInitializationInfo;
        }

        /// <summary>
        /// Récupère l'objet <see cref="RoleInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="thirdId">identifiant du third de l'utilisateur à rattacher au rôle système </param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="RoleInitializationInfo"/></returns>
        private static RoleInitializationInfo GetOrganismMobilityRoleInitializationInfo(Guid thirdId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            BusinessResult br;
            RoleCollection roles = new InputRoleService().LoadRoles(out br);
            businessResult.Merge(br);
            if (businessResult.HasViolations())
            {
                return null;
            }

            // Rôle Système -> Administator - avec le Third actuel (la coop) 
            Role adminRole = roles.FirstOrDefault(item => item.IsSystem == 1);
            // The first system role found is linked to the given third and the current user and
            // becomes the only role in the info, so InitializeRoles saves just that role and
            // builds no defaults.
            adminRole.ThirdUsers = new ThirdUserCollection { new ThirdUser { ThirdId = thirdId, UserId = new Guid(ServiceContext.Current.UserId) } };
            RoleInitializationInfo initInfos = new RoleInitializationInfo() { Roles = new RoleCollection { adminRole } };
            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="CompanyLaborInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="CompanyLaborInitializationInfo"/></returns>
        private static CompanyLaborInitializationInfo GetOrganismMobilityCompanyLaborInitializationInfo(BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            CompanyLaborInitializationInfo initInfos = new CompanyLaborInitializationInfo();
            BusinessResult br = new BusinessResult();
            // The current third's id drives the company labor load.
            Guid currentThirdId = PVContextService.GetCurrentThird(null, br);
            businessResult.Merge(br);
            if (businessResult.HasViolations())
            {
                return null;
            }

            // The company labor is loaded with its third description only.
            initInfos.CompanyLabor = new InputCompanyLaborService().LoadCompanyLabor(currentThirdId, CompanyLaborInfoLevels.ThirdDescription, out br);
            businessResult.Merge(br);
            if (businessResult.HasViolations())
            {
                return null;
            }

            // The postal address is cut down to its ISO country code, so every other address field
            // is dropped from the info.
            string countryCode = initInfos.CompanyLabor.ThirdDescription.PostalAddress.CountryCodeISO;
            initInfos.CompanyLabor.ThirdDescription.PostalAddress = new PostalAddress() { CountryCodeISO = countryCode };

            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="CompanyInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="CompanyInitializationInfo"/></returns>
        private static CompanyInitializationInfo GetOrganismMobilityCompanyInitializationInfo(BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            CompanyInitializationInfo initInfos = new CompanyInitializationInfo();
            // Main companies are requested with third description, description and aspects.
            StreamResponse response = new InputCompanyStreamingService().LoadCompanies(new RequestCompanyParameters { CompanyKind = CompanyKind.MainCompany, InfoLevel = CompanyInfoLevels.ThirdDescription | CompanyInfoLevels.Description, LoadAspect = true });
            // The stream's companies are copied into a new CompanyCollection before the response
            // result is merged.
            initInfos.Companies = new CompanyCollection(((CompanyStream)response.Stream).Companies);
            businessResult.Merge(response.Br);
            if (businessResult.HasViolations())
            {
                return null;
            }

            if (initInfos.Companies.Count > 1)
            {
                // With more than one company, only those whose CompanyKindId equals the
                // MainCompany value are kept; a lone company is kept whatever its kind.
                initInfos.Companies.RemoveAll(item => item.Description.CompanyKindId != Convert.ToInt32(EnumHelperPV.StringValueOf(CompanyKind.MainCompany), CultureInfo.InvariantCulture));
            }


            foreach (var third in initInfos.Companies)
            {


                // As for the company labor, each company's address keeps only its country code.
                string countryCode = third.ThirdDescription.PostalAddress.CountryCodeISO;
                third.ThirdDescription.PostalAddress = new PostalAddress() { CountryCodeISO = countryCode };
            }



            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="LicenceInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="LicenceInitializationInfo"/></returns>
        private static LicenceInitializationInfo GetOrganismMobilityLicenceInitializationInfo(BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            LicenceInitializationInfo initInfos = new LicenceInitializationInfo();

            // The secondary licence for the given number is copied in full into a new
            // MemoryStream, using the source stream's length.
            var stream = SecondaryLicencesHelper.GetSecondaryLicence(395);
            initInfos.LicenceStream = new MemoryStream();
            IO.StreamHelper.CopyStream(stream, initInfos.LicenceStream, stream.Length);
            // The copy is rewound so readers start at the first byte.
            initInfos.LicenceStream.Seek(0, SeekOrigin.Begin);

            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="UserInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="UserInitializationInfo"/></returns>
        private static UserInitializationInfo GetOrganismMobilityUserInitializationInfo(BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            UserInitializationInfo initInfos = new UserInitializationInfo();
            BusinessResult br;
            // The current user id from the service context must parse as a Guid.
            initInfos.User = UserDirectoryManager.DirectoryService.GetUser(new Guid(ServiceContext.Current.UserId), out br);
            businessResult.Merge(br);
            if (businessResult.HasViolations())
            {
                return null;
            }
            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="DomainDataInitializationInfo"/> lié à la mobilié
        /// </summary>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>L'objet <see cref="DomainDataInitializationInfo"/></returns>
        private static DomainDataInitializationInfo GetOrganismMobilityDomainDataInitializationInfo(BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            DomainDataInitializationInfo initInfos = new DomainDataInitializationInfo();

            BusinessResult<SheetBusinessKindCollection> sheetBusinessKinds = null;

            // Sheet data sources are loaded through LoadNoSync into the shared result.
            initInfos.SheetDataSources = new SheetDataSourceDalService().LoadNoSync(new FilterBase(), businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            sheetBusinessKinds = SheetBusinessKindDalService.LoadSheetBusinessKinds(new SheetBusinessKindFilter { FilterInfoLevels = FilterInfoLevels.All, ApplyRights = false, SheetBusinessKindInfoLevel = SheetBusinessKindInfoLevels.Full }, LoadingLevel.All);
            businessResult.Merge(sheetBusinessKinds);
            if (businessResult.HasViolations())
            {
                return null;
            }

            initInfos.SheetBusinessKinds = sheetBusinessKinds.Value;
            // Only user business kinds are kept; those with IsUser equal to 0 are removed.
            initInfos.SheetBusinessKinds.RemoveAll(item => item.IsUser == 0);

            initInfos.SheetCategories = new SheetCategoryDalService().LoadSheetCategories(new SheetCategoryFilter { FilterInfoLevels = FilterInfoLevels.All }, businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }
            // System categories are removed, leaving only categories that InitializeSheets will
            // add.
            initInfos.SheetCategories.RemoveAll(item => item.IsSystem == 1);

            initInfos.Sheets = new SheetDalService().LoadSheets(new SheetFilter { FilterInfoLevels = FilterInfoLevels.All, ApplyRights = false }, businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }
            // System sheets are removed the same way.
            initInfos.Sheets.RemoveAll(item => item.IsSystem == 1);


            // The loaded maps are later written back as given by InitializeConfigMaps, keeping
            // their category ids.
            initInfos.Maps = new ConfigMapService().LoadAllConfigMap(false, new ConfigMapFilter { FilterInfoLevels = FilterInfoLevels.All }, out var mapBus);
            businessResult.Merge(mapBus);
            if (businessResult.HasViolations())
            {
                return null;
            }

            // Empty but non-null collections make InitializeDomainData skip the treatment kind
            // duplication and every aspect duplication.
            initInfos.TreatmentKinds = new TreatmentKindCollection();
            initInfos.Aspects = new AspectCollection();

            return initInfos;
        }

        /// <summary>
        /// Récupère l'objet <see cref="List"/> de <see cref="SyncVersionsInitializationInfo"/> lié à la mobilié
        /// </summary>
        public BusinessResult<List<SyncVersionsInitializationInfo>> LoadSyncVersionsInitializationInfos()
        {
            BusinessResult<List<SyncVersionsInitializationInfo>> businessResult = new BusinessResult<List<SyncVersionsInitializationInfo>>();

            // The last referential sync version is loaded first and merged into the typed result.
            var lastReferentialSyncVersion = SynchroDalService.LoadLastReferentialSyncVersion();
            businessResult.Merge(lastReferentialSyncVersion);
            if (businessResult.IsSuccess)
            {
                // Only on success is the result replaced by the infos loaded for that version;
                // otherwise the merged failure is returned with no value.
                businessResult = SynchroDalService.LoadSyncVersionsInitializationInfo(lastReferentialSyncVersion.Value);
            }
            return businessResult;
        }
        /// <summary>
        /// Permet d'ajouter une version de la table RefResouce pour la synchronisation ascendante
        /// On passe la referentialVersion avec Assembly.GetExecutingAssembly().GetName().Version.ToString()
        /// </summary>
        /// <param name="applicationVersion">nom de la version avec le nom restitué par le assembly.getExecutingAssembly()getname le version</param>
        public BusinessResult AddReferentialSyncVersion(Version applicationVersion)
        {
            // Delegates to SynchroDalService and returns its result unchanged.
            return SynchroDalService.AddReferentialSyncVersion(applicationVersion);
        }

        #endregion
        #region UpdateDatabaseCompatibilityLevel

        /// <summary>
        /// Modifie la valeur du niveau de compatibilité de la base
        /// </summary>
        public BusinessResult UpdateDatabaseCompatibilityLevel()
        {
            using (var connect = new Connect())
            {
                // The Connect is used only to learn the current database name, which is passed on;
                // it is disposed when the call returns.
                return CommonDalService.UpdateDatabaseCompatibilityLevel(connect.CurrentConnection.Database);
            }
        }
        #endregion
    }
}
