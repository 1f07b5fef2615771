/*
 * Matches import rows for fertilizing products, targets, laboratories and farm groups against
 * existing database records, and sets each row's BusinessId, AssociationId and State. The "Ortho"
 * methods build one SELECT from the key list, where each handled key adds an equality filter. They
 * run it once per row with that row's parameters and classify the row by how many records come
 * back: one gives Recognize, none gives NotRegconizeAssociation, and more than one gives
 * MultipleRecognize. The "Asso" laboratory method instead looks up a stored association and,
 * depending on the user's third-user kind, confirms it against the external third and the allowed
 * farm groups. Each query builder and its parameter helper must handle the same keys, so every
 * placeholder in the SQL gets a parameter. The input lists are changed in place and returned as
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Model;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {

        private static StringBuilder ComputeQueryMotivationReco(List<string> keys)
        {
            StringBuilder querySB = new StringBuilder(@"SELECT PV.Motivation.Id AS MotivationId FROM PV.Motivation WHERE PV.Motivation.DomainId = @DomainId ");

            foreach (var key in keys)
            {
                // Only the motivation-name key adds a filter, and each occurrence in the list
                // appends it again.
                if (key == DuballAssociation.KeyDuball.VAR_MOTIVATION_NAME)
                {
                    querySB.Append(" AND PV.Motivation.Name = @Name " + SqlQueryService.GetCollate());
                }

            }
            querySB.Append(";");

            return querySB;
        }

        /// <summary>
        /// Reco la ligne d'engrais
        /// </summary>
        public static BusinessResult<List<OADFertilizingRecognition>> OADFertilizingsRecognitionOrtho(List<OADFertilizingRecognition> datas, List<string> keys)
        {
            // Both lists are checked before any work, so a null list never reaches the database.
            ParameterHelper.CheckNullParameter(datas, nameof(datas));
            ParameterHelper.CheckNullParameter(keys, nameof(keys));

            BusinessResult<List<OADFertilizingRecognition>> businessResult = new BusinessResult<List<OADFertilizingRecognition>>();

            int nbResult = 0;

            // Scratch object shared by all rows. It holds the last row read and is copied onto a
            // data row only when exactly one match was found.
            OADFertilizingRecognition reconizantOADFertilizing = new OADFertilizingRecognition();

            // Entries of the current domain and of the shared Lanlavik domain both qualify, so the
            // same name in both domains counts as two matches and makes the record ambiguous.
            StringBuilder querySB = new StringBuilder(@"SELECT PV.OADFertilizing.Id AS OADFertilizingId FROM PV.OADFertilizing 
                            WHERE (PV.OADFertilizing.DomainId = @DomainId OR   PV.OADFertilizing.DomainId = @LanlavikDomainId) ");

            foreach (var key in keys)
            {
                // The name key is the only key that narrows the search; with no name key every
                // fertilizing entry of both domains matches.
                if (key == DuballAssociation.KeyDuball.VAR_OADFERTILIZING_NAME)
                {
                    querySB.Append(" AND PV.OADFertilizing.Name = @Name " + SqlQueryService.GetCollate());
                }
            }

            querySB.Append(";");

            // The session is given businessResult, so SQL errors raised through it are recorded
            // there and leave IsSuccess false. That is why IsSuccess is tested after each
            // execution and before committing.
            using (DataAccessSession<SqlDataExceptionHandler<OADFertilizingRecognition>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADFertilizingRecognition>>(businessResult))
            {
                using (DataAccessCommand searchCommand = dataAccessSession.CreateSqlCommand(querySB.ToString()))
                {
                    foreach (OADFertilizingRecognition data in datas)
                    {
                        // One command is reused for all rows. Its parameters are cleared and set
                        // again from the current row and the current and shared domain ids before
                        // each execution.
                        searchCommand.Parameters.Clear();
                        searchCommand.SetParam("@Name", data.Name);
                        searchCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        searchCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        nbResult = 0;

                        using (DataAccessReaderResult reader = (searchCommand.ExecuteReader()))
                        {
                            // When the execution failed, the row keeps its previous state and
                            // values.
                            if (businessResult.IsSuccess)
                            {
                                while (reader.Read())
                                {
                                    nbResult++;

                                    // Reading stops at the second record because two are already
                                    // enough to call the row ambiguous. The scratch object still
                                    // holds the first record. For example, 2 records in the
                                    // database give nbResult = 2 and MultipleRecognize.
                                    if (nbResult > 1)
                                    {
                                        break;
                                    }

                                    reconizantOADFertilizing.BusinessId = reader.GetGuidValue("OADFertilizingId");
                                    reconizantOADFertilizing.AssociationId = Guid.NewGuid();
                                    reconizantOADFertilizing.State = RecognitionState.Recognize;
                                }

                                // A single match copies the found id, a newly generated
                                // AssociationId and Recognize onto the row, then moves to the next
                                // row.
                                if (nbResult == 1)
                                {
                                    data.BusinessId = reconizantOADFertilizing.BusinessId;
                                    data.State = reconizantOADFertilizing.State;
                                    data.AssociationId = reconizantOADFertilizing.AssociationId;
                                    continue;
                                }

                                // No match leaves BusinessId and AssociationId as they were and
                                // only changes the state.
                                if (nbResult == 0)
                                {
                                    data.State = RecognitionState.NotRegconizeAssociation;
                                    continue;
                                }

                                // Reached only when nbResult is 2. BusinessId and AssociationId on
                                // the row are left unchanged.
                                data.State = RecognitionState.MultipleRecognize;

                            }
                        }
                    }

                    // The session is committed only when no row's query failed. Otherwise it is
                    // disposed without Complete.
                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            // The returned value is the same list that was passed in, now carrying the updated
            // states.
            businessResult.Value = datas;

            return businessResult;
        }

        /// <summary>
        /// Recconais les données cibles
        /// </summary>
        public static BusinessResult<List<TargetRecognition>> TargetsRecognitionOrtho(List<TargetRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, nameof(datas));
            ParameterHelper.CheckNullParameter(keys, nameof(keys));
            BusinessResult<List<TargetRecognition>> businessResult = new BusinessResult<List<TargetRecognition>>();

            int nbResult = 0;

            TargetRecognition reconizantTarget = new TargetRecognition();

            // The query text depends only on the keys, so it is built once and reused for every
            // row.
            StringBuilder querySQB = ComputeQueryTargesReco(keys);

            // SQL errors are routed into businessResult, which gates each row's classification and
            // the final Complete.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand searchCommand = dataAccessSession.CreateSqlCommand(querySQB.ToString()))
                {
                    // An index loop is used because the parameter helper takes the whole list plus
                    // the index of the current row.
                    for (int i = 0; i < datas.Count; i++)
                    {
                        nbResult = 0;
                        // Rows already recognized, for example by an earlier association pass, and
                        // referential rows are skipped and keep their state. nbResult is reset
                        // before this test, so skipped rows leave no count behind.
                        if (datas[i].State != RecognitionState.Recognize && !datas[i].IsReferential)
                        {
                            // Parameters are rebuilt for each row so that one row's values never
                            // carry over to the next query.
                            searchCommand.ClearParams();
                            searchCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                            // Adds @Name only when the name key is present, which matches the
                            // placeholder that ComputeQueryTargesReco appends for the same key.
                            AddParamsTargetsRecoOrtho(datas, keys, searchCommand, i);

                            using (DataAccessReaderResult reader = searchCommand.ExecuteReader())
                            {
                                if (businessResult.IsSuccess)
                                {
                                    while (reader.Read())
                                    {
                                        nbResult++;

                                        if (nbResult > 1)
                                        {
                                            break;
                                        }

                                        reconizantTarget.BusinessId = reader.GetGuidValue("TargetId");
                                        reconizantTarget.AssociationId = Guid.NewGuid();
                                        reconizantTarget.State = RecognitionState.Recognize;
                                    }

                                    if (nbResult == 1)
                                    {
                                        datas[i].BusinessId = reconizantTarget.BusinessId;
                                        datas[i].State = reconizantTarget.State;
                                        datas[i].AssociationId = reconizantTarget.AssociationId;
                                        continue;
                                    }

                                    if (nbResult == 0)
                                    {
                                        // Unlike the fertilizing method, a target with no match
                                        // also has its BusinessId reset to Guid.Empty.
                                        datas[i].BusinessId = Guid.Empty;
                                        datas[i].State = (RecognitionState.NotRegconizeAssociation);
                                        continue;
                                    }

                                    // Two or more matches mark the row ambiguous and leave its ids
                                    // untouched.
                                    datas[i].State = RecognitionState.MultipleRecognize;
                                }
                            }
                        }
                        
                    }
                }

                // The commit happens only if every executed query succeeded.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            businessResult.Value = datas;

            return businessResult;
        }

        private static void AddParamsTargetsRecoOrtho(List<TargetRecognition> datas, List<string> keys, DataAccessCommand searchCommand, int i)
        {
            foreach (var key in keys)
            {
                if (key == DuballAssociation.KeyDuball.VAR_TARGET_NAME)
                {
                    searchCommand.SetParam("@Name", datas[i].Name);
                }
            }
        }

        private static StringBuilder ComputeQueryTargesReco(List<string> keys)
        {
            StringBuilder querySQB = new StringBuilder(@"SELECT PV.Target.Id AS TargetId FROM PV.Target WHERE PV.Target.DomainId = @DomainId ");

            foreach (var key in keys)
            {
                if (key == DuballAssociation.KeyDuball.VAR_TARGET_NAME)
                {
                    querySQB.Append(" AND PV.Target.Name = @Name " + SqlQueryService.GetCollate());
                }
            }
            querySQB.Append(";");

            return querySQB;
        }

        
        /// <summary>
        /// Lazily computes the user's third-user kind once per instance and caches it in
        /// _neededThirdUserKind. Unknown works as the "not yet computed" value, so a lookup that
        /// itself returns Unknown is repeated on every call.
        /// </summary>
        public ThirdUserKind NeededThirdUserKind(Connect connect)
        {
            if (_neededThirdUserKind == ThirdUserKind.Unknown)
            {
                var result = new BusinessResult();
                // Any violations the lookup records go into a local BusinessResult that is not
                // returned to the caller.
                _neededThirdUserKind = FunctionManagerServerHelper.GetUserThirdUserKind(new FunctionManager(), connect, result);
            }
            return _neededThirdUserKind;
        }

        /// <summary>
        /// Reconnais les données de laboratoire
        /// PV_LaboratoriesRecognition
        /// </summary>
        public BusinessResult<List<LaboratoryRecognition>> LaboratoriesRecognitionAsso (List<LaboratoryRecognition> datas, List<string> keys, Guid importId, List<Guid> farmGroupIds)
        {
            // Both lists are validated up front. farmGroupIds is read only in the Siret branch
            // below.
            ParameterHelper.CheckNullParameter(datas, nameof(datas));
            ParameterHelper.CheckNullParameter(keys, nameof(keys));

            BusinessResult<List<LaboratoryRecognition>> businessResult = new BusinessResult<List<LaboratoryRecognition>>();

            FindedAssociation reconizantAssociation;
            Dictionary<string, string> keysAssoValues;

            // RequiresNew gives this recognition its own transaction, independent of any ambient
            // one. The connection is opened inside the scope so that its work belongs to it.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        var thirdService = new LoadThirdService();
                        foreach (LaboratoryRecognition data in datas)
                        {
                            // A fresh key/value map is built per row. Only the laboratory name key
                            // is collected, mapped to the row's Name, so without that key the
                            // association search receives an empty map.
                            keysAssoValues = new Dictionary<string, string>();
                            foreach (string key in keys)
                            {
                                if (key == DuballAssociation.KeyDuball.VAR_LABORATORY_NAME)
                                {
                                    keysAssoValues.Add(key, data.Name);
                                }
                            }

                            // Looks up a stored association for the PVLaboratory concept within
                            // this import. A null result is handled below as "no association
                            // found".
                            reconizantAssociation = SearchValuesInAssociation(keysAssoValues, Concept.PVLaboratory, importId, connect, businessResult);

                            var hasExternalThird = false;
                            // For Siret-kind users an association alone is not enough: the
                            // associated business id must resolve to exactly one external third
                            // that fits the import's farm groups.
                            if (reconizantAssociation != null && NeededThirdUserKind(connect) == ThirdUserKind.Siret)
                            {
                                LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter();
                                lookupExternalThirdFilter.LoadingLevel = LoadingLevel.Simple;
                                // The association keeps BusinessId as a string. It is converted to
                                // a Guid to load only that third at the simple loading level.
                                lookupExternalThirdFilter.IdsToLoad = new HashSet<Guid> { new Guid(reconizantAssociation.BusinessId) };

                                BusinessResult businessResultLoadExternalThird;
                                LookupExternalThirdCollection lookupExternalThirdCollection = thirdService.LoadExternalThirds(lookupExternalThirdFilter, connect, out businessResultLoadExternalThird);

                                // The third is accepted when the load had no violations, exactly
                                // one third came back, and that third either has no farm group or
                                // has one listed in farmGroupIds. For example, with farmGroupIds =
                                // {A}, a third in A or in no group passes, while a third in B
                                // fails.
                                if (!businessResultLoadExternalThird.HasViolations() && lookupExternalThirdCollection != null
                                    && lookupExternalThirdCollection.Count == 1 
                                    && ((!lookupExternalThirdCollection[0].FarmGroupId.IsNullOrEmpty() && farmGroupIds.Exists(id => id == lookupExternalThirdCollection[0].FarmGroupId.Value))
                                        || lookupExternalThirdCollection[0].FarmGroupId.IsNullOrEmpty()))
                                {
                                    hasExternalThird = true;
                                }
                                
                                // Violations from the external third load are merged whether or
                                // not the third was accepted, so they reach the caller.
                                businessResult.Merge(businessResultLoadExternalThird);
                            }
                            else if (NeededThirdUserKind(connect) == ThirdUserKind.User)
                            {
                                // For User-kind users no external third check is made. A row still
                                // counts as recognized only if an association was found.
                                hasExternalThird = true;
                            }

                            // The association's id, business id and state are copied only when an
                            // association exists and the third check passed or was not needed.
                            if (reconizantAssociation != null && (hasExternalThird))
                            {
                                data.AssociationId = reconizantAssociation.AssociationId;
                                data.BusinessId = new Guid(reconizantAssociation.BusinessId);
                                data.State = reconizantAssociation.State;
                            }
                            else
                            {
                                // Every unrecognized row still gets a newly generated
                                // AssociationId. Its BusinessId is left as it was.
                                data.AssociationId = Guid.NewGuid();
                                data.State = RecognitionState.NotRegconizeAssociation;
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // SQL errors are converted into violations on businessResult instead of
                        // propagating. Other exception types are not caught here.
                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                        sqlDataExceptionHandler.Analyze(e, businessResult);
                    }
                }

                // Reached also after a caught SqlException, so the scope is completed whenever no
                // other exception escapes.
                scope.Complete();
            }
            

            // The input list is returned as the value, updated in place.
            businessResult.Value = datas;

            return businessResult;
        }

        /// <summary>
        /// Reconnaître les données de laboratoire de façon Orthographique
        /// PV_LaboratoriesRecognitionOrtho
        /// </summary>
        public static BusinessResult<List<LaboratoryRecognition>> LaboratoriesRecognitionOrtho(List<LaboratoryRecognition> laboratories, List<string> keys, bool recoCompany, List<Guid> farmGroupIds)
        {
            ParameterHelper.CheckNullParameter(laboratories, nameof(laboratories));
            ParameterHelper.CheckNullParameter(keys, nameof(keys));
            BusinessResult<List<LaboratoryRecognition>> businessResult = new BusinessResult<List<LaboratoryRecognition>>();

            int nbResult = 0;

            // Scratch holder for the record being read. Its values are copied only when exactly
            // one match is found.
            LaboratoryRecognition reconizantLaboratory = new LaboratoryRecognition();

            // Built once from the keys and recoCompany, and reused for every laboratory row.
            string queryString = ComputeQueryLabo(keys, recoCompany);

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand searchCommand = connect.CreateSqlCommand(queryString))
                        {
                            for (int i = 0; i < laboratories.Count; i++)
                            {
                                // Rows already recognized keep their state and are not queried
                                // again.
                                if (laboratories[i].State != RecognitionState.Recognize)
                                {
                                    searchCommand.Parameters.Clear();
                                    // The domain parameter is created through SqlQueryService and
                                    // added first, after clearing the previous row's parameters.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // Adds the parameters for row i, including @FarmGroupId
                                    // whenever recoCompany forces the company filter into the
                                    // query.
                                    AddParamsLaboratoriesRecoOrtho(laboratories, keys, recoCompany, farmGroupIds, searchCommand, i);

                                    using (SqlDataReader reader = searchCommand.ExecuteReader())
                                    {
                                        // HasRows separates the "no match" case from the counting
                                        // below.
                                        if (reader.HasRows)
                                        {

                                            while (reader.Read())
                                            {

                                                nbResult++;
                                                // Reading stops at the second row, because two
                                                // matches already make the laboratory ambiguous.
                                                if (nbResult > 1)
                                                {
                                                    break;
                                                }

                                                // The id is read from the ThirdId column, the alias
                                                // given in ComputeQueryLabo.
                                                reconizantLaboratory.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                                                reconizantLaboratory.AssociationId = Guid.NewGuid();
                                                reconizantLaboratory.State = RecognitionState.Recognize;
                                            }
                                            if (nbResult == 1)
                                            {
                                                laboratories[i].BusinessId = reconizantLaboratory.BusinessId;
                                                laboratories[i].State = reconizantLaboratory.State;
                                                laboratories[i].AssociationId = reconizantLaboratory.AssociationId;
                                            }
                                            else
                                            {
                                                // Two or more matches mark the row ambiguous. Its
                                                // ids are not changed.
                                                laboratories[i].State = (RecognitionState.MultipleRecognize);
                                            }
                                            // nbResult is declared outside the loop, so it must be
                                            // reset here. Otherwise a row after a single match
                                            // would start at 1, and its own single match would
                                            // count as 2 and be wrongly marked MultipleRecognize.
                                            nbResult = 0;
                                        }
                                        else
                                        {
                                            // No match clears BusinessId to Guid.Empty.
                                            laboratories[i].BusinessId = Guid.Empty;
                                            laboratories[i].State = (RecognitionState.NotRegconizeAssociation);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (SqlException e)
                    {
                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                        sqlDataExceptionHandler.Analyze(e, businessResult);
                    }

                }

                scope.Complete();
            }

            businessResult.Value = laboratories;

            return businessResult;
        }

        private static void AddParamsLaboratoriesRecoOrtho(List<LaboratoryRecognition> laboratories, List<string> keys, bool recoCompany, List<Guid> farmGroupIds,
            SqlCommand searchCommand, int i)
        {
            foreach (string key in keys)
            {
                switch (key)
                {
                    case DuballAssociation.KeyDuball.VAR_LABORATORY_NAME:
                        searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", laboratories[i].Name));
                        break;
                    case DuballAssociation.KeyDuball.VAR_LABORATORY_SIRET:
                        searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", laboratories[i].Siret));
                        break;
                    // Whichever farm-group key was chosen (id, Siret or code), the query compares
                    // against a farm group id, so each of them binds the row's FarmGroupId.
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_ID:
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_SIRET:
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_CODE:
                        searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", laboratories[i].FarmGroupId));
                        break;
                }
            }

            // When recoCompany is set and no farm-group key supplied the parameter,
            // ComputeQueryLabo still appended the company filter, so @FarmGroupId has to be
            // provided here.
            if (recoCompany && !searchCommand.Parameters.Contains("@FarmGroupId"))
            {
                // si on a pas l'exploitation on doit prendre la company de l'exploitation de l'import
                if (farmGroupIds.Count == 1)
                {
                    // With exactly one farm group in the import, that farm group's company is used
                    // for every row.
                    var id = farmGroupIds[0];
                    searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", id)); 

                }
                else
                {
                    // With zero or several import farm groups, the row's own FarmGroupId is bound
                    // instead.
                    searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", laboratories[i].FarmGroupId));
                }
            }
        }

        private static string ComputeQueryLabo(List<string> keys, bool recoCompany)
        {
            StringBuilder queryStringBuilder = new StringBuilder(@"SELECT PV.Third.Id AS ThirdId FROM PV.Third  
                                    INNER JOIN PV.ExternalThird  ON  PV.ExternalThird.ExternalThirdId = PV.Third.Id
                                    INNER JOIN PV.Third_ThirdKind on Third_ThirdKind.ThirdId = PV.Third.Id
                                WHERE PV.Third.DomainId = @DomainId 
                                AND PV.Third_ThirdKind.ThirdKindId = 6 ");  // 6 = ThirdKind.Laboratory

            // Records whether a farm-group filter was already added, so the company filter below
            // is not appended a second time.
            bool hasFarmGroupIn = false;
            foreach (var key in keys)
            {
                switch (key)
                {
                    case DuballAssociation.KeyDuball.VAR_LABORATORY_NAME:
                        // No leading space is needed here because the base query text ends with a
                        // space.
                        queryStringBuilder.Append("AND PV.Third.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case DuballAssociation.KeyDuball.VAR_LABORATORY_SIRET:
                        queryStringBuilder.Append("AND PV.Third.NationalIdentification = @Siret " + SqlQueryService.GetCollate());
                        break;
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_ID:
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_SIRET:
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_CODE:
                        // recoCompany widens the match to any laboratory of the farm group's
                        // company. Without it, only laboratories tied to that exact farm group
                        // match.
                        if (recoCompany)
                        {
                            queryStringBuilder.Append(" AND (PV.ExternalThird.CompanyId = (SELECT CompanyId FROM PV.FarmGroup Where Id = @FarmGroupId ))");
                        }
                        else
                        {
                            queryStringBuilder.Append(" AND (PV.ExternalThird.FarmGroupId = @FarmGroupId )");
                        }
                        hasFarmGroupIn = true;
                        break;
                }

            }

            // recoCompany always restricts by company, even when no farm-group key was given. The
            // parameter helper fills @FarmGroupId in that case.
            if (!hasFarmGroupIn && recoCompany)
            {
                queryStringBuilder.Append(" AND (PV.ExternalThird.CompanyId = (SELECT CompanyId FROM PV.FarmGroup Where Id = @FarmGroupId ))");
            }

            queryStringBuilder.Append(";");

            return queryStringBuilder.ToString();

        }



        /// <summary>
        /// PV_FarmGroupsRecognitionOrtho
        /// </summary>
        public List<FarmGroupRecognition> FarmGroupsRecognitionOrtho(List<FarmGroupRecognition> farmGroups, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmGroups, nameof(farmGroups));
            ParameterHelper.CheckNullParameter(keys, nameof(keys));

            // A new result is assigned to the out parameter first, so callers always receive one,
            // even when nothing is found.
            businessResult = new BusinessResult();

            int nbResult = 0;

            FarmGroupRecognition recognizedFarmGroup;

            // The query is built once from the keys and reused for every farm group row.
            StringBuilder queryBuilder = ComputeQueryFarmGroupsReco(keys);

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand searchCommand = connect.CreateSqlCommand(queryBuilder.ToString()))
                        {
                            // One scratch object serves all rows. Only a unique match is copied
                            // from it.
                            recognizedFarmGroup = new FarmGroupRecognition();
                            for (int i = 0; i < farmGroups.Count; i++)
                            {
                                // Rows already recognized are left as they are and not queried
                                // again.
                                if (farmGroups[i].State != RecognitionState.Recognize)
                                {
                                    searchCommand.Parameters.Clear();
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    AddParamsFarmGroupsRecoOrtho(farmGroups, keys, searchCommand, i);
                                    // The counter is reset before each query so that previous rows
                                    // do not affect this row's count.
                                    nbResult = 0;
                                    using (SqlDataReader reader = searchCommand.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            while (reader.Read())
                                            {
                                                nbResult++;
                                                if (nbResult > 1)
                                                {
                                                    break;
                                                }

                                                // The name is read together with the id so that it
                                                // can fill in a missing name on the imported row.
                                                recognizedFarmGroup.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                                recognizedFarmGroup.State = RecognitionState.Recognize;
                                                recognizedFarmGroup.Name = SqlQueryService.GetStringFromDataReader(reader, "FarmGroupName");
                                                recognizedFarmGroup.AssociationId = Guid.NewGuid();
                                            }
                                            if (nbResult == 1)
                                            {
                                                farmGroups[i].BusinessId = recognizedFarmGroup.BusinessId;
                                                farmGroups[i].State = recognizedFarmGroup.State;
                                                farmGroups[i].AssociationId = recognizedFarmGroup.AssociationId;

                                                // on complete avec le nom d'exploitation
                                                if (String.IsNullOrEmpty(farmGroups[i].Name))
                                                {
                                                    farmGroups[i].Name = recognizedFarmGroup.Name;
                                                }

                                            }
                                            else
                                            {
                                                // Several distinct farm groups match, so the row is
                                                // ambiguous and its ids stay unchanged.
                                                farmGroups[i].State = RecognitionState.MultipleRecognize;
                                            }
                                        }
                                        else
                                        {
                                            // No match changes only the state. BusinessId is kept,
                                            // which matters because the id key searches by it.
                                            farmGroups[i].State = RecognitionState.NotRegconizeAssociation;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                        sqlDataExceptionHandler.Analyze(ex, businessResult);
                    }
                }

                // Completed even after a caught SqlException. The error is reported through the
                // out businessResult.
                scope.Complete();
            }

            // The same list is returned, updated in place. Failures are reported only through the
            // out parameter.
            return farmGroups;
        }

        /// <summary>
        /// Adds one parameter per key present, matching the placeholders of
        /// ComputeQueryFarmGroupsReco. The order of keys does not matter here because Contains is
        /// used.
        /// </summary>
        private static void AddParamsFarmGroupsRecoOrtho(List<FarmGroupRecognition> farmGroups, List<string> keys, SqlCommand searchCommand, int i)
        {
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_FARMGROUP_NAME))
            {
                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", farmGroups[i].Name));
            }
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_FARMGROUP_ID))
            {
                // The id key searches by the row's current BusinessId, so that id must already be
                // set on the row.
                searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmGroups[i].BusinessId));
            }
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_COMPANY_NAME))
            {
                // The company key binds the row's CompanyId Guid, not a name string.
                searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", farmGroups[i].CompanyId));
            }
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_FARMGROUP_SIRET))
            {
                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Siret", farmGroups[i].Siret));
            }
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_FARMGROUP_CODE))
            {
                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", farmGroups[i].Code));
            }
            if (keys.Contains(DuballAssociation.KeyDuball.VAR_FARMGROUP_FARMNAME))
            {
                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FarmName", farmGroups[i].FarmName));
            }
        }

        private static StringBuilder ComputeQueryFarmGroupsReco(List<string> keys)
        {
            // The joins to Farm and Third can return one row per farm of the same group. DISTINCT
            // merges these, so a farm group with several farms counts as one match rather than
            // looking ambiguous.
            StringBuilder farmGroupsQueryB = new StringBuilder(@"SELECT DISTINCT PV.FarmGroup.Id as FarmGroupId, PV.FarmGroup.Name as FarmGroupName 
                            FROM PV.FarmGroup 
                           INNER JOIN PV.Farm ON (PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.Farm.DomainId = PV.FarmGroup.DomainId)
                           INNER JOIN PV.Third ON(PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.FarmGroup.DomainId) 
                            WHERE PV.FarmGroup.DomainId = @DomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_NAME:
                        farmGroupsQueryB.Append(" AND PV.FarmGroup.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_ID:
                        farmGroupsQueryB.Append(" AND PV.FarmGroup.Id = @Id ");
                        break;
                    case DuballAssociation.KeyDuball.VAR_COMPANY_NAME:
                        {
                            // Only company-type solutions match on the row's CompanyId. Otherwise
                            // the key restricts the search to farm groups without a company.
                            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Company)
                            {
                                farmGroupsQueryB.Append(" AND PV.FarmGroup.CompanyId = @CompanyId ");
                            }
                            else
                            {
                                farmGroupsQueryB.Append(" AND PV.FarmGroup.CompanyId IS NULL ");
                            }
                        }
                        break;
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_SIRET:
                        // The Siret is compared with the national identification of the farm's
                        // third, reached through the Farm join, not with a column on FarmGroup.
                        farmGroupsQueryB.Append(" AND PV.Third.NationalIdentification = @Siret ");
                        break;
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_CODE:
                        // The code is matched on the farm, so a farm group matches if any of its
                        // farms has that code.
                        farmGroupsQueryB.Append(" AND PV.Farm.Code = @Code ");
                        break;
                    case DuballAssociation.KeyDuball.VAR_FARMGROUP_FARMNAME:
                        farmGroupsQueryB.Append(" AND PV.Third.Name  = @FarmName " + SqlQueryService.GetCollate());
                        break;
                }
            }

            return farmGroupsQueryB;
        }

    }
}
