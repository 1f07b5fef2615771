/*
 * Matches imported companies, company labors, farms, islets and phytos against rows already stored
 * in the current domain, and marks each input record Founded, NotFounded or Ambiguous depending on
 * how many rows match. Each public method builds one SELECT whose extra WHERE clauses depend on
 * which key names appear in keys. It then runs that command once per record, rebuilding the
 * parameters each time, and writes the outcome back into the caller's objects. The private query
 * builders and the parameter loops must test the same keys and use the same parameter names. Each
 * method opens its own transaction scope and Connect, and a caught SqlException is handed to
 * SqlDataExceptionHandler instead of being rethrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Text;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {        
        /// <summary>
        /// Looks up each company by the fields named in keys and updates the same
        /// CompanyRecognition objects in place. The returned list is the input list. Errors surface
        /// through businessResult and not through an exception, except for the argument checks.
        /// </summary>
        public List<CompanyRecognition> CompaniesRecognitionOrtho(List<CompanyRecognition> companies, List<string> keys, out BusinessResult businessResult)
        {

            // The out parameter is assigned before anything can return, so the caller gets a
            // result object even when the list is empty.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(companies, "companies");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Recupération de la meilleur query second la recherche
            string sqlQuery = @"SELECT CompanyId
                            FROM PV.Company
                            INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId
                            WHERE PV.Company.DomainId = @DomainId
                            AND PV.Third.DomainId = @DomainId ";
            // Each key present adds one more AND condition, so several keys narrow the match
            // together. With no recognised key, every company of the domain matches, and more than
            // one company gives Ambiguous.
            if (keys.Contains("VAR_COMPANY_NAME"))
            {
                // LIKE is used with the value exactly as given and no wildcards are added, so the
                // match behaves as equality unless the name itself contains % or _.
                sqlQuery += " AND Name LIKE @inputValue ";
            }
            if (keys.Contains("VAR_COMPANY_ID"))
            {
                sqlQuery += " AND PV.Company.CompanyId = @CompanyId ";
            }
            // Matches the company through one of its company labors whose user has the given
            // login, with the labor's third restricted to the same domain.
            if (keys.Contains("VAR_COMPANYLABOR_LOGIN"))
            {
                sqlQuery += @" AND PV.Company.CompanyId IN (SELECT PV.CompanyLabor.CompanyId 
                                                                FROM PV.CompanyLabor   
                                            INNER JOIN PV.Third On  PV.Third.Id = CompanyLaborId AND PV.Third.DomainId = @DomainId 
                                            INNER JOIN PV.Users On PV.Users.Id = PV.Third.UserId                                                           
                                            WHERE PV.CompanyLabor.DomainId = @DomainId AND PV.Users.Login = @login) ";
            }
            // This clause ends with a semicolon, so it has to stay the last one appended; any
            // condition added after it would fall outside the statement.
            if (keys.Contains("VAR_COMPANY_SIRET"))
            {
                sqlQuery += " AND PV.Third.NationalIdentification = @Siret; ";
            }


            // One scope with RequiresNew wraps all lookups of the call, and the connection opened
            // below runs inside it.
            using (TransactionScope sharedTransacitonScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {

                using (Connect connect = new Connect())
                {

                    try
                    {
                        connect.Open();

                        // One command is created for the whole list and reused for every company;
                        // only its parameters change between runs.
                        using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                        {
                            foreach (CompanyRecognition company in companies)
                            {
                                // Clear is needed because parameters from the previous company
                                // would otherwise stay, and adding the same names again would
                                // duplicate them.
                                command.Parameters.Clear();
                                // Added on every pass because the base query always references
                                // @DomainId.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // These checks mirror the clause checks above one to one. A clause
                                // whose parameter is not added here would make SQL Server reject
                                // the command.
                                if (keys.Contains("VAR_COMPANY_NAME"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", company.Name));
                                }
                                if (keys.Contains("VAR_COMPANY_ID"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", company.BusinessId));
                                }
                                if (keys.Contains("VAR_COMPANYLABOR_LOGIN"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@login", company.CompanyLaborLogin));
                                }
                                if (keys.Contains("VAR_COMPANY_SIRET"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", company.Siret));
                                }
                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    // Counts every returned row but builds the recognition from
                                    // the first row only. The count alone decides the state.
                                    int nbRecord = 0;
                                    CompanyRecognition companyRecognition = null;
                                    while (dataReader.Read())
                                    {
                                        nbRecord++;
                                        // Only the first row fills the temporary object. Later
                                        // rows just raise nbRecord, so for several matches the
                                        // first CompanyId is read but never used.
                                        if (companyRecognition == null)
                                        {
                                            companyRecognition = new CompanyRecognition();
                                            companyRecognition.AssociationId = Guid.NewGuid();
                                            companyRecognition.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyId");
                                            companyRecognition.State = RecognitionState.Founded;
                                        }
                                    }
                                    // Example: 1 row copies the new AssociationId, the CompanyId
                                    // and Founded onto the input. 0 rows set NotFounded only. 3
                                    // rows set Ambiguous and leave AssociationId and BusinessId as
                                    // they were on the input.
                                    if (nbRecord == 1)
                                    {
                                        company.AssociationId = companyRecognition.AssociationId;
                                        company.BusinessId = companyRecognition.BusinessId;
                                        company.State = companyRecognition.State;
                                    }
                                    else if (nbRecord == 0)
                                    {
                                        // No founded
                                        company.State = RecognitionState.NotFounded;
                                    }
                                    else
                                    {
                                        // More that one founded
                                        company.State = RecognitionState.Ambiguous;
                                    }
                                }
                            }
                        }

                    }
                    catch (SqlException se)
                    {
                        // The exception is not rethrown; it goes with businessResult to the
                        // handler. The loop stops at the company that failed, so earlier companies
                        // keep their new states and later ones stay untouched.
                        SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                        exceptionHandler.Analyze(se, businessResult);
                    }
                }
                // Complete is reached even after a caught SqlException, since the catch sits
                // inside the scope. The work is only SELECTs.
                sharedTransacitonScope.Complete();
            }

            // Returns the same list instance that was passed in, now mutated.
            return companies;
        }

        /// <summary>
        /// Recognises company labors by user login, for records not already Founded. The updated
        /// input list is returned as businessResult.Value, whether or not an error was caught.
        /// </summary>
        public static BusinessResult<List<CompanyLaborRecognition>> CompanyLaborsRecognitionOrtho
            (List<CompanyLaborRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<CompanyLaborRecognition>> businessResult = new BusinessResult<List<CompanyLaborRecognition>>();
            // The counter and the temporary recognition object are declared once for the whole
            // list. The counter is set back to 0 after each record that returned rows.
            int nbRecord = 0;
            CompanyLaborRecognition companyLaborRecognition = new CompanyLaborRecognition();

            // The SQL is built once from keys and reused for every record.
            StringBuilder sqlquery = ComputeQueryCompanyLabors(keys);

            using (TransactionScope sharedTransacitonScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(sqlquery.ToString()))
                        {
                            // Works by index and assigns through datas[i], so the objects in the
                            // caller's list are the ones updated.
                            for (int i = 0; i < datas.Count; i++)
                            {
                                // Records already Founded, for example by an earlier pass, are
                                // skipped and keep their values.
                                if (datas[i].State != RecognitionState.Founded)
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Only the login key adds a parameter, matching the single
                                    // optional clause of ComputeQueryCompanyLabors.
                                    foreach (string cle in keys)
                                    {
                                        if (cle == "VAR_COMPANYLABOR_LOGIN")
                                        {
                                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CompanyLaborLogin", datas[i].Login));

                                        }

                                    }
                                    using (SqlDataReader dataReader = command.ExecuteReader())
                                    {
                                        // HasRows separates "no match" from "one or more matches"
                                        // before any row is read.
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {
                                                nbRecord++;
                                                // Reading stops at the second row: two rows are
                                                // enough to know the result is not unique, so the
                                                // counter never goes above 2.
                                                if (nbRecord > 1)
                                                {
                                                    break;
                                                }

                                                companyLaborRecognition.CompanyLaborId = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyLaborId");
                                                companyLaborRecognition.AssociationId = Guid.NewGuid();
                                                companyLaborRecognition.State = RecognitionState.Founded;
                                            }
                                            // Example: a login matched by one labor sets nbRecord
                                            // to 1, and its id, a new AssociationId and Founded
                                            // are copied onto the record. Two or more matches give
                                            // nbRecord 2 and only the state changes, to Ambiguous.
                                            if (nbRecord == 1)
                                            {
                                                datas[i].CompanyLaborId = companyLaborRecognition.CompanyLaborId;
                                                datas[i].State = companyLaborRecognition.State;
                                                datas[i].AssociationId = companyLaborRecognition.AssociationId;
                                            }
                                            else
                                            {
                                                datas[i].State = RecognitionState.Ambiguous;

                                            }
                                            // Reset here so the next record starts counting from
                                            // zero; the no-row branch below never raises it.
                                            nbRecord = 0;
                                        }
                                        else
                                        {
                                            // An unmatched labor gets a newly generated
                                            // CompanyLaborId together with NotFounded, so it still
                                            // carries an id afterwards.
                                            datas[i].CompanyLaborId = Guid.NewGuid();
                                            datas[i].State = RecognitionState.NotFounded;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException se)
                    {
                        // The handler receives the result object so the failure is reported to the
                        // caller. Records after the failing one keep their incoming state.
                        SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                        exceptionHandler.Analyze(se, businessResult);
                    }
                }
                // Completes the scope whether or not an exception was caught above.
                sharedTransacitonScope.Complete();
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Builds the labor lookup query. Without the login key it selects every company labor of
        /// the domain, and every record that is not yet Founded then reads as Ambiguous when the
        /// domain holds two or more labors.
        /// </summary>
        private static StringBuilder ComputeQueryCompanyLabors(List<string> keys)
        {
            StringBuilder query = new StringBuilder(
                @"SELECT PV.CompanyLabor.CompanyLaborId AS CompanyLaborId FROM PV.CompanyLabor WHERE PV.CompanyLabor.DomainId = @DomainId ");

            foreach (string cle in keys)
            {
                if (cle == "VAR_COMPANYLABOR_LOGIN")
                {
                    // A labor is matched by its third's id, which is joined to a user of the same
                    // domain whose Login equals @CompanyLaborLogin.
                    query.Append(@" AND PV.CompanyLabor.CompanyLaborId IN (SELECT PV.Third.Id 
                                                                                        FROM PV.Third 
                                                                                            INNER JOIN PV.Users ON PV.Users.Id = PV.Third.UserId AND PV.Users.DomainId = PV.Third.DomainId 
                                                                                        WHERE PV.Third.DomainId = @DomainId AND PV.Users.Login = @CompanyLaborLogin); ");

                }
            }
            // A terminator is appended in every case, also after the one that ends the login
            // clause.
            query.Append(";");

            return query;
        }

        /// <summary>
        /// Recognises farms by one identifying field, with optional filters on company, farm group
        /// and domain. The farm objects are updated in place and the same list is returned.
        /// </summary>
        public List<FarmRecognition> FarmsRecognition(List<FarmRecognition> farms, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(farms, "farms");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string sqlQuery;
            SqlCommand command;
            SqlDataReader dataReader;
            // Effectuer la requête
            FarmRecognition farmRecognition = null;
            int nbRecord = 0;
            // The user kind and the solution customer kind are read once. The query builder and
            // the parameter loop both test them, and they must see the same values for the clauses
            // and the parameters to agree.
            UserKind userKind = FunctionManagerServerHelper.GetUserKind(new FunctionManager(), null, businessResult);
            CustomerKind customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // The query text depends on keys, userKind and customerKind, so it is fixed for the
            // whole list.
            sqlQuery = ComputeQueryFarmsReco(keys, userKind, customerKind);

            using (TransactionScope sharedTransacitonScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {

                using (Connect connect = new Connect())
                {

                    try
                    {
                        connect.Open();

                        using (command = connect.CreateSqlCommand(sqlQuery))
                        {
                            foreach (FarmRecognition farm in farms)
                            {
                                // Parameters are rebuilt for every farm on the shared command.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // Same condition as the company filter in ComputeQueryFarmsReco.
                                // The @CompanyId parameter exists only when the builder emitted
                                // its clause and the FarmGroup join.
                                if (
                                    (keys.Contains("VAR_COMPANY_NAME") || keys.Contains("VAR_COMPANY_ID")) &&
                                    ((customerKind == CustomerKind.Vine) && (userKind == UserKind.Enterprise))
                                   )
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", farm.CompanyId));
                                }
                                // Added whenever the key is present, but the builder uses
                                // @FarmGroupId only for Vine customers with an Enterprise user.
                                // Otherwise the parameter is sent and never referenced.
                                if (keys.Contains("VAR_FARMGROUP_NAME"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farm.FarmGroupId));
                                }
                                // Only one identifying field feeds @inputValue, taken in the order
                                // SIRET, code, PACAGE, name, provincial register number. This
                                // order must stay the same as in ComputeQueryFarmsReco, or the
                                // value would be compared against another column.
                                if (keys.Contains("VAR_FARM_SIRET"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", farm.NationalIdentification));
                                }
                                else if (keys.Contains("VAR_FARM_CODE"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", farm.Code));
                                }
                                else if (keys.Contains("VAR_FARM_PACAGE"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", farm.PacIdentification));
                                }
                                else if (keys.Contains("VAR_FARM_NAME"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", farm.Name));
                                }
                                else if (keys.Contains("VAR_FARM_PROVINCIALREGISTERNUMBER"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", farm.ProvincialRegisterNumber));
                                }
                                // Supplies the separate domain filter that the builder adds for
                                // VAR_FARM_DOMAINID, taken from the farm record itself.
                                if (keys.Contains("VAR_FARM_DOMAINID"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainIdKey", farm.DomainId));
                                }
                                using (dataReader = command.ExecuteReader())
                                {
                                    // Count and holder are reset for each farm, so nothing carries
                                    // over from the previous one.
                                    nbRecord = 0;
                                    farmRecognition = new FarmRecognition();
                                    while (dataReader.Read())
                                    {
                                        nbRecord++;
                                        // The id and name come from the first row only; later rows
                                        // only increase the count.
                                        if (nbRecord == 1)
                                        {
                                            farmRecognition.AssociationId = Guid.NewGuid();
                                            farmRecognition.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                                            farmRecognition.AssociationLabel = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                            farmRecognition.State = RecognitionState.Founded;
                                        }
                                    }
                                    // Example: one row copies the association, the farm id, the
                                    // third's name as label, and Founded. No row gives the farm a
                                    // newly generated BusinessId and NotFounded. Two rows set
                                    // Ambiguous only.
                                    if (nbRecord == 1)
                                    {
                                        farm.AssociationId = farmRecognition.AssociationId;
                                        farm.BusinessId = farmRecognition.BusinessId;
                                        farm.AssociationLabel = farmRecognition.AssociationLabel;
                                        farm.State = farmRecognition.State;
                                    }
                                    else if (nbRecord == 0)
                                    {
                                        // No founded
                                        farm.BusinessId = Guid.NewGuid();
                                        farm.State = RecognitionState.NotFounded;
                                    }
                                    else
                                    {
                                        // More that one founded
                                        farm.State = RecognitionState.Ambiguous;
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException se)
                    {
                        // A failure ends the loop at the current farm; the handler receives
                        // businessResult, and later farms keep their incoming state.
                        SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                        exceptionHandler.Analyze(se, businessResult);
                    }
                }
                // Completed after a caught error as well, because the catch is inside the scope.
                sharedTransacitonScope.Complete();
            }


            return farms;
        }

        /// <summary>
        /// Builds the farm query: FarmId and the third's Name, a WHERE on both domain ids, one LIKE
        /// on the chosen identifying column, and optional company, group and domain filters.
        /// </summary>
        private static string ComputeQueryFarmsReco(List<string> keys, UserKind userKind, CustomerKind customerKind)
        {
            // The selected Name is what FarmsRecognition copies into AssociationLabel.
            string query = @"SELECT FarmId, PV.Third.Name
                            FROM PV.Farm
                            INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId ";

            // The FarmGroup join is only needed for the CompanyId filter below, so both are
            // emitted under exactly the same condition.
            if (keys.Contains("VAR_COMPANY_NAME") || keys.Contains("VAR_COMPANY_ID"))
            {
                if ((customerKind == CustomerKind.Vine) && (userKind == UserKind.Enterprise))
                {
                    query += @" INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Farm.FarmGroupId ";
                }
            }
            // This part ends with AND on purpose; the column chosen next plus the LIKE below
            // complete the condition.
            query += @" WHERE PV.Farm.DomainId = @DomainId
                            AND PV.Third.DomainId = @DomainId AND ";
            // The first key found in this order picks the column, so a list holding both SIRET and
            // name matches on SIRET only.
            if (keys.Contains("VAR_FARM_SIRET"))
            {
                query += @" PV.Third.NationalIdentification ";
            }
            else if (keys.Contains("VAR_FARM_CODE"))
            {
                query += @" PV.Farm.Code ";
            }
            else if (keys.Contains("VAR_FARM_PACAGE"))
            {
                query += @" PV.Farm.PACIdentification ";
            }
            else if (keys.Contains("VAR_FARM_NAME"))
            {
                query += @" PV.Third.Name ";
            }
            else if (keys.Contains("VAR_FARM_PROVINCIALREGISTERNUMBER"))
            {
                query += @" PV.Farm.ProvincialRegisterNumber ";
            }

            // LIKE without added wildcards: the value matches as written unless it contains
            // pattern characters.
            query += " LIKE @inputValue ";

            // Restricts farms to groups of the given company, for Vine customers with Enterprise
            // users only.
            if (keys.Contains("VAR_COMPANY_NAME") || keys.Contains("VAR_COMPANY_ID"))
            {
                if ((customerKind == CustomerKind.Vine) && (userKind == UserKind.Enterprise))
                {
                    query += @" AND PV.FarmGroup.CompanyId = @CompanyId ";
                }
            }
            // The farm group filter has the same Vine and Enterprise condition as the company
            // filter.
            if (keys.Contains("VAR_FARMGROUP_NAME") &&
                ((customerKind == CustomerKind.Vine) && (userKind == UserKind.Enterprise))
                )
            {
                query += " AND PV.Farm.FarmGroupId = @FarmGroupId ";
            }
            // An extra equality on the farm's domain, on top of @DomainId; a row matches only if
            // both values agree.
            if (keys.Contains("VAR_FARM_DOMAINID"))
            {
                query += " AND PV.Farm.DomainId = @DomainIdKey ";
            }
            // Statement terminator; nothing may be appended after it.
            query += ";";

            return query;
        }

        /// <summary>
        /// Builds the islet query: domain, one clause per recognised key, and always the islet
        /// kind. Any of the four farm keys maps to the same FarmId condition.
        /// </summary>
        private static string ComputeQueryIsletsReco(List<string> keys)
        {
            StringBuilder query = new StringBuilder(
                @"SELECT    Id as IsletId
                        FROM    PV.Islet 
                        WHERE   PV.Islet.DomainId = @DomainId ");
            foreach (string cle in keys)
            {
                // Keys without a case here add no clause and are ignored.
                switch (cle)
                {
                    case "VAR_ISLET_CODE":
                        query.Append(" AND PV.Islet.Code = @IsletCode");
                        break;

                    case "VAR_ISLET_CODEALPHA":
                        query.Append(" AND PV.Islet.ANCode = @IsletCodeAlpha");
                        break;
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_PACAGE":
                    case "VAR_FARM_ID":
                    case "VAR_FARM_NAME":
                        query.Append(" AND PV.Islet.FarmId = @FarmId");
                        break;
                    case "VAR_HARVESTYEAR_NAME":
                        query.Append(" AND PV.Islet.HarvestYearId = @HarvestYearId");
                        break;
                }
            }
            // The kind condition is always present, so IsletsRecognition always has to supply
            // @PVIsletKindId.
            query.Append(" AND PV.Islet.PVIsletKindId = @PVIsletKindId ;");
            return query.ToString();
        }

        /// <summary>
        /// Recognises islets; returns the islets list as Value even when nothing was queried or an
        /// error was caught.
        /// </summary>
        public static BusinessResult<List<IsletRecognition>> IsletsRecognition(List<IsletRecognition> islets, List<string> keys)
        {
            BusinessResult<List<IsletRecognition>> businessResult = new BusinessResult<List<IsletRecognition>>();
            ParameterHelper.CheckNullParameter(islets, "islets");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string sqlQuery;
            SqlCommand command;
            SqlDataReader dataReader;
            // Effectuer la requête
            IsletRecognition isletRecognition = null;
            int nbRecord = 0;

            // With no keys or no islets, no connection is opened and the list is returned
            // unchanged.
            if (keys.Count > 0 && islets.Count > 0)
            {
                sqlQuery = ComputeQueryIsletsReco(keys);

                using (TransactionScope sharedTransacitonScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {

                    using (Connect connect = new Connect())
                    {

                        try
                        {
                            connect.Open();

                            using (command = connect.CreateSqlCommand(sqlQuery))
                            {
                                foreach (IsletRecognition islet in islets)
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The switch mirrors ComputeQueryIsletsReco case for case; the
                                    // farm keys all bind islet.FarmId to @FarmId.
                                    foreach (string cle in keys)
                                    {
                                        switch (cle)
                                        {
                                            case "VAR_ISLET_CODE":
                                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletCode", islet.IsletCode));
                                                break;
                                            case "VAR_ISLET_CODEALPHA":
                                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletCodeAlpha", islet.IsletCodeAlpha));
                                                break;
                                            case "VAR_FARM_SIRET":
                                            case "VAR_FARM_PACAGE":
                                            case "VAR_FARM_ID":
                                            case "VAR_FARM_NAME":
                                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", islet.FarmId));
                                                break;
                                            case "VAR_HARVESTYEAR_NAME":
                                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", islet.HarvestYearId));
                                                break;
                                        }
                                    }
                                    // Always added, matching the fixed kind clause; the enum is
                                    // passed as its integer value.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVIsletKindId", (int)islet.PVIsletKind));

                                    using (dataReader = command.ExecuteReader())
                                    {
                                        nbRecord = 0;
                                        // Reset for each islet so that a null holder means no row
                                        // was found for this islet.
                                        isletRecognition = null;
                                        while (dataReader.Read())
                                        {
                                            nbRecord++;
                                            // Only the first row's IsletId is kept; the count
                                            // still includes every row.
                                            if (isletRecognition == null)
                                            {
                                                isletRecognition = new IsletRecognition();
                                                isletRecognition.BusinessId = SqlQueryService.GetGuidFromDataReader(dataReader, "IsletId");
                                                isletRecognition.State = RecognitionState.Founded;
                                            }
                                        }
                                        // The helper gets the first-row result, null when nothing
                                        // matched, together with the row count, and applies them
                                        // to the islet.
                                        IsletsRecognitionEntityUpdate(isletRecognition, nbRecord, islet);
                                    }

                                }
                            }

                        }
                        catch (SqlException se)
                        {
                            // The handler is given the typed result; islets after the failing one
                            // are left as they came in.
                            SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                            exceptionHandler.Analyze(se, businessResult);
                        }
                    }
                    // Completed even after a caught exception, since the catch sits inside the
                    // scope.
                    sharedTransacitonScope.Complete();
                }
            }
            businessResult.Value = islets;
            return businessResult;
        }


        /// <summary>
        /// Recognises phytosanitary supplies by code, AMM code, name or unit, depending on keys.
        /// Phytos already Founded or marked referential are skipped; the others are updated in
        /// place.
        /// </summary>
        public List<PhytoRecognition> PhytoRecognitionOrtho(List<PhytoRecognition> phytos, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(phytos, "phytos");
            ParameterHelper.CheckNullParameter(keys, "keys");

            StringBuilder sqlQuery;
            SqlCommand command;
            SqlDataReader dataReader;
            // Effectuer la requête
            Guid idBusinessRecord = Guid.Empty;
            int nbRecord = 0;


            // Supplies are joined to PV.Phyto, so only supplies that have a phyto row can match.
            sqlQuery = new StringBuilder(
                    @"SELECT Id as PhytoId                            
                            FROM PV.Supply
                            INNER JOIN PV.Phyto On Phyto.PhytoId = PV.Supply.Id
                            WHERE (PV.Supply.DomainId=@DomainId) ");
            // Each key adds its own AND condition; phyto name and supply name share the same Name
            // clause.
            foreach (string cle in keys)
            {
                switch (cle)
                {
                    case "VAR_PHYTO_CODEII":
                        sqlQuery.Append("AND PV.Supply.CodeII = @CodeII ");
                        break;
                    case "VAR_SUPPLY_CODE":
                        sqlQuery.Append("AND PV.Supply.Code = @Code ");
                        break;
                    case "VAR_PHYTO_NAME":
                    case "VAR_SUPPLY_NAME":
                        // The name comparison gets the collation text returned by
                        // SqlQueryService.GetCollate, so equality follows that collation instead
                        // of the column's default.
                        sqlQuery.Append(" AND PV.Supply.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case "VAR_UNIT_NAME":
                        sqlQuery.Append(" AND PV.Supply.UnitId = @UnitId ");
                        break;
                }
            }

            using (TransactionScope sharedTransacitonScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {

                using (Connect connect = new Connect())
                {

                    try
                    {
                        connect.Open();

                        using (command = connect.CreateSqlCommand(sqlQuery.ToString()))
                        {
                            foreach (PhytoRecognition phyto in phytos)
                            {
                                // Only records neither Founded nor referential are searched; the
                                // rest keep every value they came with.
                                if (phyto.State != RecognitionState.Founded && phyto.IsReferential == false)
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // All four value parameters are added whatever the keys are;
                                    // any that the query text does not reference are sent but
                                    // unused.
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeII", phyto.CodeII));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", phyto.CodeAMM));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", phyto.Name));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", phyto.UnitId));

                                    using (dataReader = command.ExecuteReader())
                                    {
                                        nbRecord = 0;
                                        while (dataReader.Read())
                                        {
                                            nbRecord++;
                                            // The second row is enough to know the match is
                                            // ambiguous, so reading stops there.
                                            if (nbRecord > 1)
                                            {
                                                break;
                                            }
                                            idBusinessRecord = SqlQueryService.GetGuidFromDataReader(dataReader, "PhytoId");
                                        }
                                        // Example: one row gives a new AssociationId, the stored
                                        // id and Founded. No row gives a newly generated PhytoId
                                        // and, through HasRows, NotFounded. Two rows give a newly
                                        // generated PhytoId and Ambiguous.
                                        if (nbRecord == 1)
                                        {
                                            phyto.AssociationId = Guid.NewGuid();
                                            phyto.PhytoId = idBusinessRecord;
                                            phyto.State = RecognitionState.Founded;
                                        }
                                        else if (nbRecord == 0)
                                        {
                                            phyto.PhytoId = Guid.NewGuid();
                                            // HasRows chooses between Ambiguous and NotFounded
                                            // when the counter stayed at zero.
                                            if (dataReader.HasRows)
                                            {
                                                phyto.State = RecognitionState.Ambiguous;
                                            }
                                            else
                                            {
                                                phyto.State = RecognitionState.NotFounded;
                                            }
                                        }
                                        else
                                        {
                                            // An ambiguous phyto also receives a newly generated
                                            // PhytoId instead of any of the stored ids.
                                            phyto.PhytoId = Guid.NewGuid();
                                            phyto.State = RecognitionState.Ambiguous;
                                        }
                                    }
                                }
                            }
                        }


                    }
                    catch (SqlException se)
                    {
                        // The exception and businessResult go to the handler; the loop stops at
                        // the phyto that failed.
                        SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                        exceptionHandler.Analyze(se, businessResult);
                    }
                }
                // Completed even when an error was caught, as in the other methods.
                sharedTransacitonScope.Complete();
            }


            // Returns the same phytos list, updated in place.
            return phytos;
        }


    }
}
