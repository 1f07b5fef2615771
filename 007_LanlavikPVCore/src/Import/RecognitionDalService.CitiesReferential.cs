/*
 * Matches imported recognition records (other supplies, crop destinations, botanical species,
 * varieties, cities and invoices) against database rows. Each matched record gets the matched
 * identifier, a state of Found, NotFound or Multiple, and usually a fresh association Guid. Most
 * methods build a SELECT whose WHERE clauses depend on the recognition keys passed in, run it once
 * per record inside a new transaction scope or data access session, and write the outcome back
 * into the caller's own list, which is then returned. Where rows are counted, reading stops at the
 * second row, so a unique match can be told apart from duplicates without reading every row. City
 * recognition can also create a domain city copied from a referential city when the current user's
 * rights allow it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.City;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;


namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region OtherSupperlyRecognition

        /// <summary>
        /// Works in two stages for each record that is neither Found nor referential: it first
        /// looks for a supply in the record's own farm group, then falls back to supplies attached
        /// to no farm group. The keys list only decides whether any work is done, since its values
        /// never shape the query. SQL errors are stored in the returned result instead of being
        /// thrown.
        /// </summary>
        internal BusinessResult<List<OtherSupplyRecognition>> OtherSuppliesRecognitionOrtho(List<OtherSupplyRecognition> datas, List<string> keys)
        {
            BusinessResult<List<OtherSupplyRecognition>> businessResult = new BusinessResult<List<OtherSupplyRecognition>>();

            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // If either list is empty, no connection is opened and the list is returned unchanged
            // inside a successful result.
            if (keys.Count > 0 && datas.Count > 0)
            {
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        try
                        {
                            // Records that are already Found are skipped, and referential records
                            // keep whatever state they came in with.
                            foreach (OtherSupplyRecognition data in datas.Where(item => item.State != RecognitionState.Found))
                            {
                                // Switch to group or domain association
                                if (!data.IsReferential && data.State != RecognitionState.Found)
                                {
                                    // When the record's FarmGroupId is an empty Guid, this first
                                    // attempt already queries FarmGroupId IS NULL, so the fallback
                                    // below repeats the same lookup and gives the same answer.
                                    data.OtherSupplyId = OtherSupplyRecognitionGroupOrDomain(data.FarmGroupId, data, connect);
                                    if (!GuidHelper.IsNullOrEmpty(data.OtherSupplyId))
                                    {
                                        // Find in group
                                        data.AssociationId = Guid.NewGuid();
                                        data.State = RecognitionState.Found;
                                    }
                                    else
                                    {
                                        // Passing Guid.Empty makes the helper add FarmGroupId IS
                                        // NULL, so this looks for domain-level supplies that
                                        // belong to no farm group.
                                        data.OtherSupplyId = OtherSupplyRecognitionGroupOrDomain(Guid.Empty, data, connect);
                                        if (!GuidHelper.IsNullOrEmpty(data.OtherSupplyId))
                                        {
                                            // Find in domain
                                            data.AssociationId = Guid.NewGuid();
                                            data.State = RecognitionState.Found;
                                        }
                                        else
                                        {
                                            // not found 
                                            data.State = RecognitionState.NotFound;
                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // A SqlException ends the loop early; the handler records it in
                            // businessResult, and records processed before the error keep their
                            // new state.
                            SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                            handler.Analyze(sqlException, businessResult);
                        }
                    }

                    // The scope is completed even when a SqlException was caught, because the work
                    // inside only runs SELECT statements.
                    scope.Complete();
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Looks up a supply by name in the current domain, restricted either to the given farm
        /// group or to supplies with no farm group. It returns the supply Id only when exactly one
        /// row matches; zero rows and duplicate rows both return Guid.Empty, so callers cannot tell
        /// the two apart.
        /// </summary>
        public static Guid OtherSupplyRecognitionGroupOrDomain(Guid farmGroupId, OtherSupplyRecognition reco, ConnectBase connect)
        {
            const string formatSqlGroup = @"SELECT SupplyId as Id FROM PV.OtherSupply 
                        INNER JOIN PV.Supply ON PV.Supply.Id = PV.OtherSupply.SupplyId 
                        WHERE PV.OtherSupply.DomainId = @DomainId AND PV.Supply.Name = @Name ";
            // The string from GetCollate goes right after the @Name comparison, and the farm group
            // condition is appended only after it.
            string sql = formatSqlGroup + SqlQueryService.GetCollate();
            Guid otherSupplyId = Guid.Empty;

            if (!GuidHelper.IsNullOrEmpty(farmGroupId))
            {
                sql = sql + " AND PV.OtherSupply.FarmGroupId = @FarmGroupId";
            }
            else
            {
                sql = sql + " AND PV.OtherSupply.FarmGroupId IS NULL";
            }

            using (SqlCommand command = connect.CreateSqlCommand(sql))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                {
                    // @FarmGroupId is bound only when the SQL text references it, which keeps the
                    // parameter list in step with the query built above.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                }

                // A null name is replaced by String.Empty so the @Name parameter always carries a
                // value.
                if (string.IsNullOrEmpty(reco.Name))
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", String.Empty, false));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", reco.Name, false));
                }

                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    // nVal ends at 0, 1 or 2. For example, two supplies with the same name in the
                    // same scope push nVal to 2, the loop breaks, and Guid.Empty is returned even
                    // though otherSupplyId already holds the first row's Id.
                    int nVal = 0;
                    while (dataReader.Read())
                    {
                        nVal++;
                        if (nVal > 1)
                        {
                            break;
                        }
                        otherSupplyId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                    }
                    if (nVal == 1)
                    {
                        return otherSupplyId;
                    }
                    return Guid.Empty;
                }
            }
        }

        #endregion

        #region DestinationRecognition

        /// <summary>
        /// Matches crop destinations in the system table by code and/or SIEX code, depending on
        /// which keys are present. Unlike the supply matcher, it reports duplicates as Multiple,
        /// and it resets DestinationId to 0 whenever there is no unique match.
        /// </summary>
        public static BusinessResult<List<DestinationRecognition>> DestinationRecognizeReferentiel(List<DestinationRecognition> datas, List<string> keyRN)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            StringBuilder sql = new StringBuilder(@"  SELECT Id 
                        FROM PV_System.CropDestination 
                        WHERE DomainId = @DomainId ");

            // Unknown keys are ignored. With no recognized key the query filters on the domain
            // alone, so a domain that holds two or more destinations gives Multiple for every
            // record.
            foreach (string key in keyRN)
            {
                switch (key)
                {
                    case "VAR_DESTINATION_CODE":
                        sql.Append(" AND Code = @CodeEdi");
                        break;
                    case "VAR_DESTINATION_SIEXCODE":
                        sql.Append(" AND SiexCode = @SiexCode");
                        break;
                }
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    BusinessResult<List<DestinationRecognition>> businessResult = new BusinessResult<List<DestinationRecognition>>();

                    try
                    {
                        // A single command serves every record; its parameters are cleared and
                        // rebound on each pass so values from the previous record are neither
                        // reused nor added twice.
                        using (SqlCommand command = connect.CreateSqlCommand(sql.ToString()))
                        {
                            int nVal;
                            // destinationId lives outside the loop, but it is only read when nVal
                            // is 1, and in that case this record's own row has just set it.
                            int destinationId = 0;
                            foreach (DestinationRecognition readedData in datas)
                            {
                                if (readedData.State != RecognitionState.Found)
                                {
                                    nVal = 0;

                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                    // add parameters recognition keys
                                    if (keyRN.Contains("VAR_DESTINATION_CODE"))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeEdi", readedData.Code, false));
                                    }
                                    if (keyRN.Contains("VAR_DESTINATION_SIEXCODE"))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", readedData.SIEXCode, false));
                                    }

                                    using (SqlDataReader rdr = command.ExecuteReader())
                                    {
                                        while (rdr.Read())
                                        {
                                            nVal++;
                                            if (nVal > 1)
                                            {
                                                break;
                                            }
                                            destinationId = rdr.GetInt32(0);
                                        }
                                    }

                                    // Outcome by row count: 1 gives Found with the Id and a new
                                    // AssociationId, 0 gives NotFound, and 2 gives Multiple.
                                    if (nVal == 1)
                                    {
                                        readedData.DestinationId = destinationId;
                                        readedData.State = RecognitionState.Found;
                                        readedData.AssociationId = Guid.NewGuid();
                                    }
                                    else
                                    {
                                        readedData.DestinationId = 0;
                                        if (nVal == 0)
                                        {
                                            readedData.State = RecognitionState.NotFound;
                                        }
                                        else
                                        {
                                            readedData.State = RecognitionState.Multiple;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // A SqlException stops the remaining records; they keep their incoming
                        // state while the error goes into businessResult.
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(sqlException, businessResult);
                    }
                    // The scope is completed and the list is returned even after a caught SQL
                    // error, because only SELECTs were run.
                    scope.Complete();

                    businessResult.Value = datas;
                    return businessResult;
                }
            }
        }
        #endregion

        #region BotanicalSpeciesRecognition

        /// <summary>
        /// Re-evaluates every record, including those already Found, against the system botanical
        /// species of the referential domain, by name and/or Id depending on the keys. It uses a
        /// DataAccessSession that reports errors into the result, and the session is committed only
        /// when no error was recorded.
        /// </summary>
        internal static BusinessResult<List<BotanicalSpeciesRecognition>> BotanicalSpeciesRecognitionOrtho(List<BotanicalSpeciesRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<BotanicalSpeciesRecognition>> businessResult = new BusinessResult<List<BotanicalSpeciesRecognition>>();
            // A single scratch object is shared across all records. Its values reach a record only
            // when exactly one row was read for that record, so values left over from an earlier
            // record never leak into a NotFound or Multiple one.
            BotanicalSpeciesRecognition readedRecognition = new BotanicalSpeciesRecognition();
            int nVal = 0;
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT PV_System.BotanicalSpecies.Id as Id \r\n" +
                                "FROM PV_System.BotanicalSpecies \r\n" +
                                "WHERE PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_BOTANICALSPECIES_NAME":
                        // The collate string follows the Name comparison. Each clause is written
                        // with AppendLine, so the query spans several lines.
                        sql.AppendLine(" AND PV_System.BotanicalSpecies.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case "VAR_BOTANICALSPECIES_ID":
                        sql.AppendLine(" AND PV_System.BotanicalSpecies.Id = @Id");
                        break;
                }
            }
            sql.AppendLine(";");
            using (DataAccessSession<SqlDataExceptionHandler<Threshold>> session = new DataAccessSession<SqlDataExceptionHandler<Threshold>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sql.ToString()))
                {
                    foreach (BotanicalSpeciesRecognition readedData in datas)
                    {
                        command.Parameters.Clear();
                        // All three parameters are bound for every record, whichever keys built
                        // the query; any parameter the SQL does not use is simply left
                        // unreferenced.
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        command.SetParam("@Name", readedData.Name);
                        command.SetParam("@Id", readedData.Id);
                        nVal = 0;
                        using (DataAccessReaderResult rdr = command.ExecuteReader())
                        {
                            // After ExecuteReader, the success flag is checked before rows are
                            // read. Once the session has recorded an error, this record and every
                            // later one are left untouched.
                            if (businessResult.IsSuccess)
                            {
                                while (rdr.Read())
                                {
                                    nVal++;
                                    if (nVal > 1)
                                    {
                                        break;
                                    }
                                    readedRecognition.Id = rdr.GetValue<int>("Id");
                                    readedRecognition.AssociationId = Guid.NewGuid();
                                    readedRecognition.State = RecognitionState.Found;
                                }
                                if (nVal == 1)
                                {
                                    readedData.Id = readedRecognition.Id;
                                    readedData.State = readedRecognition.State;
                                    readedData.AssociationId = readedRecognition.AssociationId;
                                }
                                else if (nVal == 0)
                                {
                                    // NotFound resets Id to 0, while the Multiple branch below
                                    // keeps the record's incoming Id.
                                    readedData.Id = 0;
                                    readedData.State = RecognitionState.NotFound;
                                }
                                else
                                {
                                    readedData.State = RecognitionState.Multiple;
                                }
                            }
                        }
                    }
                    // Complete is called only when every command succeeded, so a recorded error
                    // leaves the session uncommitted.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
        #endregion

        #region VarietyRecognition

        /// <summary>
        /// Resolves varieties through associations already stored for this import rather than
        /// through a referential table. Each record's Code is offered under every GNIS code key
        /// present in keys. A match supplies the association Id, the variety Guid and the stored
        /// state, and errors are returned through the out parameter.
        /// </summary>
        public List<VarietyRecognition> VarietiesRecognitionAsso(List<VarietyRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            businessResult = new BusinessResult();
            
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    FindedAssociation matchAsso;
                    Dictionary<string, string> associatedValues;
                    try
                    {
                        foreach (VarietyRecognition reco in datas)
                        {
                            // A new dictionary is built for each record. Dictionary.Add throws
                            // ArgumentException if keys contains the same GNIS key twice, and that
                            // exception is not caught by the SqlException handler.
                            associatedValues = new Dictionary<string, string>();

                            foreach (string key in keys)
                            {
                                if (key == "VAR_VARIETY_CODEGNISP"
                                    || key == "VAR_VARIETY_CODEGNISIP"
                                    || key == "VAR_VARIETY_CODEGNISIS")
                                {
                                    associatedValues.Add(key, reco.Code);
                                }
                            }

                            // businessResult is passed in so that the association search can
                            // record its own errors in the same result the caller receives.
                            matchAsso = this.SearchValuesInAssociation(associatedValues, Concept.Variety, importId, connect, businessResult);

                            if (matchAsso != null)
                            {
                                reco.AssociationId = matchAsso.AssociationId;
                                // BusinessId is parsed with the Guid constructor, which throws
                                // FormatException for a string that is not a Guid; that exception
                                // also escapes the SqlException catch.
                                reco.VarietyId = new Guid(matchAsso.BusinessId);
                                reco.State = matchAsso.State;
                            }
                            else
                            {
                                // NotFound records still receive a fresh AssociationId, unlike the
                                // referential matchers, which leave it unset in that case.
                                reco.AssociationId = Guid.NewGuid();
                                reco.State = RecognitionState.NotFound;
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(sqlException, businessResult);
                    }
                }

                scope.Complete();
            }

            return datas;
        }
        #endregion

        #region CityRecognition

        /// <summary>
        /// Resolves each city code with a single batch query that returns a result code and an Id.
        /// Codes 1 and 2 mean a domain city already exists. Code 3 means only a referential city
        /// exists, and it is copied into the domain when the user has creation rights. Code 4 means
        /// nothing was found.
        /// </summary>
        public List<CityRecognition> CitiesRecognitionReferential(List<CityRecognition> cities, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(cities, "cities");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // The user's functions are loaded lazily, at most once per call and only if some city
            // reaches result code 3.
            FunctionManager functionManager = null;

            // The script falls through its steps using @@ROWCOUNT. It returns 1 when a domain city
            // has the code, 2 when a domain city is linked by NationalCityId to a referential city
            // with that code, 3 when only the referential city exists (ItemId is then the
            // referential Id), and 4 otherwise, with ItemId taken from PV.NEWEMPTYID(). If a step
            // matches several rows, the variable assignment keeps a single one of them.
            string sql = @"declare @ResultCode int, @ItemId uniqueidentifier;
                    SELECT @ResultCode = 1 , @ItemId =PV.City.Id 
                        FROM PV.City 
                        WHERE PV.City.Code =@CityCode  
                          AND PV.City.DomainId=@DomainId
  
                        if @@ROWCOUNT=0 -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                            SELECT @ResultCode = 2 , @ItemId = CityUser.Id 
                            FROM		PV.City		CityUser
                            INNER JOIN	PV.City		CityLanlavik
                                ON CityUser.NationalCityId = CityLanlavik.Id
                            WHERE	CityUser.DomainId = @DomainId
                            AND		CityLanlavik.Code		= @CityCode
                            AND		CityLanlavik.DomainId = @LanlavikDomainId

                            If @@ROWCOUNT = 0 
                            begin
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.City.Id 
                                FROM PV.City
                                WHERE PV.City.DomainId = @LanlavikDomainId
                                AND PV.City.Code = @CityCode
                            
                                If @@ROWCOUNT = 0 
                                    begin
                                        -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                        SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                                    end
                            end
                        end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    try
                    {
                        foreach (CityRecognition city in cities)
                        {
                            int resultCode = 0;
                            Guid cityId = Guid.Empty;

                            // A new command is created for each city, and its three parameters are
                            // bound again every time.
                            using (SqlCommand command = connect.CreateSqlCommand(sql))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@CityCode", city.Code, false));

                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    // If no row comes back, resultCode stays 0; none of the
                                    // branches below then applies, and the city's state is left
                                    // unchanged.
                                    if (dataReader.Read())
                                    {
                                        resultCode = SqlQueryService.GetIntFromDataReader(dataReader, "ResultCode");
                                        cityId = SqlQueryService.GetGuidFromDataReader(dataReader, "ItemId");
                                    }
                                }
                            }

                            if (resultCode == 1 || resultCode == 2)
                            {
                                city.BusinessId = cityId.ToString();
                                city.State = RecognitionState.Found;
                            }
                            else if (resultCode == 3)
                            {
                                if (functionManager == null)
                                {
                                    functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);
                                }

                                // Either the creation right or the add-from-referential right on
                                // the same function code is enough to allow the copy.
                                if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31")
                                    || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31"))
                                {
                                    // The filter loads only the referential city whose Id the
                                    // script returned, ignoring thresholds and including its
                                    // children's reference ids.
                                    CityPVFilter filterRef = new CityPVFilter
                                    {
                                        LoadFromReferential = true,
                                        RespectThreshold = false,
                                        LoadingLevel = LoadingLevel.WithChildrenReferenceIds,
                                        Ids = new HashSet<Guid>()
                                    };

                                    filterRef.Ids.Add(cityId);

                                    CityPVCollection refCities = new CityPVCollection(CityPVDalService.LoadNoSync(filterRef, connect, businessResult));

                                    // If the load does not return exactly one city, neither branch
                                    // sets a state, so the record keeps whatever state it had.
                                    if (refCities != null && refCities.Count == 1)
                                    {
                                        // The deep copy leaves the loaded referential object
                                        // untouched. Its new NationalCityId points back to the
                                        // referential city, which is exactly the link step 2 of
                                        // the script follows, so the same code resolves with
                                        // result code 2 on later runs.
                                        CityPV refCity = CloneableManager.DeepCopy<CityPV>(refCities[0]);
                                        refCity.Id = Guid.NewGuid();
                                        refCity.IsReferential = 0;
                                        refCity.NationalCityId = cityId.ToString();
                                        refCities = new CityPVCollection { refCity };

                                        BusinessResult addBusinessResult = new BusinessResult();
                                        // AddCities reports into a separate result that is merged
                                        // into the caller's result. The record is marked Found
                                        // with the new Id whatever that result contains.
                                        CityPVDalService.AddCities(refCities, addBusinessResult);
                                        businessResult.Merge(addBusinessResult);

                                        city.BusinessId = refCity.Id.ToString();
                                        city.State = RecognitionState.Found;
                                    }
                                }
                                else
                                {
                                    city.State = RecognitionState.NotFound;
                                }
                            }
                            else if (resultCode == 4)
                            {
                                city.State = RecognitionState.NotFound;
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                        handler.Analyze(sqlException, businessResult);
                    }
                }

                // The scope completes even when a SqlException was caught, which commits whatever
                // the city copies wrote before the error.
                scope.Complete();
            }
            return cities;
        }
        #endregion

        #region InvoiceRecognition

        /// <summary>
        /// Matches invoices against supply entries of the current domain, using the columns named
        /// by the keys. It follows the same session pattern as the botanical matcher: the success
        /// flag is checked per record, and the session is committed only on success.
        /// </summary>
        internal static BusinessResult<List<InvoiceRecognition>> InvoicesRecognitionOrtho(List<InvoiceRecognition> readedReco, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(readedReco, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<InvoiceRecognition>> returnedResult = new BusinessResult<List<InvoiceRecognition>>();
            InvoiceRecognition readedRecognition = new InvoiceRecognition();
            int nVal = 0;
            // This query uses the current domain Id, whereas the destination and botanical
            // matchers query the referential domain.
            StringBuilder sql = new StringBuilder("SELECT Id FROM PV.SupplyEntry WHERE DomainId =  @DomainId ");
            // Unknown keys are ignored; with none recognized, every supply entry in the domain
            // matches, and a domain with two or more entries yields Multiple.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_INVOICE_ID":
                        sql.Append(" AND Id = @Id");
                        break;
                    case "VAR_INVOICE_SUPPLYENTRYKIND":
                        sql.Append(" AND SupplyEntryKindId = @SupplyEntryKindId");
                        break;
                    case "VAR_INVOICE_DATE":
                        sql.Append(" AND EntryDate = @Date");
                        break;
                    case "VAR_INVOICE_ISACOMPTACODE":
                        sql.Append(" AND BellatroComptaCode = @BellatroComptaCode");
                        break;
                    case "VAR_FARM_ID":
                        sql.Append(" AND FarmId = @FarmId");
                        break;
                }
            }
            sql.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<InvoiceRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<InvoiceRecognition>>(returnedResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sql.ToString()))
                {
                    foreach (InvoiceRecognition readedData in readedReco)
                    {
                        command.Parameters.Clear();
                        // All five key parameters and the domain are bound for every record,
                        // whichever clauses are present in the SQL.
                        command.SetParam("@Id", readedData.BusinessId);
                        command.SetParam("@Date", readedData.EntryDate);
                        command.SetParam("@SupplyEntryKindId", readedData.SupplyEntryKindId);
                        command.SetParam("@BellatroComptaCode", readedData.BellatroComptaCode);
                        command.SetParam("@FarmId", readedData.FarmId);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        nVal = 0;
                        using (DataAccessReaderResult rdr = command.ExecuteReader())
                        {
                            if (returnedResult.IsSuccess)
                            {
                                while (rdr.Read())
                                {
                                    nVal++;
                                    if (nVal > 1)
                                    {
                                        break;
                                    }
                                    // GetValue falls back to Guid.Empty when the Id column holds
                                    // no value.
                                    readedRecognition.BusinessId = rdr.GetValue<Guid>("Id", Guid.Empty);
                                    readedRecognition.AssociationId = Guid.NewGuid();
                                    readedRecognition.State = RecognitionState.Found;
                                }
                                if (nVal == 1)
                                {
                                    readedData.BusinessId = readedRecognition.BusinessId;
                                    readedData.State = readedRecognition.State;
                                    readedData.AssociationId = readedRecognition.AssociationId;
                                }
                                else if (nVal == 0)
                                {
                                    // NotFound and Multiple both leave BusinessId as it came in,
                                    // whereas the botanical matcher resets Id to 0 for NotFound.
                                    readedData.State = RecognitionState.NotFound;
                                }
                                else
                                {
                                    readedData.State = RecognitionState.Multiple;
                                }
                            }
                        }
                    }
                    // Commits the session only when every record's query succeeded.
                    if (returnedResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            // The caller's own list is returned, with each processed record updated in place.
            returnedResult.Value = readedReco;
            return returnedResult;
        }
        #endregion InvoiceRecognition
    }
}
