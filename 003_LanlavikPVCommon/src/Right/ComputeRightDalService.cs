/*
 * Builds and caches, for each signed-in user, the list of FunctionPV entries that describe that
 * user's rights, and also reads and writes the PV.Licence commercial-module flags, the module
 * update rules and the licence volume counts. GetFunctions is the entry point for rights. It reads
 * the user's RightCacheId from PV.Users and reuses the FunctionManager held in MemoryCache.Default
 * when that manager already holds a function with that id. Otherwise it calls LoadAllFunctions,
 * which chains the country, user, available-task and technical-right loaders and stops with null
 * at the first failure. Storing a new id through UpdateRightCacheId therefore forces the next
 * GetFunctions call to rebuild. The loaders take the user id, domain and installed licence from
 * ServiceContext.Current, and SQL errors are analyzed into a BusinessResult that callers check
 * before going on.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Task;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Transactions;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Groups static and instance data-access helpers; the class declares no fields, so all state
    /// comes from arguments, ServiceContext.Current and the database.
    /// </summary>
    public class ComputeRightDalService
    {
        /// <summary>
        /// Returns, in order, the country, user-info and available-tasks entries followed by the
        /// functions converted from the technical role rights, or a single THIRDPARTY entry for a
        /// partner in third consumption mode. Any loader failure returns null with the errors left
        /// in businessResult.
        /// </summary>
        public static List<FunctionPV> LoadAllFunctions(RightFilter rightFilter, ConnectBase connect, BusinessResult businessResult)
        {
            // A null businessResult is replaced by a local one, so the null returns below still
            // signal failure but the caller cannot read the reasons.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            List<FunctionPV> result = new List<FunctionPV>();
            // The partner lookup is best effort: any exception, including the AggregateException
            // that .Result raises when the asynchronous call fails, is caught and the method falls
            // through to the database-driven path below.
            try
            {
                // A new HttpClient is created for each call and disposed when the block ends, so
                // the adapter built on it must not outlive this block.
                using (HttpClient httpClient = new HttpClient())
                {
                    var _aCLAdapter = new ACLAdapter(new ApiClientHelper(new InternalServiceSideHttpRequestHelper(), httpClient));
                    // .Result blocks the calling thread until the asynchronous partner request
                    // completes.
                    var partner = _aCLAdapter.GetPartnerFromAutenticatedUserAsync().Result;
                    // A third consumption mode short-circuits all rights loading: the caller
                    // receives a list holding only the THIRDPARTY entry, which GetFunctions
                    // recognises in order to skip computed functions.
                    if (partner.DataConsumptionModeCode.ToDataConsumptionModes() == Lanlavik.PV.APISoapAdapter.DataConsumptionModes.Third)
                    {
                        result.Add(new FunctionPV()
                        {
                            Id = "THIRDPARTY",
                            Label = "Utilisateur en mode consommation Tierce. Appel fait par un partenaire, on ouvre tous les droits"
                        });

                        return result;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Each loader below writes errors into the same businessResult; checking IsSuccess
            // after every call stops at the first failure, so no later loader runs once a
            // violation is recorded.
            CountryInfoFunction countryInfoFunction = LoadCountryInfoFunction(connect, businessResult);
            if (countryInfoFunction == null || !businessResult.IsSuccess)
            {
                return null;
            }

            result.Add(countryInfoFunction);

            UserInfoFunction userInfoFunction = LoadUserInfoFunction(connect, businessResult);
            if (userInfoFunction == null || !businessResult.IsSuccess)
            {
                return null;
            }

            result.Add(userInfoFunction);

            AvailableTasksPVFunctionPV availableTasksPVFunctionPV = LoadAvailableTasksPVFunction(connect, businessResult);
            if (availableTasksPVFunctionPV == null || !businessResult.IsSuccess)
            {
                return null;
            }

            result.Add(availableTasksPVFunctionPV);

            // The licence passed to the technical-right query is assembled from solution settings,
            // not read from PV.Licence; of the four calls only GetSolutionCommercialModuleKinds
            // takes businessResult, so the single IsSuccess check after the four assignments
            // covers it.
            PVLicence licence = new PVLicence();
            licence.Activities = FunctionManagerServerHelper.GetSolutionActivityKinds(true);
            licence.CommercialModules = FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult);
            licence.CountryCode = FunctionManagerServerHelper.GetSolutionCountryCode();
            licence.CustomerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // RightKinds.AllRights with RightInfoLevels.RightIdOnly asks for every kind of
            // technical role right down to its right id; the query also receives rightFilter and
            // the licence built above.
            List<TechnicalRoleRight> computedTechnicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                RightKinds.AllRights, null, null, null, rightFilter, RightInfoLevels.RightIdOnly, licence, connect, businessResult);
            if (computedTechnicalRoleRights == null || !businessResult.IsSuccess)
            {
                return null;
            }

            // On enleve les TR de l'organisme s'ils sont redéfinis par un TR de licence personnelle
            IEnumerable<int> personalLicenceRightIds = computedTechnicalRoleRights.Where(item => (item.Kind & TechnicalRightKinds.FromPersonalLicenceActivity) == TechnicalRightKinds.FromPersonalLicenceActivity && item.RightId.HasValue)
                                                                                  .Select(personalItem => personalItem.RightId.Value);

            // Example: rows (RightId 12, personal licence), (RightId 12, organism) and (RightId
            // 15, organism) give personal ids {12}; RemoveAll drops the organism row for 12 and
            // keeps the row for 15 and the personal row. Rows without a RightId are never removed.
            if (!personalLicenceRightIds.IsNullOrEmpty())
            {
                computedTechnicalRoleRights.RemoveAll(item => ((item.Kind & TechnicalRightKinds.FromPersonalLicenceActivity) != TechnicalRightKinds.FromPersonalLicenceActivity) && item.RightId.HasValue && personalLicenceRightIds.Contains(item.RightId.Value));
            }

            // Conversion reports through its own BusinessResult, which is merged into
            // businessResult only on the failure path.
            BusinessResult functionBusinessResult;
            List<FunctionPV> functions = new RightRuleCommonService().ConvertTechnicalRoleRightsToFunctions(rightFilter, computedTechnicalRoleRights, connect, out functionBusinessResult);
            if (functions == null || !functionBusinessResult.IsSuccess)
            {
                businessResult.Merge(functionBusinessResult);
                return null;
            }

            // Converted functions come last, after the three fixed information entries added
            // above.
            result.AddRange(functions);
            return result;
        }

        /// <summary>
        /// Reads the solution country's managed id, its unit system and its current currency (the
        /// CountryCurrency row with no EndDate) in a transaction of its own, then merges that
        /// session's outcome into businessResult. The object is created before the first Read, so a
        /// country with no matching row still yields a non-null CountryInfoFunction whose Id and
        /// other fields are unset; with several rows, the last row read wins.
        /// </summary>
        public static CountryInfoFunction LoadCountryInfoFunction(ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            BusinessResult localBusinessResult = new BusinessResult();
            CountryInfoFunction result = null;
            // The currency symbol and label columns are produced by
            // SqlQueryService.GetResourceString, whose second arguments give the column names that
            // are read back below.
            string sqlQuery = @"   SELECT 
                                                PV_System.Country.ManagedCountryId as ManagedCountryId,
                                                PV_System.Country.UnitSystemKindCode," + SqlQueryService.GetResourceString("SymbolResourceId", "CurrencySymbol") + ", " + SqlQueryService.GetResourceString("ResourceId", "CurrencyLabel") + @", IW.Currency.Id
                                            FROM PV_System.Country
                                            INNER JOIN IW.CountryCurrency ON IW.CountryCurrency.CountryId = PV_System.Country.Code AND IW.CountryCurrency.EndDate IS NULL
                                            INNER JOIN IW.Currency ON IW.Currency.Id = IW.CountryCurrency.CurrencyId
                                            WHERE PV_System.Country.Code = @CountryCode
                                            AND PV_System.Country.DomainId = @DomainId;";

            // RequiresNew runs this read in its own transaction, and localBusinessResult isolates
            // its errors, so Complete depends only on this query and not on earlier failures in
            // the caller's businessResult.
            using (DataAccessSession<SqlDataExceptionHandler<CountryInfoFunction>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<CountryInfoFunction>>(connect, TransactionScopeOption.RequiresNew, localBusinessResult))
            {
                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode(), false));
                    using (DataAccessReaderResult dataReader = dbCommand.ExecuteReader())
                    {
                        result = new CountryInfoFunction();
                        while (dataReader.Read())
                        {
                            // The identity fields are set inside the loop, so they are written
                            // only when at least one row is read.
                            result.Id = "CountrySolution";
                            result.Label = "Informations de la solution de l'utilisateur";
                            result.RightType = RightType.Function;
                            result.ManagedCountryId = SqlQueryService.GetIntFromDataReader(dataReader, "ManagedCountryId");
                            result.UnitSystemKind = SqlQueryService.GetStringFromDataReader(dataReader, "UnitSystemKindCode").EnumValueOf<UnitSystemKind>();
                            result.MainCurrency = new Currency();
                            result.MainCurrency.CurrencySymbol = SqlQueryService.GetStringFromDataReader(dataReader, "CurrencySymbol");
                            result.MainCurrency.CurrencyLabel = SqlQueryService.GetStringFromDataReader(dataReader, "CurrencyLabel");
                            result.MainCurrency.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Id");
                        }
                    }
                }
                // Complete commits only when this query succeeded; the merge below runs either
                // way, so the caller sees any failure.
                if (localBusinessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
                businessResult.Merge(localBusinessResult);
            }
            return result;
        }

        /// <summary>
        /// Returns true when the user, through the UserRole_Third and Third links in the current
        /// domain, holds at least one role flagged IsSystem. The IF EXISTS form returns exactly one
        /// row containing 1 or 0.
        /// </summary>
        public static bool CheckUserAdministrator(Guid userId, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userId, nameof(userId));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            bool result = false;
            using (DataAccessSession<SqlDataExceptionHandlerRole> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerRole>(connect, businessResult))
            {
                string sqlQuery = @"IF EXISTS (SELECT PV.UserRole.IsSystem
                                        FROM PV.UserRole
                                        INNER JOIN PV.UserRole_Third ON (PV.UserRole.Id = PV.UserRole_Third.UserRoleId AND PV.UserRole.DomainId = PV.UserRole_Third.DomainId)
                                        INNER JOIN PV.Third ON (PV.UserRole_Third.ThirdId = PV.Third.Id AND PV.UserRole_Third.DomainId = PV.Third.DomainId)
                                        INNER JOIN PV.Users ON (PV.Third.UserId = PV.Users.Id AND PV.Third.DomainId = PV.Users.DomainId)
                                        WHERE PV.UserRole.DomainId = @DomainId
                                        AND PV.Users.Id = @UserId
                                        AND PV.UserRole.IsSystem = 1)
                            SELECT 1
                            ELSE
                            SELECT 0;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    // The comparison with 1 is false for 0 and for a null result, so any answer
                    // other than an explicit 1 means not administrator.
                    result = dbCommand.ExecuteScalar().CommandResultAsInt == 1;
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Describes the connected user: third id, third user kind, attached moral third kind,
        /// admin flag, and whether the user acts as Administrator or Operator. When no third user
        /// exists for the connection, it returns defaults derived only from the solution customer
        /// kind and makes no further query. Otherwise it runs four lookups and returns null when
        /// businessResult reports a failure after them.
        /// </summary>
        public static UserInfoFunction LoadUserInfoFunction(ConnectBase connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            UserInfoFunction result = new UserInfoFunction();
            result.Id = "UserInfos";
            result.Label = "Informations sur le tiers utilisateur connecté";

            // Check d'existence du Third user en fonction des informations de connexion de l'utilisateur
            Progiciel.Data.Domain.User serviceContextThirdUser = new Progiciel.Data.Domain.User();
            // new Guid throws FormatException when ServiceContext.Current.UserId is not a Guid
            // string; the other current-user lookups below use the same conversion.
            serviceContextThirdUser.Id = new Guid(ServiceContext.Current.UserId);
            serviceContextThirdUser.Domain = new DomainDescription();
            serviceContextThirdUser.Domain.Id = ServiceContext.Current.DomainId;

            BusinessResult thirdUserExistBusinessResult;
            // The outcome goes to a separate BusinessResult, so a missing third user only selects
            // the branch below and never becomes an error in the caller's businessResult.
            AuthenticationRuleService.CheckThirdUserExist(serviceContextThirdUser, connect, out thirdUserExistBusinessResult);

            // Customer kind de la solution courante
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();

            // Sans tiers utilisateur, on met par défaut des ThirdUserKind par rapport au CustomerKind de la solution courante
            if (!thirdUserExistBusinessResult.IsSuccess)
            {
                result.ThirdId = Guid.Empty;

                // Defaults by customer kind: Farmer gives None and None, Company gives Farm and
                // BackOffice, and InforesPrevent or InforesPreventPRO give Company and Customer.
                // Any other kind keeps the type defaults for ThirdUserKind and
                // CurrentUserAttachedMoralThirdKind.
                switch (customerKind)
                {
                    case CustomerKind.Farmer:
                        result.ThirdUserKind = ThirdUserKind.None;
                        result.CurrentUserAttachedMoralThirdKind = MoralThirdKind.None;
                        break;
                    case CustomerKind.Company:
                        result.ThirdUserKind = ThirdUserKind.Farm;
                        result.CurrentUserAttachedMoralThirdKind = MoralThirdKind.BackOffice;
                        break;
                    case CustomerKind.InforesPrevent:
                    case CustomerKind.InforesPreventPRO:
                        result.ThirdUserKind = ThirdUserKind.Company;
                        result.CurrentUserAttachedMoralThirdKind = MoralThirdKind.Customer;
                        break;
                }

                // Without a third user, the connection is always treated as Administrator,
                // whatever the customer kind.
                result.UserKind = UserKind.Administrator;

                return result;
            }

            // The remaining lookups report into businessResult; a failure returns null from this
            // method, which LoadAllFunctions treats as a load failure.
            result.IsUserAdmin = PVContextService.GetCurrentUserIsAdmin(connect, businessResult);
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // GetCurrentThird has no check of its own; an error it records is caught by the
            // IsSuccess test after the next lookup, which still runs first.
            result.ThirdId = PVContextService.GetCurrentThird(connect, businessResult);

            result.CurrentUserAttachedMoralThirdKind = GetCurrentUserAttachedMoralThirdKind(connect, businessResult);
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // GetCurrentThirdUserKind throws InvalidOperationException, instead of reporting
            // through businessResult, when the user's third is neither a company labor nor a farm
            // labor.
            result.ThirdUserKind = GetCurrentThirdUserKind(connect, businessResult);
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            // Un service back office est toujours de type administrateur
            if (((customerKind == CustomerKind.InforesPrevent || customerKind == CustomerKind.InforesPreventPRO) && result.ThirdUserKind == ThirdUserKind.Company) ||
                (customerKind == CustomerKind.Company && result.ThirdUserKind == ThirdUserKind.Farm))
            {
                // Example: an InforesPreventPRO solution whose user is a company labor (Company)
                // gives Administrator; the same solution with a farm labor user, or any Farmer
                // solution, gives Operator.
                result.UserKind = UserKind.Administrator;
            }
            else
            {
                result.UserKind = UserKind.Operator;
            }

            return result;
        }

        /// <summary>
        /// Prefers the UserInfos function already held by functionManagerServer and queries the
        /// database through LoadUserInfoFunction only when that function is absent or is not a
        /// UserInfoFunction; a null businessResult is replaced only on that path.
        /// </summary>
        public static UserKind GetUserKind(Lanlavik.Rights.FunctionManagerBase functionManagerServer, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            UserInfoFunction userInfoFunction = functionManagerServer.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
            {
                if (businessResult == null)
                {
                    businessResult = new BusinessResult();
                }
                userInfoFunction = ComputeRightDalService.LoadUserInfoFunction(connect, businessResult);
            }
            return userInfoFunction.UserKind;
        }

        /// <summary>
        /// Wraps the task ids returned by TaskPVDalService.GetAvailableTasksPV in an
        /// AvailableTasksPVFunctionPV. The ids are assigned before the success check, but the
        /// object is discarded and null is returned when the merged businessResult reports failure,
        /// including a failure recorded before this call.
        /// </summary>
        private static AvailableTasksPVFunctionPV LoadAvailableTasksPVFunction(ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));

            AvailableTasksPVFunctionPV availableTasksPVFunctionPV = new AvailableTasksPVFunctionPV();

            // GetAvailableTasksPV returns its own BusinessResult; merging it below is what turns a
            // task-loading failure into a null return.
            BusinessResult<List<Guid>> localBusinessResult = TaskPVDalService.GetAvailableTasksPV(connect);
            availableTasksPVFunctionPV.Id = "AvailableTasksPVFunction";
            availableTasksPVFunctionPV.Label = "Informations sur le tiers utilisateur connecté";
            availableTasksPVFunctionPV.AvailableTasksPVIds = localBusinessResult.Value;
            businessResult.Merge(localBusinessResult);
            if (!businessResult.IsSuccess)
            {
                return null;
            }

            return availableTasksPVFunctionPV;
        }

        /// <summary>
        /// Tells whether one commercial module is enabled in PV.Licence for the installed licence.
        /// The module's column is chosen by EnumHelper.GetDataValue and read as a nullable
        /// smallint. A missing row gives false, and a SqlException is analyzed into businessResult.
        /// </summary>
        public static bool VerifyAuthorizedModule(CommercialModuleKinds commercialModule, bool mainLicence, BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            bool authorizedModule = false;

            string sqlQuery = @"   SELECT PV.Licence." + EnumHelper.GetDataValue(commercialModule) + @"    
                                            FROM PV.Licence
                                            WHERE PV.Licence.ClientId = @ClientId
                                            AND PV.Licence.DomainId = @DomainId;";

            // The null-conditional operator also covers a missing ServiceContext.Current; both
            // cases return true without touching the database.
            InstalledLicence installedLicence = ServiceContext.Current?.InstalledLicence;
            if (installedLicence == null)
            {
                return true;
            }

            // connectLocal comes from DalHelper.GetConnectLocal(connect) and is handed back with
            // connect to DisposeConnectLocal in finally, so it is released on every exit path,
            // including a SqlException.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand dbCommand = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // With mainLicence the provider's row is read through ProviderClientId;
                        // otherwise the installed licence's own ClientId row is used.
                        if (mainLicence)
                        {
                            dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ClientId", installedLicence.ProviderClientId));
                        }
                        else
                        {
                            dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ClientId", installedLicence.ClientId));
                        }

                        dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CommercialModule", EnumHelper.GetDataValue(commercialModule)));
                        using (SqlDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                short? value = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, EnumHelper.GetDataValue(commercialModule));
                                // value ?? 0 maps NULL to 0, so only a stored 1 authorizes; with
                                // several rows, the last one decides.
                                authorizedModule = (value ?? 0) == 1;
                            }
                        }
                    }
                    // The scope commits only when businessResult holds no violations, so a
                    // violation recorded earlier by the caller also prevents the commit.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<AuthorizedCommercialModulesFunction>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return authorizedModule;
        }

        /// <summary>
        /// Builds the AuthorizedCommercialModules function. Each of the seven PV.Licence flag
        /// columns either authorizes or forbids its module. Each module of the installed licence,
        /// or of its provider licence when mainLicence is set and one exists, is then added unless
        /// it was forbidden. Returns null when a SqlException occurs.
        /// </summary>
        public AuthorizedCommercialModulesFunction LoadAuthorizedModuleFunction(bool mainLicence, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));

            AuthorizedCommercialModulesFunction result = null;

            // SpreadPlan and MaintEquip are wrapped in ISNULL(...,0), so a NULL there counts as
            // forbidden; the other five columns are read as stored.
            string sqlQuery = @"   SELECT 
                                                PV.Licence.MultiComp,
                                                PV.Licence.MultiFarm, 
                                                PV.Licence.MultiUser, 
                                                PV.Licence.Map, 
                                                PV.Licence.ExtInput,
                                                ISNULL(PV.Licence.SpreadPlan,0) as SpreadPlan,
                                                ISNULL(PV.Licence.MaintEquip,0) as MaintEquip
                                            FROM PV.Licence
                                            WHERE PV.Licence.ClientId = @ClientId
                                            AND PV.Licence.DomainId = @DomainId;";

            // The scope and connection are handled as in VerifyAuthorizedModule: the local
            // connection goes back through DisposeConnectLocal in finally whatever happens.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand dbCommand = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        InstalledLicence installedLicence = ServiceContext.Current.InstalledLicence;

                        if (mainLicence)
                        {
                            dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ClientId", installedLicence.ProviderClientId));
                        }
                        else
                        {
                            dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ClientId", installedLicence.ClientId));
                        }

                        using (SqlDataReader dataReader = dbCommand.ExecuteReader())
                        {
                            // forbiddenCommercialModules collects the flags whose column was not
                            // 1. It starts at 0, so with no matching licence row nothing is
                            // forbidden and every module of the licence is authorized below.
                            CommercialModuleKinds forbiddenCommercialModules = 0;

                            result = new AuthorizedCommercialModulesFunction();
                            result.Id = "AuthorizedCommercialModules";
                            result.Label = "Modules autorisés de la solution de l'utilisateur";
                            result.RightType = RightType.Function;
                            while (dataReader.Read())
                            {
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiFarm"), CommercialModuleKinds.MFARM, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiComp"), CommercialModuleKinds.MCOMP, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiUser"), CommercialModuleKinds.MUSER, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "Map"), CommercialModuleKinds.MAP, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "ExtInput"), CommercialModuleKinds.EXTINPUT, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "SpreadPlan"), CommercialModuleKinds.SPREADPLAN, result, ref forbiddenCommercialModules);
                                InitializeAuthorizedAndForbiddenCommercialModules(SqlQueryService.GetSmallIntFromDataReader(dataReader, "MaintEquip"), CommercialModuleKinds.MAINTEQUIP, result, ref forbiddenCommercialModules);

                            }

                            ModuleCollection modules;
                            // The module list follows the provider licence only when mainLicence
                            // is set and a provider licence exists; otherwise the installed
                            // licence's own modules are used.
                            if (mainLicence && installedLicence.ProviderLicence != null)
                            {
                                modules = installedLicence.ProviderLicence.Modules;
                            }
                            else
                            {
                                modules = installedLicence.Modules;
                            }

                            // Example: MultiFarm = 1 and Map = 0 put MFARM in Modules and MAP in
                            // the forbidden set. A licence module whose code converts to MAP is
                            // then skipped, one converting to MFARM is already present and left as
                            // is, and one converting to PURCHFARM, which has no column in this
                            // query, is added.
                            foreach (Module module in modules)
                            {
                                // Both tests compare all bits of the converted value, so a module
                                // is skipped only when every one of its bits is forbidden, and it
                                // is added only when at least one of its bits is still missing
                                // from Modules.
                                if ((forbiddenCommercialModules & module.Code.EnumValueOf<CommercialModuleKinds>()) != module.Code.EnumValueOf<CommercialModuleKinds>())
                                {
                                    if ((result.Modules & module.Code.EnumValueOf<CommercialModuleKinds>()) != module.Code.EnumValueOf<CommercialModuleKinds>())
                                    {
                                        result.Modules |= module.Code.EnumValueOf<CommercialModuleKinds>();
                                    }
                                }
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The result is reset to null after analysis, so callers never receive a
                    // partly filled function alongside a recorded SQL error.
                    new SqlDataExceptionHandler<AuthorizedCommercialModulesFunction>().Analyze(sqlException, businessResult);
                    result = null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return result;
        }

        /// <summary>
        /// Only the value 1 authorizes, by setting the flag on the function's Modules. Any other
        /// value, such as 0 or 2, adds the flag to the forbidden set passed by reference so that
        /// the caller's later filter sees it.
        /// </summary>
        private static void InitializeAuthorizedAndForbiddenCommercialModules(int dataReaderValue, CommercialModuleKinds commercialModuleKinds, AuthorizedCommercialModulesFunction authorizedCommercialModulesFunction, ref CommercialModuleKinds forbiddenCommercialModules)
        {
            if (dataReaderValue == 1)
            {
                authorizedCommercialModulesFunction.Modules |= commercialModuleKinds;
            }
            else
            {
                forbiddenCommercialModules |= commercialModuleKinds;
            }
        }

        /// <summary>
        /// In a Company solution the user is always attached to the back office and no query is
        /// made; otherwise the kind comes from the company that the current user's third works for.
        /// </summary>
        public static MoralThirdKind GetCurrentUserAttachedMoralThirdKind(ConnectBase connectBase, BusinessResult businessResult)
        {
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Company)
            {
                return MoralThirdKind.BackOffice;
            }
            return GetUserAttachedMoralThirdKind(new Guid(ServiceContext.Current.UserId), connectBase, businessResult);
        }

        /// <summary>
        /// Looks up the CompanyKindId of the company linked to the user's third through
        /// CompanyLabor. Creator maps to Partner, Structure maps to Customer, and any other company
        /// kind keeps the default Customer. When no row or an empty value comes back, the user is
        /// treated as BackOffice.
        /// </summary>
        private static MoralThirdKind GetUserAttachedMoralThirdKind(Guid userId, ConnectBase connect, BusinessResult businessResult)
        {
            MoralThirdKind result = MoralThirdKind.Customer;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The session uses the caller's connection and reports SQL errors into businessResult,
            // which is a fresh local one when null was passed.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string sqlQuery = @"SELECT PV.Company.CompanyKindId
                                FROM PV.Third
                                INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.CompanyLabor.CompanyId AND PV.Company.DomainId = PV.Third.DomainId)
                                WHERE PV.Third.DomainId = @DomainId
                                AND PV.Third.UserId = @UserId;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Clear();
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                    String companyKindId = null;
                    DataAccessScalarResult dataAccessScalarResult = dbCommand.ExecuteScalar();
                    if (dataAccessScalarResult != null)
                    {
                        // Convert.ToString returns an empty string for null and for DBNull, and
                        // Trim strips surrounding spaces before the enum conversion, so both a
                        // missing row and a NULL id lead to the BackOffice branch.
                        companyKindId = Convert.ToString(dataAccessScalarResult.CommandResult, CultureInfo.InvariantCulture).Trim();
                    }

                    if (!String.IsNullOrEmpty(companyKindId))
                    {
                        switch (companyKindId.EnumValueOf<CompanyKind>())
                        {
                            case CompanyKind.Creator:
                                result = MoralThirdKind.Partner;
                                break;
                            case CompanyKind.Structure:
                                result = MoralThirdKind.Customer;
                                break;
                        }
                    }
                    else
                    {
                        result = MoralThirdKind.BackOffice;
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the third user kind of the user named in ServiceContext.Current.
        /// </summary>
        public static ThirdUserKind GetCurrentThirdUserKind(ConnectBase connect, BusinessResult businessResult)
        {
            return GetThirdUserKind(new Guid(ServiceContext.Current.UserId), connect, businessResult);
        }

        /// <summary>
        /// Decides whether the user's third is a company labor or a farm labor in the current
        /// domain, with Company taking precedence when both links exist. If no row matches, or
        /// neither link exists, result stays None and an InvalidOperationException is thrown inside
        /// the session.
        /// </summary>
        public static ThirdUserKind GetThirdUserKind(Guid userId, ConnectBase connect, BusinessResult businessResult)
        {
            ThirdUserKind result = ThirdUserKind.None;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The LEFT OUTER JOINs keep the third row even when it has no labor record, so
                // both ids arrive as nullable values and are tested one after the other.
                string sqlQuery = @"SELECT PV.CompanyLabor.CompanyLaborId as CompanyLaborId,
                                                        PV.FarmLabor.FarmLaborId as FarmLaborId
                                                FROM PV.Third
                                                LEFT OUTER JOIN PV.CompanyLabor ON PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId
                                                LEFT OUTER JOIN PV.FarmLabor ON PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId
                                                WHERE PV.Third.DomainId = @DomainId
                                                AND PV.Third.UserId = @UserId;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Clear();
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                    using (DataAccessReaderResult dataReader = dbCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid? companyLaborId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CompanyLaborId");
                            Guid? farmLaborId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FarmLaborId");

                            // Example: a row with both CompanyLaborId and FarmLaborId set gives
                            // Company; CompanyLaborId null or empty with FarmLaborId set gives
                            // Farm. Across several rows, a later row overwrites an earlier result
                            // only when it carries one of the ids.
                            if (!GuidHelper.IsNullOrEmpty(companyLaborId))
                            {
                                result = ThirdUserKind.Company;
                            }
                            else if (!GuidHelper.IsNullOrEmpty(farmLaborId))
                            {
                                result = ThirdUserKind.Farm;
                            }

                        }
                    }
                }

                // The throw happens before Complete, so the session is disposed uncommitted and
                // the exception reaches the caller instead of businessResult.
                if (result == ThirdUserKind.None)
                {
                    throw new InvalidOperationException("A User must be attached to a ThirdUser!");
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the raw HasAllFarmGroupRights smallint of the current user's third, unboxed
        /// directly from the scalar result to short.
        /// </summary>
        public static short GetCurrentThirdHasAllFarmGroupRightsValue(ConnectBase connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            short result;
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string sqlQuery = @"SELECT PV.Third.HasAllFarmGroupRights
                                    FROM PV.Third
                                    WHERE PV.Third.DomainId = @DomainId
                                    AND PV.Third.UserId = @UserId;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(ServiceContext.Current.UserId)));
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                    result = (short)dbCommand.ExecuteScalar().CommandResult;
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the eight module flags of one PV.Licence row, selected by client id and domain,
        /// into a dictionary keyed by the string value of each CommercialModuleKinds. Returns null
        /// when no row matches or a SqlException occurs. Dictionary.Add throws ArgumentException on
        /// a repeated key, so a second matching row raises an exception rather than overwriting.
        /// </summary>
        public Dictionary<string, short> LoadPVLicenceCommercialModules(string clientId, BusinessResult businessResult)
        {
            string sqlQuery;
            SqlCommand dbCommand;
            SqlDataReader dataReader;
            Dictionary<string, short> result;
            bool found = false;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // A new connection is opened here on every call and disposed with the using block,
            // independent of any caller connection.
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                // SpreadPlan, PurchFarm and MaintEquip are read through ISNULL(...,0), so a NULL
                // there appears in the dictionary as 0.
                sqlQuery = "SELECT MultiComp,MultiFarm,MultiUser,Map,ExtInput,ISNULL(SpreadPlan,0) as SpreadPlan,ISNULL(PurchFarm,0) as PurchFarm,ISNULL(MaintEquip,0) as MaintEquip FROM PV.Licence WHERE ClientId = @ClientId AND DomainId = @DomainId;";

                try
                {
                    using (dbCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("ClientId", clientId));
                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        using (dataReader = dbCommand.ExecuteReader())
                        {
                            result = new Dictionary<string, short>();
                            while (dataReader.Read())
                            {
                                found = true;
                                result.Add(CommercialModuleKinds.MCOMP.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiComp"));
                                result.Add(CommercialModuleKinds.MFARM.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiFarm"));
                                result.Add(CommercialModuleKinds.MUSER.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "MultiUser"));
                                result.Add(CommercialModuleKinds.MAP.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "Map"));
                                result.Add(CommercialModuleKinds.EXTINPUT.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "ExtInput"));
                                result.Add(CommercialModuleKinds.SPREADPLAN.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "SpreadPlan"));
                                result.Add(CommercialModuleKinds.PURCHFARM.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "PurchFarm"));
                                result.Add(CommercialModuleKinds.MAINTEQUIP.StringValueOf(), SqlQueryService.GetSmallIntFromDataReader(dataReader, "MaintEquip"));
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                    return null;
                }
            }

            // found tells an empty read apart from one that filled the dictionary, so no matching
            // licence row gives null instead of an empty dictionary.
            if (!found)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Writes all eight flags for one client in its own RequiresNew transaction. A key missing
        /// from the dictionary is written as 0; the row is updated, and when the UPDATE touches no
        /// row the same values are inserted as a new row. Example: a dictionary holding only the
        /// MCOMP and MAP keys, each set to 1, leaves MultiComp and Map at 1 and sets the six others
        /// to 0, whether or not the row existed.
        /// </summary>
        public void UpdatePVLicenceCommercialModules(string clientId, Dictionary<string, short> pvLicenceCommercialModulesToUpdate, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(pvLicenceCommercialModulesToUpdate, nameof(pvLicenceCommercialModulesToUpdate));
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlSelect;
            string sqlInsert;
            SqlCommand dbCommand;
            SqlCommand dbInsertCommand;
            short localMcomp;
            short localMfarm;
            short localMuser;
            short localMap;
            short localExtInput;
            short localSpreadPlan;
            short localPurchFarm;
            short localMaintEquip;

            // Each module is looked up by its StringValueOf key, the same keys that
            // LoadPVLicenceCommercialModules writes, so that method's output can be passed back
            // here unchanged.
            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.MCOMP.StringValueOf()))
            {
                localMcomp = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.MCOMP.StringValueOf()];
            }
            else
            {
                localMcomp = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.MFARM.StringValueOf()))
            {
                localMfarm = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.MFARM.StringValueOf()];
            }
            else
            {
                localMfarm = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.MUSER.StringValueOf()))
            {
                localMuser = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.MUSER.StringValueOf()];
            }
            else
            {
                localMuser = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.MAP.StringValueOf()))
            {
                localMap = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.MAP.StringValueOf()];
            }
            else
            {
                localMap = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.EXTINPUT.StringValueOf()))
            {
                localExtInput = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.EXTINPUT.StringValueOf()];
            }
            else
            {
                localExtInput = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.SPREADPLAN.StringValueOf()))
            {
                localSpreadPlan = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.SPREADPLAN.StringValueOf()];
            }
            else
            {
                localSpreadPlan = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.PURCHFARM.StringValueOf()))
            {
                localPurchFarm = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.PURCHFARM.StringValueOf()];
            }
            else
            {
                localPurchFarm = 0;
            }

            if (pvLicenceCommercialModulesToUpdate.ContainsKey(CommercialModuleKinds.MAINTEQUIP.StringValueOf()))
            {
                localMaintEquip = pvLicenceCommercialModulesToUpdate[CommercialModuleKinds.MAINTEQUIP.StringValueOf()];
            }
            else
            {
                localMaintEquip = 0;
            }

            // RequiresNew isolates the write from any ambient transaction, so the UPDATE or INSERT
            // commits or rolls back on its own.
            using (System.Transactions.TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    sqlSelect = @"UPDATE PV.Licence 
                                                                 SET   MultiComp = @MultiComp
                                                                      ,MultiFarm = @MultiFarm
                                                                      ,MultiUser = @MultiUser
                                                                      ,Map = @Map
                                                                      ,ExtInput = @ExtInput
                                                                      ,SpreadPlan = @SpreadPlan
                                                                      ,PurchFarm = @PurchFarm
                                                                      ,MaintEquip = @MaintEquip
                                                                 WHERE ClientId = @ClientId AND DomainId = @DomainId ;";
                    if (pvLicenceCommercialModulesToUpdate != null)
                    {
                        try
                        {
                            using (dbCommand = connect.CreateSqlCommand(sqlSelect))
                            {
                                dbCommand.Parameters.Clear();
                                dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("ClientId", clientId));
                                // The parameter names come from StringValueOf of each kind and
                                // must line up with the @ placeholders in the UPDATE and INSERT
                                // statements.
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MCOMP.StringValueOf(), localMcomp));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MFARM.StringValueOf(), localMfarm));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MUSER.StringValueOf(), localMuser));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MAP.StringValueOf(), localMap));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.EXTINPUT.StringValueOf(), localExtInput));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.SPREADPLAN.StringValueOf(), localSpreadPlan));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.PURCHFARM.StringValueOf(), localPurchFarm));
                                dbCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MAINTEQUIP.StringValueOf(), localMaintEquip));

                                // ExecuteNonQuery returns the number of affected rows; zero means
                                // no licence row exists for this client and domain, so the INSERT
                                // creates one within the same transaction.
                                if (dbCommand.ExecuteNonQuery() == 0)
                                {
                                    sqlInsert = @"INSERT INTO PV.Licence (ClientId, DomainId, MultiComp, MultiFarm, MultiUser, Map, ExtInput, SpreadPlan, PurchFarm, MaintEquip)
                                        VALUES (@ClientId, @DomainId, @MultiComp, @MultiFarm, @MultiUser, @Map, @ExtInput, @SpreadPlan, @PurchFarm, @MaintEquip);";

                                    using (dbInsertCommand = connect.CreateSqlCommand(sqlInsert))
                                    {
                                        dbInsertCommand.Parameters.Clear();
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateStringParameter("ClientId", clientId));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MCOMP.StringValueOf(), localMcomp));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MFARM.StringValueOf(), localMfarm));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MUSER.StringValueOf(), localMuser));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MAP.StringValueOf(), localMap));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.EXTINPUT.StringValueOf(), localExtInput));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.SPREADPLAN.StringValueOf(), localSpreadPlan));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.PURCHFARM.StringValueOf(), localPurchFarm));
                                        dbInsertCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter(CommercialModuleKinds.MAINTEQUIP.StringValueOf(), localMaintEquip));
                                        dbInsertCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                        }
                    }
                    // A SqlException is analyzed into businessResult and does not propagate; if
                    // that records a violation, Complete is skipped and the scope rolls back the
                    // update or insert when disposed.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every PV.Licence row of the current domain, whatever its client id, in a scope
        /// whose option comes from connect; the scope commits only when businessResult holds no
        /// violations.
        /// </summary>
        public void DeletePVLicence(Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlSelect;
            SqlCommand dbCommand;

            using (System.Transactions.TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    sqlSelect = @"DELETE PV.Licence 
                                            FROM PV.Licence 
                                            WHERE DomainId = @DomainId;";

                    using (dbCommand = connectLocal.CreateSqlCommand(sqlSelect))
                    {
                        dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        dbCommand.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Fills the three caller-supplied lists with module codes from PV_System.CommercialModule
        /// and their availability for the customer kind returned by
        /// FunctionManagerServerHelper.GetSolutionCustomerKind. Codes are appended, so lists that
        /// already hold entries keep them.
        /// </summary>
        public void LoadCommercialModuleUpdateRules(CustomerKind customerKind, List<string> canEnableModules, List<string> canDisableModules, List<string> forbiddenModules, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlSelect;
            SqlCommand dbCommand;
            SqlDataReader dataReader;

            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                sqlSelect = @"SELECT PV_System.CommercialModule.Code,PV_System.CommercialModule.CanEnable,PV_System.CommercialModule.CanDisable,PV_System.CommercialModuleAvailability.IsAvailable 
                                        FROM PV_System.CommercialModule 
                                        INNER JOIN PV_System.CommercialModuleAvailability ON (PV_System.CommercialModuleAvailability.CommercialModuleCode = PV_System.CommercialModule.Code AND PV_System.CommercialModuleAvailability.DomainId = PV_System.CommercialModule.DomainId)
                                        WHERE PV_System.CommercialModule.DomainId = @DomainId AND PV_System.CommercialModuleAvailability.CustomerKindCode = @CustomerKindCode;";

                try
                {
                    using (dbCommand = connect.CreateSqlCommand(sqlSelect))
                    {
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        // These system tables take their domain from
                        // CreateLanlavikDomainIdParameter, as LoadCountryInfoFunction does for
                        // PV_System.Country.
                        dbCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", FunctionManagerServerHelper.GetSolutionCustomerKind().StringValueOf()));
                        using (dataReader = dbCommand.ExecuteReader())
                        {
                            // Replacing a null list changes only the local parameter; the caller's
                            // variable stays null and receives nothing, so callers must pass
                            // existing lists to get results.
                            if (canEnableModules == null)
                            {
                                canEnableModules = new List<string>();
                            }
                            if (canDisableModules == null) { canDisableModules = new List<string>(); }
                            if (forbiddenModules == null) { forbiddenModules = new List<string>(); }
                            while (dataReader.Read())
                            {
                                // An unavailable module goes to forbiddenModules and is never
                                // offered for enabling, while CanDisable is tested for every row.
                                // For example, a module with IsAvailable = 0 and CanDisable = 1
                                // ends up in both forbiddenModules and canDisableModules.
                                if (SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsAvailable") == 0)
                                {
                                    forbiddenModules.Add(SqlQueryService.GetStringFromDataReader(dataReader, "Code"));
                                }
                                else
                                {
                                    if (SqlQueryService.GetSmallIntFromDataReader(dataReader, "CanEnable") == 1)
                                    {
                                        canEnableModules.Add(SqlQueryService.GetStringFromDataReader(dataReader, "Code"));
                                    }
                                }
                                if (SqlQueryService.GetSmallIntFromDataReader(dataReader, "CanDisable") == 1)
                                {
                                    canDisableModules.Add(SqlQueryService.GetStringFromDataReader(dataReader, "Code"));
                                }
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
            }
        }

        /// <summary>
        /// Returns one count for each requested volume kind, widened from int to double. NONE and
        /// any kind without a case are skipped, and because the input is a HashSet, Dictionary.Add
        /// never sees a repeated key.
        /// </summary>
        public static Dictionary<LicenceVolume, double> GetLicenceVolumes(HashSet<LicenceVolume> licenceVolumes, Progiciel.Data.Connect connect)
        {
            Dictionary<LicenceVolume, double> result = new Dictionary<LicenceVolume, double>();

            foreach (LicenceVolume licenceVolume in licenceVolumes)
            {
                switch (licenceVolume)
                {
                    case LicenceVolume.FARMNUMBER:
                        result.Add(licenceVolume, GetFarmNumber(connect));
                        break;
                    case LicenceVolume.COMPANYUSERNUMBER:
                        result.Add(licenceVolume, GetCompanyUserNumber(connect));
                        break;
                    case LicenceVolume.FARMUSERNUMBER:
                        result.Add(licenceVolume, GetFarmUserNumber(connect));
                        break;
                    case LicenceVolume.NONE:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts visible farm labors whose third is linked to a user in the current domain. Errors
        /// stay in a local BusinessResult that the caller never sees.
        /// </summary>
        private static int GetFarmUserNumber(Progiciel.Data.Connect connect)
        {
            BusinessResult<int> businessResult = new BusinessResult<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string sqlQuery = @"
select count(1) from PV.FarmLabor fl
inner join PV.Third t on fl.FarmLaborId = t.Id
where t.DomainId = @DomainId and fl.IsVisible = 1 and t.userId is not null
";
                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Value is assigned only when the scalar carries an integer.
                    using (DataAccessScalarResult dataAccessScalarResult = dbCommand.ExecuteScalar())
                    {
                        if (dataAccessScalarResult.CommandResultAsInt.HasValue)
                        {
                            businessResult.Value = dataAccessScalarResult.CommandResultAsInt.Value;
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult.Value;
        }

        /// <summary>
        /// Counts visible company labors whose third has a user in the current domain, using a
        /// connection from DalHelper.GetConnectLocal.
        /// </summary>
        private static int GetCompanyUserNumber(Progiciel.Data.Connect connect)
        {
            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            BusinessResult<int> businessResult = new BusinessResult<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, businessResult))
            {
                string sqlQuery = @"   SELECT Count(CompanyLaborId) as Total 
                                    FROM PV.CompanyLabor 
                                    INNER JOIN PV.Third ON PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.Third.DomainId = PV.CompanyLabor.DomainId
                                    WHERE PV.CompanyLabor.DomainId = @DomainId
                                    AND PV.Third.UserId IS NOT NULL
                                    AND PV.CompanyLabor.IsVisible = 1;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessScalarResult dataAccessScalarResult = dbCommand.ExecuteScalar())
                    {
                        if (dataAccessScalarResult.CommandResultAsInt.HasValue)
                        {
                            businessResult.Value = dataAccessScalarResult.CommandResultAsInt.Value;
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            // connectLocal is released only after the session built on it has been disposed.
            DalHelper.DisposeConnectLocal(connectLocal, connect);

            return businessResult.Value;
        }

        /// <summary>
        /// Counts all PV.Farm rows of the current domain, on a connection obtained and released the
        /// same way as in GetCompanyUserNumber.
        /// </summary>
        private static int GetFarmNumber(Progiciel.Data.Connect connect)
        {
            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            BusinessResult<int> businessResult = new BusinessResult<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, businessResult))
            {
                string sqlQuery = @" SELECT Count(FarmId) as Total FROM PV.Farm WHERE PV.Farm.DomainId = @DomainId;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessScalarResult dataAccessScalarResult = dbCommand.ExecuteScalar())
                    {
                        if (dataAccessScalarResult.CommandResultAsInt.HasValue)
                        {
                            businessResult.Value = dataAccessScalarResult.CommandResultAsInt.Value;
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            DalHelper.DisposeConnectLocal(connectLocal, connect);

            return businessResult.Value;
        }

        /// <summary>
        /// Keeps the built FunctionManager together with the FunctionPV list it was made from, so
        /// that GetFunctions can build a separate manager from cloned entries when asked.
        /// </summary>
        private class FunctionManagerCacheItem
        {
            public FunctionManager FunctionManager { get; set; }

            public List<FunctionPV> Content { get; set; }

        }

        /// <summary>
        /// Returns the current user's FunctionManager. It is rebuilt through LoadAllFunctions only
        /// when nothing is cached for the user, or when the cached manager lacks a function whose
        /// Id is the user's stored RightCacheId. businessResult defaults to null, but it is checked
        /// by ParameterHelper.CheckNullParameter and then used, so callers pass one.
        /// </summary>
        public static FunctionManager GetFunctions(Data.ConnectBase connect = null, BusinessResult businessResult = null, bool clone = false)
        {
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));

            // The key of cache by user.
            string userFunctionManagerKey = "IS-PV/USER/" + ServiceContext.Current.UserId;
            // MemoryCache.Default is process-wide, so every request for the same user id in this
            // process shares this entry.
            FunctionManagerCacheItem functionManagerCacheItem = (FunctionManagerCacheItem)MemoryCache.Default[userFunctionManagerKey];

            // Compare guids to see if the functions are still relevant or we have to refresh them from database
            BusinessResult<Guid?> rightCacheIdBusinessResult = LoadRightCacheId(connect);
            // Merging first means a failure to read the id is already in businessResult when null
            // is returned.
            businessResult.Merge(rightCacheIdBusinessResult);
            if (!rightCacheIdBusinessResult.IsSuccess)
            {
                return null;
            }
            string functionManagerIdentifier = string.Empty;
            // With no stored RightCacheId a fresh Guid is used; no cached manager can contain it,
            // so in that case the functions are rebuilt and re-cached on every call.
            if (GuidHelper.IsNullOrEmpty(rightCacheIdBusinessResult.Value))
            {
                functionManagerIdentifier = Guid.NewGuid().ToString("D");
            }
            else
            {
                functionManagerIdentifier = rightCacheIdBusinessResult.Value.Value.ToString("D");
            }

            // The cached manager is reused only while it contains the function carrying the
            // current identifier; after UpdateRightCacheId stores a new id, the next call fails
            // this test and rebuilds.
            if (functionManagerCacheItem == null || !functionManagerCacheItem.FunctionManager.ContainFunctionById(functionManagerIdentifier))
            {
                OrganismMobilityMode organismMobilityMode = ServiceContextPV.CurrentOrganismMobilityMode;
                // OnlyTechnicalRightsOfPersonalLicenceActivities is true exactly when the
                // installed licence has a provider licence; the mobility mode comes from
                // ServiceContextPV.
                var rightFilter = new RightFilter()
                {
                    RoleKind = UserRoleKinds.None,
                    AllUserRole = true,
                    OrganismMobilityMode = organismMobilityMode,
                    OnlyTechnicalRightsOfPersonalLicenceActivities = (ServiceContext.Current.InstalledLicence.ProviderLicence != null)
                };

                // A null list or any violation aborts before the cache is touched, so any previous
                // entry for this user stays in place.
                List<FunctionPV> functions = ComputeRightDalService.LoadAllFunctions(rightFilter, connect, businessResult);
                if (businessResult.HasViolations() || functions == null)
                {
                    return null;
                }

                // The THIRDPARTY marker alone, as returned in third consumption mode, is kept
                // without computed functions; any other list gets the computed functions appended
                // before the cache marker.
                if (!(functions.Count == 1 && functions.First().Id == "THIRDPARTY"))
                {
                    functions.AddRange(ComputedFunctionHelper.GetComputedFunctions(functions, FunctionManagerServerHelper.GetSolutionCustomerKind(), DeploymentMode.ConfigType,
                    ServiceContextPV.CurrentOrganismMobilityMode, ServiceContext.Current.InstalledLicence.Activities));
                }

                // This marker entry holds the identifier checked on the next call, and adding it
                // last means the cached Content always ends with it.
                FunctionPV rightCacheFunctionPV = new FunctionPV();
                rightCacheFunctionPV.Id = functionManagerIdentifier;
                rightCacheFunctionPV.Label = "Id de chargement des droits";
                rightCacheFunctionPV.RightType = RightType.RightCacheInformation;
                functions.Add(rightCacheFunctionPV);

                functionManagerCacheItem = new FunctionManagerCacheItem();
                // The manager is built from the list that already includes the marker, so
                // ContainFunctionById can find the identifier on later calls.
                functionManagerCacheItem.FunctionManager = FunctionManagerServerHelper.CreateFunctionManager(functions);
                functionManagerCacheItem.Content = functions;

                // The sliding expiration drops an entry that has not been read for four hours,
                // independently of the RightCacheId check.
                CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                cacheItemPolicy.SlidingExpiration = new TimeSpan(4, 0, 0);

                MemoryCache.Default.Set(userFunctionManagerKey, functionManagerCacheItem, cacheItemPolicy);
            }
            // With clone, a new manager is built from item.Clone() copies rather than the cached
            // instances; otherwise the caller receives the cached manager itself, shared with
            // other requests for the same user.
            if (clone)
            {
                return FunctionManagerServerHelper.CreateFunctionManager(functionManagerCacheItem.Content.Select(item => item.Clone()));
            }

            return functionManagerCacheItem.FunctionManager;
        }

        /// <summary>
        /// Stores rightCacheId on the current user's PV.Users row, which makes GetFunctions rebuild
        /// the cached functions on its next call in any process that reads this row. Errors are
        /// returned in a new BusinessResult.
        /// </summary>
        public static BusinessResult UpdateRightCacheId(Guid rightCacheId, ConnectBase connect)
        {
            BusinessResult localBusinessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, localBusinessResult))
            {
                string sqlQuery = "UPDATE PV.Users SET PV.Users.RightCacheId = @Id "
                              + " WHERE PV.Users.DomainId = @DomainId AND PV.Users.Id = @UserId ;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dbCommand.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
                    dbCommand.SetParam("@Id", rightCacheId);
                    dbCommand.ExecuteNonQuery();
                }
                if (localBusinessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return localBusinessResult;
        }

        /// <summary>
        /// Reads the current user's RightCacheId; Value stays null when the scalar carries no Guid,
        /// and GetFunctions treats that like an empty id.
        /// </summary>
        public static BusinessResult<Guid?> LoadRightCacheId(ConnectBase connect)
        {
            BusinessResult<Guid?> localBusinessResult = new BusinessResult<Guid?>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, localBusinessResult))
            {
                string sqlQuery = "SELECT PV.Users.RightCacheId FROM PV.Users"
                              + " WHERE PV.Users.DomainId = @DomainId AND PV.Users.Id = @UserId;";

                using (DataAccessCommand dbCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    dbCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dbCommand.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
                    using (DataAccessScalarResult dataAccessScalarResult = dbCommand.ExecuteScalar())
                    {
                        if (dataAccessScalarResult.CommandResultAsGuid != null)
                        {
                            localBusinessResult.Value = dataAccessScalarResult.CommandResultAsGuid.Value;
                        }
                    }
                }
                if (localBusinessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return localBusinessResult;
        }

    }
}
