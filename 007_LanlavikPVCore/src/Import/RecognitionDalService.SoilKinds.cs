/*
 * Matches imported records against reference tables in SQL Server: soil kinds, treatment kinds,
 * ZNT kinds, crop kinds, PAC plots, sources, DVP kinds and plot histories. Each method finds the
 * id of the matching row and sets a RecognitionState on each record: None when a match is found,
 * ObjectNotFound when none is, and, for soil kinds and plot histories, ImpossibleBestAssociation
 * when more than one row counts as a match. The import keys passed in choose which filters go into
 * the SQL, and the same keys choose which parameters get bound, so the two must stay in step.
 * Database errors are not thrown to the caller but are written into a BusinessResult, which also
 * decides whether the session is completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>Dal service for recognition </summary>
    public partial class RecognitionDalService
    {
        /// <summary>Permet de vérifier s'il existe déjà un type de sol dans le référentiel</summary>
        public static BusinessResult<List<SoilKindRecognition>> SoilKindsRecognitionRef(List<SoilKindRecognition> datas, List<string> keys)
        {
            // Both lists are checked before any work, so a null list fails at once and no session
            // is opened.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            // nb counts the rows flagged as found for the current record; it is reset for each
            // record at the top of the loop.
            int nb = 0;
            BusinessResult<List<SoilKindRecognition>> businessResult = new BusinessResult<List<SoilKindRecognition>>();
            // The SQL is built once from the keys and reused for every record; only the parameter
            // values change between records.
            StringBuilder searchQuery = ComputQuerySoilKindsReco(keys);

            // The session reports its errors into businessResult, and that is why IsSuccess is
            // tested after each read and again before Complete.
            using (DataAccessSession<SqlDataExceptionHandler<SoilKind>> session = new DataAccessSession<SqlDataExceptionHandler<SoilKind>>(businessResult))
            {
                // One command serves the whole loop, so its parameters must be cleared and bound
                // again for each record.
                using (DataAccessCommand searchCommand = session.CreateSqlCommand(searchQuery.ToString()))
                {
                    foreach (SoilKindRecognition recognition in datas)
                    {
                        // message is new for each record, so a match from an earlier record can
                        // never leak into this one.
                        nb = 0;
                        SoilKindRecognition message = new SoilKindRecognition();
                        // Records already resolved (State None) or marked as referential are left
                        // as they are and no query runs for them.
                        if (recognition.State == RecognitionState.None || recognition.IsReferential)
                        {
                            continue;
                        }
                        // The parameters must be cleared before binding, or the values from the
                        // previous record would still be attached to the command.
                        searchCommand.ClearParams();
                        searchCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // Binds @Code only when the VAR_SOILKIND_EDICODE key is present, which is
                        // also the only case where the query refers to @Code.
                        AddParamsSoilKindsRecoOrtho(keys, searchCommand, recognition);


                        // The batch always ends with one SELECT of ResultCode and ItemId, so the
                        // reader yields a single row whether or not a soil kind matched.
                        using (DataAccessReaderResult result = searchCommand.ExecuteReader())
                        {
                            // Once the session has recorded an error, later records are still
                            // queried but are no longer updated.
                            if (businessResult.IsSuccess)
                            {
                                while (result.Read())
                                {
                                    // ResultCode 2 marks a match, while 4 is the value set when
                                    // nothing matched; for example, Code "A1" present in the
                                    // domain gives 2 and its Id, and an absent code gives 4 and is
                                    // not counted.
                                    if (result.GetValue<int>("ResultCode") == 2)
                                    {
                                        nb++;
                                        // Reading stops at the second match, because two matches
                                        // are enough to make the association ambiguous.
                                        if (nb > 1)
                                        {
                                            break;
                                        }
                                        // The matched row gets a fresh AssociationId, and it is
                                        // copied onto the record only if this turns out to be its
                                        // only match.
                                        message.BusinessId = result.GetGuidValue("ItemId");
                                        message.AssociationId = Guid.NewGuid();
                                        message.State = RecognitionState.None;
                                    }
                                }
                                // With exactly one match the record takes over the id, the new
                                // AssociationId and the State None.
                                if (nb == 1)
                                {
                                    recognition.BusinessId = message.BusinessId;
                                    recognition.State = message.State;
                                    recognition.AssociationId = message.AssociationId;
                                }
                                else
                                    if (nb == 0)
                                {
                                    // With no match, BusinessId is reset to Guid.Empty so that an
                                    // id from an earlier run is not kept.
                                    recognition.BusinessId = Guid.Empty;
                                    recognition.State = RecognitionState.ObjectNotFound;
                                }
                                else
                                {
                                    // With two or more matches the state is set but BusinessId and
                                    // AssociationId are left as they were.
                                    recognition.State = RecognitionState.ImpossibleBestAssociation;
                                }
                            }
                        }
                    }
                }

                // The session is completed only if no error was recorded while the records were
                // processed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The input list, updated in place, is returned as the value even when the result
            // carries an error.
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// Binds one parameter for each recognised key; any key not listed in the switch is
        /// ignored.
        /// </summary>
        private static void AddParamsSoilKindsRecoOrtho(List<string> keys, DataAccessCommand searchCommand, SoilKindRecognition soilKindReco)
        {
            // This switch must handle the same keys as the one in ComputQuerySoilKindsReco, so
            // that every @ name the query uses has a value.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_SOILKIND_EDICODE":
                        searchCommand.SetParam("@Code", soilKindReco.Code);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a T-SQL batch that always returns one row, whose ResultCode is 2 when a soil kind
        /// in the Lanlavik domain matches and 4 when none does.
        /// </summary>
        private static StringBuilder ComputQuerySoilKindsReco(List<string> keys)
        {
            // TOP 1 keeps the batch to a single matching row, and the domain filter is always
            // applied.
            StringBuilder searchQuery = new StringBuilder(@"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2, @ItemId =RN.Id 
                            FROM PV.SoilKind RN
                            WHERE RN.DomainId = @LanlavikDomainId");
            // Without the VAR_SOILKIND_EDICODE key no code filter is added, and the first soil
            // kind of the domain is returned for every record.
            foreach (var key in keys)
            {
                switch (key)
                {
                    case "VAR_SOILKIND_EDICODE":
                        searchQuery.Append(" AND RN.Code = @Code ");
                        break;
                }
            }
            // When the SELECT matched nothing, @ResultCode is still NULL, so 4 is set with an
            // empty id and the final SELECT still yields a row.
            searchQuery.Append(@" If @ResultCode IS NULL 
                        begin
                            -- aucun item n'existe dans le RN avec ce code, on importe pas.
                            SELECT @ResultCode = 4, @ItemId = PV.NEWEMPTYID() ;
                        end
                SELECT @ResultCode as ResultCode, @ItemId as ItemId");
            return searchQuery;
        }

        /// <summary>Permet de vérifier s'il existe déjà un type de traitement</summary>
        public List<TreatmentKindRecognition> TreatmentKindsRecognitionOrtho(List<TreatmentKindRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            // A new BusinessResult is handed back through the out parameter; a caught SqlException
            // is the only thing that fills it.
            businessResult = new BusinessResult();
            // Each VAR_TREATMENTKINDCODE key adds the code filter; without that key every
            // treatment kind of the current domain matches, and the first row read is taken.
            StringBuilder whereClause = new StringBuilder();
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_TREATMENTKINDCODE":
                        whereClause.Append(" AND Code = @Code");
                        break;
                }
            }
            // The search is limited by @DomainId alone; if the filter is left out, @Code is still
            // bound but nothing uses it.
            string query =
                "SELECT Id FROM PV.TreatmentKind WHERE DomainId = @DomainId " +
                whereClause + ";";

            // The reads run in their own new transaction scope, apart from any ambient
            // transaction.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            foreach (TreatmentKindRecognition traitement in datas)
                            {
                                //Nettoyage des paramètres de la commande
                                command.Parameters.Clear();

                                // The three parameters are added again for each record, after the
                                // clear above.
                                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                // @LanlavikDomainId is bound but the treatment query does not use
                                // it. Only @DomainId limits the search.
                                command.Parameters.Add(
                                    Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                // @Code is always bound here, whether or not the query uses it.
                                command.Parameters.Add(
                                    Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@Code",
                                                                                                    traitement.Code));

                                // Code "0" is taken as resolved even when no row matches; any
                                // other code starts as ObjectNotFound until a row is read.
                                if (traitement.Code == "0")
                                {
                                    traitement.State = RecognitionState.None;
                                }
                                else
                                    traitement.State = RecognitionState.ObjectNotFound;

                                // Exécution
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    // Only the first row is used, so if several treatment kinds
                                    // match, the one the server returns first wins.
                                    if (reader.Read())
                                    {
                                        traitement.TreatmentKindId = (SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                        traitement.State = RecognitionState.None;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // The error is recorded rather than thrown; because the catch is outside the
                    // loop, the records after the failing one keep the state they had before.
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
                // The scope is completed whether or not an exception was caught.
                scope.Complete();
            }
            // The same list is returned, changed in place.
            return datas;
        }


        /// <summary>Permet de vérifier s'il existe déjà une ZNT</summary>
        public List<ZNTRecognition> ZNTsRecognitionOrtho(List<ZNTRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Only a caught SqlException fills the out BusinessResult.
            businessResult = new BusinessResult();
            StringBuilder whereClause = new StringBuilder();
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_ZNT_CODE":
                        whereClause.Append(" AND Code = @Code");
                        break;
                }
            }
            // A ZNT kind matches if it belongs either to the current domain or to the Lanlavik
            // domain, so both ids are bound for every record.
            string query =
                "SELECT Id FROM PV.ZNTKind WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) " +
                whereClause + ";";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            foreach (ZNTRecognition znt in datas)
                            {
                                //Nettoyage des paramètres de la commande
                                command.Parameters.Clear();

                                command.Parameters.Add(
                                    Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                command.Parameters.Add(
                                    Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                command.Parameters.Add(
                                    Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@Code",
                                                                                                    znt.Code));
                                // Each record starts as ObjectNotFound and becomes None only if
                                // the first row read gives an Id.
                                znt.State = RecognitionState.ObjectNotFound;
                                // Exécution
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    // When rows from both domains match, the first one returned is
                                    // taken and no ambiguity state is set.
                                    if (reader.Read())
                                    {
                                        znt.ZNTId =
                                            (SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                        znt.State = RecognitionState.None;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                }
                // As in the treatment kind search, the scope is completed even after a caught
                // error.
                scope.Complete();
            }

            return datas;
        }

        /// <summary>
        /// Looks each record's Code up as a SIEX code in the system crop kind table and returns new
        /// recognition objects instead of changing the input.
        /// </summary>
        internal static BusinessResult<List<CuadernoCropKindRecognition>> CuadernoCropKindRecognitionOrtho(List<CuadernoCropKindRecognition> datas)
        {
            // The result list is filled in input order, one entry per record, and records are
            // paired back through the LocalId copied onto each entry.
            BusinessResult<List<CuadernoCropKindRecognition>> p_businessResult = new BusinessResult<List<CuadernoCropKindRecognition>>();
            p_businessResult.Value = new List<CuadernoCropKindRecognition>();
            StringBuilder query = new StringBuilder();
            query.Append(@" SELECT Id 
                            FROM PV_System.CuadernoCropKind
                            WHERE SIEXCode = @SiexCode;");
            // A separate session and command are opened for each record, so each lookup is
            // completed on its own.
            foreach (var data in datas)
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(p_businessResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                    {
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", data.Code));
                        using (DataAccessReaderResult result = command.ExecuteReader())
                        {
                            // The new entry carries only LocalId, the id found and the state;
                            // other fields of the input record are not copied.
                            CuadernoCropKindRecognition recognition = new CuadernoCropKindRecognition();
                            recognition.LocalId = data.LocalId;
                            if (result.Read())
                            {
                                // The Id is read as a 16-bit integer from the first column.
                                recognition.BusinessId = result.GetInt16(0);
                                recognition.State = RecognitionState.None;
                            }
                            else
                            {
                                recognition.State = RecognitionState.ObjectNotFound;
                            }
                            // The entry is added whether or not a row matched, so the output has
                            // one entry per input record.
                            p_businessResult.Value.Add(recognition);
                        }
                        // This IsSuccess reflects every session so far, because all of them share
                        // p_businessResult.
                        if (p_businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
            return p_businessResult;
        }

        /// <summary>
        /// Finds the PV plot of each PAC record by PAC number, islet code, farm and harvest year
        /// within the current domain; the key list is not used.
        /// </summary>
        internal static BusinessResult<List<PacPlotAssociatedPlotRecognition>> PacPlotAssociatedPlotRecognitionOrtho(List<PacPlotAssociatedPlotRecognition> datas, List<string> key)
        {
            BusinessResult<List<PacPlotAssociatedPlotRecognition>> p_businessResult = new BusinessResult<List<PacPlotAssociatedPlotRecognition>>();
            // This empty list is replaced by the updated input list before the method returns.
            p_businessResult.Value = new List<PacPlotAssociatedPlotRecognition>();
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT P.Id as PlotId
FROM @PVPlotKindIds PKIds
INNER JOIN PV.Plot P ON PKIds.Id = P.PVPlotKindId AND P.DomainId = @DomainId
INNER JOIN PV.PlotPAC PP ON  PP.PlotPACId = P.Id AND PP.DomainId = P.DomainId
INNER JOIN PV.Islet I on P.IsletId = I.Id AND I.DomainId = P.DomainId
WHERE P.DomainId = @DomainId
AND PP.PACNumber = @PACNumber
AND I.Code = @IsletCode
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HarvestYearId;");
            foreach (var data in datas)
            {
                // Each record gets its own session and command, which share p_businessResult for
                // errors.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(p_businessResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                    {
                        
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        // The table parameter limits the join to plots whose PVPlotKindId is one
                        // of these four values.
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new List<int>
                        {
                            1,
                            2,
                            4,
                            8
                        }));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@PACNumber", data.PacPlotCode));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletCode", data.IsletCode));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", data.FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", data.HarvestYearId));

                        using (DataAccessReaderResult result = command.ExecuteReader())
                        {
                            
                            // The first matching plot is taken; a second match is not detected.
                            if (result.Read())
                            {
                                data.BusinessId = SqlQueryService.GetGuidFromDataReader(result, "PlotId");
                                data.State = RecognitionState.None;
                            }
                            else
                            {
                                data.State = RecognitionState.ObjectNotFound;
                            }

                        }
                        if (p_businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            // The records were updated in place, so the input list is returned as the value.
            p_businessResult.Value = datas;

            return p_businessResult;
        }

        /// <summary>
        /// Resolves all source codes with a single query and matches the rows back to records by
        /// code in memory.
        /// </summary>
        internal static BusinessResult<List<SourceRecognition>> SourcesRecognitionOrtho(List<SourceRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<SourceRecognition>> p_businessResult = new BusinessResult<List<SourceRecognition>>();

            // Sources are looked up only in the Lanlavik domain.
            StringBuilder query = new StringBuilder("Select Id, Code from PV_SYSTEM.Source WHERE DomainId = @LanlavikDomainId");
            StringBuilder whereClause = new StringBuilder();
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_SOURCE_CODE":
                        // With no VAR_SOURCE_CODE key the filter on codes is left out, and every
                        // source in the Lanlavik domain is read and matched by code in memory.
                        whereClause.Append(" AND Code in (Select code from @Codes) ");
                        break;
                }
            }
            query.Append(whereClause + ";");

            // A single session and command serve all records, in contrast to the per-record
            // searches above.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(p_businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // Every record's code is passed in the @Codes table parameter, duplicates
                // included, even when the query does not filter on it.
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Codes", datas.Select(x => x.Code)));
                using (DataAccessReaderResult result = command.ExecuteReader())
                {
                    // Each row read is applied to all records with its code, so records that share
                    // a code get the same BusinessId.
                    while (result.Read())
                    {
                        // Id is read as a 16-bit integer through its ordinal.
                        short businessId = result.GetInt16(result.GetOrdinal("Id"));
                        string code = result.GetStringValue("Code");

                        // Object.Equals lets a null code on a record be compared without throwing.
                        foreach(SourceRecognition data in datas.Where(x => Object.Equals(x.Code, code)))
                        {
                            data.BusinessId = businessId;
                            data.State = RecognitionState.None;
                        }
                    }
                }

                // Records still at the enum default value found no row and are marked
                // ObjectNotFound; records that came in with another state and found no row keep
                // that state.
                foreach (SourceRecognition data in datas.Where(x => x.State == default(RecognitionState)))
                {
                    data.State = RecognitionState.ObjectNotFound;
                }
                if (p_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            p_businessResult.Value = datas;
            return p_businessResult;
        }

        /// <summary>
        /// Resolves DVP kinds with one query over the Lanlavik domain and matches the rows back to
        /// records by code, as the source lookup does.
        /// </summary>
        internal static BusinessResult<List<DVPRecognition>> DVPsRecognitionOrtho(List<DVPRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<DVPRecognition>> p_businessResult = new BusinessResult<List<DVPRecognition>>();

            // Without the VAR_DVP_CODE key no filter is added, and every DVP kind of the Lanlavik
            // domain is read and matched in memory.
            StringBuilder query = new StringBuilder("SELECT Id, Code FROM PV_System.DVPKind WHERE (DomainId = @LanlavikDomainId)");
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_DVP_CODE":
                        query.Append(" AND Code IN (Select code FROM @Codes)");
                        break;
                }
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(p_businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // All record codes are sent as a table parameter for the optional IN filter.
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Codes", datas.Select(x => x.Code)));
                using (DataAccessReaderResult result = command.ExecuteReader())
                {
                    while (result.Read())
                    {
                        string code = result.GetStringValue("Code");
                        // Every record with a given code is updated, so duplicates in the import
                        // all receive the same id.
                        if (datas.Any(x => string.Equals(x.Code, code)))
                        {
                            foreach (DVPRecognition data in datas.Where(x => string.Equals(x.Code, code)))
                            {
                                // The Id is read as an int and stored in DVPId.
                                data.DVPId = result.GetValue<int>("Id");
                                data.State = RecognitionState.None;
                            }
                        }
                    }
                }

                // Records still at the default state after reading found no code match and are
                // marked ObjectNotFound.
                foreach (var data in datas)
                {
                    if (data.State == default(RecognitionState))
                    {
                        data.State = RecognitionState.ObjectNotFound;
                    }
                }

                if (p_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }


            p_businessResult.Value = datas;
            return p_businessResult;
        }

        /// <summary>Permet de vérifier s'existe déjà des historiques de parcelle</summary>
        /// <param name="datas">Liste d'objet PlotHistoryRecognition</param>
        public List<PlotHistoryRecognition> PlotHistoriesRecognitionOrtho(List<PlotHistoryRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            // Only a caught SqlException fills the out BusinessResult.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            businessResult = new BusinessResult();

            PlotHistoryRecognition reponse = new PlotHistoryRecognition();
            int nb = 0;

            // An empty list returns at once, without building the query or opening a connection.
            if (datas.Count > 0)
            {
                // ComputeQueryPlotHistories builds the query from the keys;
                // PrepareCommandPlotHistories must bind the parameters that the query names.
                string query = ComputeQueryPlotHistories(keys);
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            // An index loop is used because PrepareCommandPlotHistories reads the
                            // record through datas[i].
                            for (int i = 0; i < datas.Count; i++)
                            {
                                command.Parameters.Clear();
                                // The domain id and @Trace are bound for every record, before the
                                // parameters chosen by key.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // @Trace is bound as a fixed value of 16 for every record.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", 16));
                                // Adds the parameters that depend on the keys for record i.
                                PrepareCommandPlotHistories(datas, keys, command, i);

                                // The reader is not in a using block, so it must be closed below
                                // before the next ExecuteReader on this connection.
                                SqlDataReader reader = command.ExecuteReader();
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Counting stops at two: a second row already means the
                                        // history cannot be tied to a single plot.
                                        nb++;
                                        if (nb > 1)
                                        {
                                            break;
                                        }
                                        reponse.PlotId =
                                            SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                                        reponse.AssociationId = Guid.NewGuid();
                                        reponse.State = RecognitionState.None;
                                    }
                                    // With exactly one row, the record takes its PlotId, a fresh
                                    // AssociationId and the State None from reponse, which was
                                    // overwritten in this same iteration.
                                    if (nb == 1)
                                    {
                                        datas[i].PlotId = reponse.PlotId;
                                        datas[i].State = reponse.State;
                                        datas[i].AssociationId = reponse.AssociationId;
                                    }
                                    else
                                    {
                                        // With two or more rows only the state changes; PlotId and
                                        // AssociationId keep their earlier values.
                                        datas[i].State = RecognitionState.ImpossibleBestAssociation;
                                    }
                                    // nb is reset only inside the HasRows branch, which is enough
                                    // because it is not incremented anywhere else.
                                    nb = 0;
                                }
                                else
                                    datas[i].State = RecognitionState.ObjectNotFound;

                                // Closing the reader frees the connection for the next record's
                                // query, because SqlClient allows only one open reader per
                                // connection unless MARS is enabled.
                                reader.Close();
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // Because the catch is outside the loop, an error stops processing, and
                        // the records after the failing one keep their incoming state.
                        new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                    }
                    scope.Complete();
                }
            }
            return datas;
        }

        /// <summary>
        /// Adds to the command the parameters for record i that the chosen keys need, named as the
        /// query expects.
        /// </summary>
        private static void PrepareCommandPlotHistories(List<PlotHistoryRecognition> datas, List<string> keys, SqlCommand searchCommand, int i)
        {
            foreach (string key in keys)
            {
                switch (key)
                {
                    // Any of the four farm keys binds the same @FarmId from the record's FarmId.
                    case "VAR_FARM_ID":
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_NAME":
                    case "VAR_FARM_SIRETPREC":
                        searchCommand.Parameters.Add(
                            SqlQueryService.CreateGuidParameter("@FarmId", datas[i].FarmId));
                        break;
                    // The harvest year filter takes the record's YearId as an int.
                    case "VAR_PLOTHISTORY_CAMP":
                        searchCommand.Parameters.Add(
                            SqlQueryService.CreateIntParameter("@HarvestYear", datas[i].YearId));
                        break;
                    case "VAR_PLOTHISTORY_CODE":
                        searchCommand.Parameters.Add(
                            SqlQueryService.CreateStringParameter("@Code", datas[i].Code));
                        break;
                    case "VAR_PLOTHISTORY_ID":
                        searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", datas[i].PlotId));
                        break;
                }
            }
        }
    }
}
