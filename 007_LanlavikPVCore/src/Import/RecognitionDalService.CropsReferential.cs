/*
 * Matches imported recognition records against rows already in the database and marks each record
 * as found, to be created, or ambiguous. Crop recognition builds a query for each record with
 * ComputeQueryCropsRecoRef, reads one result row holding a result code, item id and name, and
 * turns the code into a state; for one code it creates a crop from the referential. The other
 * methods share one pattern: build a SELECT once from the key names, run it for each record inside
 * a DataAccessSession, and count the rows. Exactly one row gives Potential, none gives Created and
 * more than one gives Unrecognized. Records are changed in place, and each method hands back the
 * list it was given.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Lanlavik.Data.SqlClient;
using System.Transactions;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Recognition DalService
    /// </summary>
    public partial class RecognitionDalService
    {

        /// <summary>
        /// Reconnaissance des cultures référentielles
        /// </summary>
        /// <param name="datas">Objet a reconnaitre</param>
        /// <param name="keys">Clés a utilisées pour la reconnaissance</param>
        /// <param name="businessResult">businessResult</param>
        /// <param name="isImportedConcept">Import du référentiel concept</param>
        /// <returns>List<CropRecognition></returns>
        #region Referential
        public static List<CropRecognition> CropsRecognitionReferential(List<CropRecognition> datas, List<string> keys, out BusinessResult businessResult, bool isImportedConcept)

        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            // The out result gathers the messages from each domain lookup, each crop creation and
            // any analysed SqlException. The caller gets the same datas list back whether or not
            // errors were recorded.
            businessResult = new BusinessResult();
            // Stays null in this method and is passed unchanged to CreateCropFromReferential for
            // each record that needs a crop created.
            FunctionManager functionManager = null;
            string query;
            // Reassigned only when a row is read. It is read back only for result codes 1 to 3,
            // which require a row, so the name used always comes from the current record's row.
            string name = string.Empty;
            int resultCode;
            Guid itemId;


            // RequiresNew opens its own scope rather than joining an ambient transaction, so every
            // crop created for this batch shares one scope, which commits only when Complete is
            // reached.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // One connection serves every record's query and every CreateCropFromReferential
                // call, so all of them run within the scope above.
                using (Connect dBDConnect = new Connect())
                {
                    dBDConnect.Open();
                    try
                    {
                        foreach (CropRecognition data in datas)
                        {
                            // Records with IsReferential false get no query and come back
                            // unchanged.
                            if (data.IsReferential)
                            {
                                // The SQL text depends on the keys, the concept flag and the
                                // record itself, so it is rebuilt and a new command is created for
                                // each record.
                                query = ComputeQueryCropsRecoRef(keys, isImportedConcept, data);

                                using (SqlCommand sqlCmd = dBDConnect.CreateSqlCommand(query))
                                {
                                    sqlCmd.Parameters.Clear();
                                    // Both domain id parameters are bound on every command,
                                    // whatever keys are given.
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                    sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    // @CropName is bound only when the name key is present, and it
                                    // is bound alongside whichever code parameters the next test
                                    // chooses.
                                    if (keys.Contains("VAR_CROP_NAMEP"))
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CropName", data.Name, false));
                                    }
                                    // The code parameters form an either-or pair. With
                                    // VAR_CROP_CODERN, only @CropCodeRN is bound. Without it, the
                                    // five EDI and SIEX parameters are bound instead. For example,
                                    // keys {VAR_CROP_NAMEP} give @CropName plus the five EDI
                                    // parameters.
                                    if (keys.Contains("VAR_CROP_CODERN"))
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CropCodeRN", data.CodeRN, false));
                                    }
                                    else // CODEEDI
                                    {
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CropCode", data.Code, false));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDISpeciesQualifierCode", data.EDISpeciesQualifierCode, false));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDISowingPeriodCode", data.EDISowingPeriodCode, false));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDIBotanicalSpecies", data.BotanicalSpeciesEDICode, false));
                                        sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SIEXCode", data.SIEXCode, false));
                                    }
                                    using (SqlDataReader reader = sqlCmd.ExecuteReader())
                                    {
                                        // Resetting before the read matters because these
                                        // variables outlive the loop. If no row is returned, the
                                        // code stays 0 and matches none of the branches below, so
                                        // the record keeps its existing state and BusinessId.
                                        resultCode = 0;
                                        itemId = Guid.Empty;
                                        // Only the first row is read; any further rows are
                                        // ignored.
                                        if (reader.Read())
                                        {
                                            resultCode = SqlQueryService.GetIntFromDataReader(reader, "ResultCode");
                                            itemId = SqlQueryService.GetGuidFromDataReader(reader, "ItemId");
                                            name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                        }
                                    }
                                    BusinessResult domainResult;
                                    // The Lanlavik domain is looked up again for every referential
                                    // record, and each lookup's messages are merged into the
                                    // overall result.
                                    int lanlavikDomain = PVContextService.GetLanlavikDomain(out domainResult);
                                    businessResult.Merge(domainResult);
                                    int currentDomainId = SqlQueryService.GetCurrentDomainId(true);
                                    //2 cases of reconition with BusinessId
                                    if ((resultCode == 1) || (resultCode == 2) || ((resultCode == 3) && (lanlavikDomain == currentDomainId)))
                                    {
                                        // Codes 1 and 2 always take the database item, and so does
                                        // code 3 when the current domain is the Lanlavik domain.
                                        // For example, code 3 with current domain 5 and Lanlavik
                                        // domain 5 lands here; with current domain 7 it goes to
                                        // crop creation instead.
                                        data.BusinessId = itemId; //the one in the database
                                        data.State = RecognitionState.Potential;
                                        // The database name replaces the imported name only when
                                        // the record has no association label, so an existing
                                        // label keeps the imported name.
                                        if (String.IsNullOrEmpty(data.AssociationLabel))
                                        {
                                            data.Name = name;
                                        }
                                    }
                                    // 2 cases of state
                                    else if (resultCode == 3)
                                    {
                                        // Code 3 outside the Lanlavik domain creates a crop from
                                        // the referential item itemId on the shared connection,
                                        // inside the same transaction scope, and merges that
                                        // call's result.
                                        businessResult.Merge(CreateCropFromReferential(functionManager, data, itemId, dBDConnect));
                                    }
                                    else if (resultCode == 4)
                                    {
                                        // Code 4 only marks the record as Created; BusinessId is
                                        // not touched. Any other code leaves the record as it was.
                                        data.State = RecognitionState.Created;
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // The try wraps the whole loop, so the first SqlException stops all
                        // remaining records, while records already processed keep their changes.
                        // The error is analysed into businessResult, and execution then continues
                        // to Complete.
                        new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    }
                }

                // This line is also reached after a caught SqlException, so the work done before
                // the error is committed. An exception of any other type leaves the scope without
                // Complete, and disposing the scope then rolls the transaction back.
                transaction.Complete();
            }
            return datas;
        }
        #endregion Referential

        #region UA
        /// <summary>
        /// Looks up advice modes of the Lanlavik domain by name and sets each record's
        /// AdviceModeId, AssociationId and State from the number of rows found. The same list goes
        /// back as the result's Value.
        /// </summary>
        internal static BusinessResult<List<AdviceModeRecognition>> AdviceModesRecognitionOrtho(List<AdviceModeRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<AdviceModeRecognition>> businessResult = new BusinessResult<List<AdviceModeRecognition>>();
            // A single instance is reused for the whole batch to hold the last row read. Its
            // values are copied into a record only when exactly one row matched, and in that case
            // they were written during that same record's read.
            AdviceModeRecognition recognize = new AdviceModeRecognition();
            int compteur = 0;
            // The base query filters on domain only. With no recognised key, every advice mode of
            // the domain matches, so a domain with three advice modes makes every record
            // Unrecognized.
            StringBuilder query = new StringBuilder("SELECT Id FROM PV_System.AdviceMode WHERE DomainId =  @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case ("VAR_ADVICEMODE_NAME"):
                        // The name filter compares @Name against the resource-string expression
                        // built from NameResourceId, with the collation clause from GetCollate
                        // added after it.
                        query.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate());
                        break;
                }
            }
            query.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<AdviceModeRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<AdviceModeRecognition>>(businessResult))
            {
                // The command is built once for the batch and reused; its parameters are cleared
                // and bound again for each record.
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (AdviceModeRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        // @Name is bound for every record, whether or not the name filter was
                        // added to the query.
                        command.SetParam("@Name", data.Name);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            // Once the result is no longer successful, later records are still
                            // queried but left untouched.
                            if (businessResult.IsSuccess)
                            {
                                while (info.Read())
                                {
                                    compteur++;
                                    // Counting stops at two: the second row raises compteur to 2
                                    // and breaks before recognize is overwritten, so two and two
                                    // hundred matches both end as ambiguous.
                                    if (compteur > 1)
                                    {
                                        break;
                                    }

                                    recognize.AdviceModeId = info.GetValue<int>("Id");
                                    // A fresh association id is generated for each matched row, so
                                    // each recognised record gets its own id.
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;

                                }
                                if (compteur == 1)
                                {
                                    data.AdviceModeId = recognize.AdviceModeId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // With no match, the id is reset to 0 and the record is marked
                                    // for creation.
                                    data.AdviceModeId = 0;
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    // With more than one match, only State changes; AdviceModeId
                                    // and AssociationId keep whatever the record already held.
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        // The session is completed only when no error was recorded during the
                        // batch; otherwise it is disposed without Complete.
                        cmd.Complete();
                    }
                }
            }
            // Value is set to the input list even when the result carries errors, so callers
            // should check IsSuccess before trusting the states.
            businessResult.Value = datas;
            return businessResult;
        }
        #endregion UA

        #region US
        /// <summary>
        /// IrrigationKinds recognition
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        internal static BusinessResult<List<IrrigationKindRecognition>> IrrigationKindsRecognitionOrtho(List<IrrigationKindRecognition> datas, List<string> keys)
        {
            // Follows the advice-mode pattern against the irrigation kinds of the Lanlavik domain,
            // with an extra optional filter on id.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<IrrigationKindRecognition>> businessResult = new BusinessResult<List<IrrigationKindRecognition>>();
            IrrigationKindRecognition recognize = new IrrigationKindRecognition();
            int compteur = 0;
            StringBuilder query = new StringBuilder("SELECT Id FROM PV_System.IrrigationKind WHERE DomainId =  @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case ("VAR_IRRIGATIONKIND_NAME"):
                        query.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate());
                        break;
                    // String switch cases match exactly and are case-sensitive, so only this
                    // casing of the id key adds the filter.
                    case ("VAR_IRRIGATIONKIND_Id"):
                        query.Append(" AND @Id = PV_System.IrrigationKind.Id ");
                        break;

                }
            }
            query.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<IrrigationKindRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<IrrigationKindRecognition>>(businessResult))
            {
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (IrrigationKindRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        command.SetParam("@Name", data.Name);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // @Id is bound from the record's current IrrigationKindId. With the id key
                        // present, an id that does not exist in the domain gives zero rows, so the
                        // id is reset to 0 and the record becomes Created.
                        command.SetParam("@Id", data.IrrigationKindId);
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess)
                            {
                                while (info.Read())
                                {
                                    // As in the other methods, the second row ends the loop, and
                                    // the record is then marked Unrecognized.
                                    compteur++;
                                    if (compteur > 1)
                                    {
                                        break;
                                    }

                                    recognize.IrrigationKindId = info.GetValue<int>("Id");
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;

                                }
                                if (compteur == 1)
                                {
                                    data.IrrigationKindId = recognize.IrrigationKindId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // On no match the id is cleared, so a record marked Created
                                    // never keeps an id that failed to match.
                                    data.IrrigationKindId = 0;
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        // Completed only when every record ran without a recorded error.
                        cmd.Complete();
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
        #endregion US

        #region UP
        /// <summary>
        /// ProtectionKinds recognition
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        internal static BusinessResult<List<ProtectionKindRecognition>> ProtectionKindsRecognitionOrtho(List<ProtectionKindRecognition> datas, List<string> keys)
        {
            // Same pattern as irrigation kinds, applied to the protection kinds of the Lanlavik
            // domain, with optional name and id filters.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<ProtectionKindRecognition>> businessResult = new BusinessResult<List<ProtectionKindRecognition>>();
            ProtectionKindRecognition recognize = new ProtectionKindRecognition();
            int compteur = 0;
            StringBuilder query = new StringBuilder("SELECT Id FROM PV_System.ProtectionKind WHERE DomainId =  @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case ("VAR_PROTECTIONKIND_NAME"):
                        query.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate());
                        break;
                    // Like the irrigation key, this case name is matched case-sensitively and
                    // exactly.
                    case ("VAR_PROTECTIONKIND_Id"):
                        query.Append(" AND @Id = PV_System.ProtectionKind.Id ");
                        break;

                }
            }
            query.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<ProtectionKindRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<ProtectionKindRecognition>>(businessResult))
            {
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (ProtectionKindRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        command.SetParam("@Name", data.Name);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // Both @Name and @Id are always bound, even when their filters are absent
                        // from the query text.
                        command.SetParam("@Id", data.ProtectionKindId);
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess)
                            {
                                while (info.Read())
                                {
                                    compteur++;
                                    if (compteur > 1)
                                    {
                                        break;
                                    }

                                    recognize.ProtectionKindId = info.GetValue<int>("Id");
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;

                                }
                                // Exactly one row makes the record Potential, with the database id
                                // and a new association id.
                                if (compteur == 1)
                                {
                                    data.ProtectionKindId = recognize.ProtectionKindId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // The id is reset to 0 only on no match; the ambiguous branch
                                    // below leaves it unchanged.
                                    data.ProtectionKindId = 0;
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        cmd.Complete();
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }

        /// <summary>
        /// PACSpecifications recognition
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        internal static BusinessResult<List<PACSpecificationRecognition>> PACSpecificationsRecognitionOrtho(List<PACSpecificationRecognition> datas, List<string> keys)
        {
            // Finds PAC specifications of the Lanlavik domain by crop and by specification code.
            // The ids here are Guids rather than integers.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<PACSpecificationRecognition>> businessResult = new BusinessResult<List<PACSpecificationRecognition>>();
            PACSpecificationRecognition recognize = new PACSpecificationRecognition();
            int compteur = 0;
            // The inner join links a specification to each PACCrop that shares its category and
            // kind. With only the code key, one specification linked through two such crops comes
            // back twice, so the record is marked Unrecognized even though only one specification
            // matched.
            StringBuilder query = new StringBuilder(@"SELECT PACSpecification.Id         
                                    FROM PV.PACSpecification
                                    INNER JOIN PV.PACCrop ON PACSpecification.PACSpecificationCategoryId = PACCrop.PACSpecificationCategoryId 
                                        AND PACCrop.PACSpecificationKindId = PACSpecification.PACSpecificationKindId
                                    WHERE PV.PACSpecification.DomainId =  @LanlavikDomainId ");


            foreach (string key in keys)
            {
                switch (key)
                {
                    case ("VAR_CROPPAC_CODE"):
                        // The crop filter uses the record's CropPACId, so records are expected to
                        // have their PAC crop recognised before this runs.
                        query.Append(" AND PV.PACCrop.Id = @CropId");
                        break;
                    case ("VAR_PACSPECIFICATION_CODE1"):
                        query.Append(" AND PV.PACSpecification.Code = @CodePAC");
                        break;
                }
            }
            query.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<CropPACRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<CropPACRecognition>>(businessResult))
            {
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (PACSpecificationRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        command.SetParam("@CropId", data.CropPACId);
                        // Both parameters are bound for every record; the query uses only those
                        // whose key was given.
                        command.SetParam("@CodePAC", data.CodePAC);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess)
                            {
                                while (info.Read())
                                {
                                    compteur++;
                                    if (compteur > 1)
                                    {
                                        break;
                                    }
                                    // The id is read as a Guid, matching the Guid type of
                                    // PACSpecificationId.
                                    recognize.PACSpecificationId = info.GetGuidValue("Id");
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;
                                }
                                if (compteur == 1)
                                {
                                    data.PACSpecificationId = recognize.PACSpecificationId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // Unlike the kind methods, no match does not clear
                                    // PACSpecificationId; only the state becomes Created.
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    // The session commits only when the whole batch succeeded.
                    if (businessResult.IsSuccess)
                    {
                        cmd.Complete();
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
        /// <summary>
        /// CropPACs recognition
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        internal static BusinessResult<List<CropPACRecognition>> CropPACsRecognitionOrtho(List<CropPACRecognition> datas, List<string> keys)
        {
            // Recognises PAC crops of the Lanlavik domain by code, by name, or by both, covering
            // the main crop, the secondary crop and up to three interplanted crops.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<CropPACRecognition>> businessResult = new BusinessResult<List<CropPACRecognition>>();
            CropPACRecognition recognize = new CropPACRecognition();
            int compteur = 0;
            var query = new StringBuilder();
            // AppendLine puts each appended filter on its own line of the SQL text.
            query.AppendLine(@"SELECT Id FROM PV.PACCrop
                            WHERE DomainId =  @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    // All five code keys add the same filter. With keys {VAR_CROPPAC_CODE,
                    // VAR_CROPPAC_CODEINTERPLAN1} the identical condition appears twice, which
                    // selects the same rows as appearing once.
                    case ("VAR_CROPPAC_CODE"):
                    case ("VAR_SECONDARYCROP_CODEPAC"):
                    case ("VAR_CROPPAC_CODEINTERPLAN1"):
                    case ("VAR_CROPPAC_CODEINTERPLAN2"):
                    case ("VAR_CROPPAC_CODEINTERPLAN3"):
                        query.AppendLine(" AND PV.PACCrop.Code = @CodePAC");
                        break;
                    case ("VAR_CROPPAC_NAME"):
                    case ("VAR_CROPPAC_NAMEINTERPLAN1"):
                    case ("VAR_CROPPAC_NAMEINTERPLAN2"):
                    case ("VAR_CROPPAC_NAMEINTERPLAN3"):
                        // Names are compared directly against the Name column, not through the
                        // resource-string expression used for the kind tables.
                        query.AppendLine(" AND PV.PACCrop.Name = @Name");
                        break;
                }
            }
            query.AppendLine(";");
            using (DataAccessSession<SqlDataExceptionHandler<CropPACRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<CropPACRecognition>>(businessResult))
            {
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (CropPACRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        // @Name is bound only when a name key is among the keys. @CodePAC is
                        // always bound.
                        if (keys.Contains("VAR_CROPPAC_NAME") || keys.Contains("VAR_CROPPAC_NAMEINTERPLAN1")
                            || keys.Contains("VAR_CROPPAC_NAMEINTERPLAN2") || keys.Contains("VAR_CROPPAC_NAMEINTERPLAN3"))
                        {
                            command.SetParam("@Name", data.Name);
                        }
                        command.SetParam("@CodePAC", data.CodePAC);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess)
                            {
                                while (info.Read())
                                {
                                    compteur++;
                                    if (compteur > 1)
                                    {
                                        break;
                                    }
                                    // PAC crop ids are Guids, read with GetGuidValue.
                                    recognize.CropPACId = info.GetGuidValue("Id");
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;
                                }
                                if (compteur == 1)
                                {
                                    data.CropPACId = recognize.CropPACId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // No match leaves CropPACId unchanged and only sets Created.
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    // Completion depends on the whole batch succeeding, as in the other methods.
                    if (businessResult.IsSuccess)
                    {
                        cmd.Complete();
                    }
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
        #endregion UP

        #region UE


        /// <summary>
        /// EquipmentKind recognition
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        internal static BusinessResult<List<EquipmentKindRecognition>> EquipmentKindRecognition(List<EquipmentKindRecognition> datas, List<string> keys)
        {
            // Checks that each record's equipment kind id exists among the equipment kinds of the
            // Lanlavik domain.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<EquipmentKindRecognition>> businessResult = new BusinessResult<List<EquipmentKindRecognition>>();
            EquipmentKindRecognition recognize = new EquipmentKindRecognition();
            int compteur = 0;
            // Only the id key adds a filter; without it, every equipment kind of the domain
            // matches, so any domain with two or more equipment kinds makes every record
            // Unrecognized.
            StringBuilder query = new StringBuilder("SELECT Id FROM PV_System.EquipmentKind WHERE DomainId =  @LanlavikDomainId ");

            foreach (string key in keys)
            {
                switch (key)
                {
                    case ("VAR_EQUIPMENTKIND_ID"):
                        query.Append(" AND Id = @Id ");
                        break;
                }
            }
            query.Append(";");
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentKindRecognition>> cmd = new DataAccessSession<SqlDataExceptionHandler<EquipmentKindRecognition>>(businessResult))
            {
                using (DataAccessCommand command = cmd.CreateSqlCommand(query.ToString()))
                {
                    foreach (EquipmentKindRecognition data in datas)
                    {
                        command.Parameters.Clear();
                        // The record's existing EquipmentKindId is the lookup value, so a single
                        // match confirms the id and copies the same value back.
                        command.SetParam("@Id", data.EquipmentKindId);
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        compteur = 0;
                        using (DataAccessReaderResult info = command.ExecuteReader())
                        {
                            if (businessResult.IsSuccess)
                            {
                                // The loop reads at most two rows, enough to tell a single match
                                // from an ambiguous one.
                                while (info.Read())
                                {
                                    compteur++;
                                    if (compteur > 1)
                                    {
                                        break;
                                    }
                                    recognize.EquipmentKindId = info.GetValue<int>("Id");
                                    recognize.AssociationId = Guid.NewGuid();
                                    recognize.State = RecognitionState.Potential;
                                }
                                if (compteur == 1)
                                {
                                    data.EquipmentKindId = recognize.EquipmentKindId;
                                    data.State = recognize.State;
                                    data.AssociationId = recognize.AssociationId;
                                }
                                else if (compteur == 0)
                                {
                                    // No match sets Created and leaves EquipmentKindId as the
                                    // imported value.
                                    data.State = RecognitionState.Created;
                                }
                                else
                                {
                                    data.State = RecognitionState.Unrecognized;
                                }
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        // As elsewhere, the session is completed only when no error was recorded.
                        cmd.Complete();
                    }
                }
            }
            // The same list instance is returned as Value, with its records already updated in
            // place.
            businessResult.Value = datas;
            return businessResult;
        }
        #endregion UE
    }
}
