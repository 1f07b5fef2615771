/*
 * Matches imported records against rows already in the PV database and marks each record
 * recognized, unrecognized or dubious, or sorts it for insert or update. Each public method builds
 * one SQL statement, sometimes extended by import keys or by per-item filters, and opens a
 * DataAccessSession built with its result object. It runs the statement once with a table
 * parameter or once per item, then writes ids and states back onto the caller's objects. A session
 * is completed only while the result still reports success, and the list-returning methods hand
 * back the same list they were given, changed in place. RecognizePhytoUses needs unit conversions
 * loaded before its session opens and relies on ComputeQueryRecoPhytoUses for the per-use filters;
 * AnimalCategoriesRecognitionAsso instead searches stored associations over a local connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        /// <summary>
        /// Resolves active substance codes to ids with a single query. The distinct codes go in as
        /// a table parameter and are joined to PV.ActiveSubstance in the current domain. The
        /// resulting code-to-id map is then applied to every item of datas, and that list becomes
        /// the result value.
        /// </summary>
        public static BusinessResult<List<ActiveSubstanceRecognition>> ActiveSubstancesRecognitionOrtho(List<ActiveSubstanceRecognition> datas, List<string> keys)
        {
            // Map Keys and var Code

            BusinessResult<List<ActiveSubstanceRecognition>> res = new BusinessResult<List<ActiveSubstanceRecognition>>();

            // Collects the join condition for the ON clause. Only the VAR_ACTIVESUBSTANCE_CODE key
            // contributes one, matching each sent code to S.Code; every other key adds nothing.
            StringBuilder queryPart2 = new StringBuilder();
            foreach (string key in keys)
            {
                // Key Ortho tests
                switch (key)
                {
                    case "VAR_ACTIVESUBSTANCE_CODE":
                        queryPart2.Append(" RC.Value = S.Code");
                        break;
                    default:
                        break;
                }
            }

            // Query
            string query = @"SELECT S.Id, S.Code FROM @RecoCodes RC
                            INNER JOIN PV.ActiveSubstance S ON" + queryPart2 + @"
                            WHERE S.DomainId = @DomainId";

            // Filled from the query rows and read again after the session closes, to set the id
            // and state of each item.
            Dictionary<string, Guid> activeSubstancesDictionary = new Dictionary<string, Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // add parameters
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));

                    // Fill recoCodes
                    DataAccessTableParameterString recoCodes = new DataAccessTableParameterString("@RecoCodes");

                    // Duplicate codes are sent once. For codes A, A, B the table parameter holds
                    // two lines, A and B, and both items with code A later read the same id.
                    var distinctList = (from a in datas select a.Code).Distinct();
                    foreach (string code in distinctList)
                    {
                        recoCodes.AddLine(code);
                    }

                    command.SetParam(recoCodes);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The dictionary is keyed by code; when a code comes back more than
                            // once, the first row read is kept.
                            string code = reader.GetStringValue("Code");
                            if (!activeSubstancesDictionary.ContainsKey(code))
                            {
                                activeSubstancesDictionary.Add(code, reader.GetGuidValue("Id"));
                            }
                        }
                    }
                }

                if (res.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs after the session has closed, whatever res reports. Items whose code is absent
            // from the map become Unrecognized, including every item when no row was read. For
            // example, if only A came back, the two A items get its id and become Recognized while
            // the B item becomes Unrecognized.
            foreach (var asRecognition in datas)
            {
                if (activeSubstancesDictionary.ContainsKey(asRecognition.Code))
                {
                    asRecognition.ActiveSubstanceId = activeSubstancesDictionary[asRecognition.Code];
                    asRecognition.State = RecognitionState.Recognized;
                }
                else
                {
                    asRecognition.State = RecognitionState.Unrecognized;
                }
            }

            // datas is set as the value even when res holds an error, so callers get their items
            // with whatever states were assigned above.
            res.Value = datas;

            return res;
        }

        /// <summary>
        /// Sorts imported phyto uses into three groups. For each use it queries the stored
        /// PV.PhytoUse rows of the same phyto supply that share its crop, target and treatment
        /// kind. A use with no such row goes to usesToInsert, each row whose compared fields differ
        /// yields an updated copy in usesToUpdate, and each row already equal is recorded in
        /// existingUses as use id to supply id. The out collections are created empty first, so
        /// they stay empty if the unit conversions fail.
        /// </summary>
        public static BusinessResult RecognizePhytoUses(PhytoUseCollection uses, out PhytoUseCollection usesToInsert, out PhytoUseCollection usesToUpdate, out Dictionary<Guid, Guid> existingUses)
        {
            BusinessResult res = new BusinessResult();
            usesToInsert = new PhytoUseCollection();
            usesToUpdate = new PhytoUseCollection();
            existingUses = new Dictionary<Guid, Guid>();
            // Declared outside the loop and reset before each read; it tells whether the current
            // use matched any stored row.
            bool existingRecord = false;

            BusinessResult conversionResult = new BusinessResult();
            // Conversion factors for phyto units, used to express imported doses in reference
            // units before comparing them with stored doses. Its errors are merged into res, and a
            // failure skips the whole lookup.
            Dictionary<Guid, decimal> dicoUnitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, null, conversionResult);
            res.Merge(conversionResult);

            // Si les conversions d'unités se sont bien passées, on peut continuer
            if (res.IsSuccess)
            {
                // One session covers every use. The statement built below returns each stored use
                // of @PhytoId with Operation 0 when every compared field equals the imported
                // value, with two NULLs counting as equal, and Operation 1 otherwise. The
                // IsSplitPhyto and IsZNTResidentExempted tests have no NULL branch.
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
                {
                    // La requête sera initialisée à chaque parcours phyto-usages
                    StringBuilder query = new StringBuilder(@"
                        -- Obtention des usages à mettre à jour
                        SELECT
                            PU.Id,
                            PU.PhytoSupplyId,
                            CASE WHEN
                                (DAR = @DAR OR (DAR IS NULL AND @DAR IS NULL))
                                AND (ApplicationMaxNumber = @ApplicationMaxNumber OR (ApplicationMaxNumber IS NULL AND @ApplicationMaxNumber IS NULL))
                                AND (ZNTAquaKindId = @ZNTAquaKindId OR (ZNTAquaKindId IS NULL and @ZNTAquaKindId IS NULL))                                       
                                AND (ZNTResidentKindId = @ZNTResidentKindId OR (ZNTResidentKindId IS NULL and @ZNTResidentKindId IS NULL))                                       
                                AND (DVPKindId = @DVPKindId OR (DVPKindId IS NULL and @DVPKindId IS NULL))                                       
                                AND (ApprovedDose = @ApprovedDose OR (ApprovedDose IS NULL AND @ApprovedDose IS NULL))
                                AND (MinimalDose = @MinimalDose OR (MinimalDose IS NULL AND @MinimalDose IS NULL))
                                AND (WithdrawalDate = @WithdrawalDate OR (WithdrawalDate IS NULL AND @WithdrawalDate IS NULL))
                                AND (Cautions = @Cautions OR (Cautions IS NULL AND @Cautions IS NULL))
                                AND ((MinistryTargetCode = @MinistryTargetCode) OR (MinistryTargetCode IS NULL AND @MinistryTargetCode IS NULL))
                                AND ((EAMUNumber = @EAMUNumber) OR (EAMUNumber IS NULL AND @EAMUNumber IS NULL))
                                AND (IsSplitPhyto = @IsSplitPhyto)
                                AND (IsZNTResidentExempted = @IsZNTResidentExempted)
                                AND (IsExceptionalAuthorization = @IsExceptionalAuthorization OR (IsExceptionalAuthorization IS NULL and @IsExceptionalAuthorization IS NULL))		
                                THEN 0 -- Usage à jour, rien à faire			
                                ELSE 1 -- Usage à mettre à jour
                                END AS Operation
                        FROM PV.PhytoUse PU
                        WHERE PU.PhytoSupplyId = @PhytoId ");

                    foreach (PhytoUse importedUse in uses)
                    {
                        // Each use works on a fresh copy of the base statement, so the filters
                        // appended for one use never pile up in the next use's query.
                        StringBuilder useQuery = new StringBuilder(query.ToString());
                        ComputeQueryRecoPhytoUses(useQuery, importedUse);

                        using (DataAccessCommand command = session.CreateSqlCommand(useQuery.ToString()))
                        {
                            // Clearing first leaves the command with only this use's values.
                            // CropId, TargetId and TreatmentKindId are always supplied, even when
                            // the appended filters test for NULL instead.
                            command.ClearParams();

                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                            command.SetParam("CropId", importedUse.PhytoUseSupportId);
                            command.SetParam("TargetId", importedUse.PhytoUseTargetId);
                            command.SetParam("TreatmentKindId", importedUse.TreatmentKindId);
                            command.SetParam("ZNTAquaKindId", importedUse.ZNTAquaKindId);
                            command.SetParam("ZNTResidentKindId", importedUse.ZNTResidentKindId);
                            command.SetParam("DVPKindId", importedUse.DVPKindId);
                            command.SetParam("DAR", importedUse.DAR);
                            command.SetParam("ApplicationMaxNumber", importedUse.ApplicationMaxNumber);
                            command.SetParam("WithdrawalDate", importedUse.WithdrawalDate);
                            command.SetParam("Cautions", importedUse.Cautions);
                            command.SetParam("MinistryTargetCode", importedUse.MinistryTargetCode);
                            command.SetParam("EAMUNumber", importedUse.EAMUNumber);
                            command.SetParam("PhytoId", importedUse.PhytoId);
                            command.SetParam("IsSplitPhyto", importedUse.IsSplitPhyto);
                            command.SetParam("IsZNTResidentExempted", importedUse.IsZNTResidentExempted);
                            command.SetParam("IsExceptionalAuthorization", importedUse.IsExceptionalAuthorization);

                            // A non-zero dose is converted. The dose in the numerator unit and one
                            // denominator unit are each converted to reference units, and the
                            // first is divided by the second. For example, if the numerator
                            // converts 2 to 2000 and the denominator converts 1 to 10,
                            // @ApprovedDose is 200. If either conversion returns null, the
                            // nullable quotient is null.
                            if (importedUse.ApprovedDose != decimal.Zero)
                            {
                                decimal? numerator = CommonUnitRuleDalService.ConvertToReferenceUnit(importedUse.NumeratorUnitId, importedUse.ApprovedDose, dicoUnitConversions);
                                decimal? denominator = CommonUnitRuleDalService.ConvertToReferenceUnit(importedUse.DenominatorUnitId, decimal.One, dicoUnitConversions);

                                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ApprovedDose", numerator / denominator));
                            }
                            else
                            {
                                // A zero dose is passed as it is, so no conversion lookup is made
                                // for it.
                                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ApprovedDose", importedUse.ApprovedDose));
                            }

                            // The minimal dose follows the same rule as the approved dose, with
                            // the same numerator and denominator units.
                            if (importedUse.MinimalDose != decimal.Zero)
                            {
                                decimal? numerator = CommonUnitRuleDalService.ConvertToReferenceUnit(importedUse.NumeratorUnitId, importedUse.MinimalDose, dicoUnitConversions);
                                decimal? denominator = CommonUnitRuleDalService.ConvertToReferenceUnit(importedUse.DenominatorUnitId, decimal.One, dicoUnitConversions);

                                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinimalDose", numerator / denominator));
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinimalDose", importedUse.MinimalDose));
                            }


                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                // Reset for each use because the flag lives outside the loop.
                                // Without this, a match found for an earlier use would stop a
                                // later unmatched use from being queued for insert.
                                existingRecord = false;

                                while (reader.Read())
                                {
                                    existingRecord = true;

                                    // Each returned row is handled on its own. An imported use
                                    // that matches two stored rows needing change therefore yields
                                    // two entries in usesToUpdate.
                                    if (reader.GetValue<int>("Operation") == 1)
                                    {
                                        // The deep copy leaves the imported use untouched. The
                                        // copy takes the stored row's Id and supply id, so the
                                        // update targets the existing record.
                                        PhytoUse updatedUse = CloneableManager.DeepCopy(importedUse);

                                        updatedUse.Id = reader.GetGuidValue("Id");
                                        updatedUse.PhytoId = reader.GetGuidValue("PhytoSupplyId");
                                        usesToUpdate.Add(updatedUse);
                                    }
                                    else
                                    {
                                        // The same stored use can come back for several imported
                                        // uses; the first pairing is kept.
                                        if (!existingUses.ContainsKey(reader.GetGuidValue("Id")))
                                        {
                                            existingUses.Add(reader.GetGuidValue("Id"), reader.GetGuidValue("PhytoSupplyId"));
                                        }
                                    }
                                }
                            }

                            // Only uses with no stored row at all are inserted. A use whose rows
                            // were all up to date is neither inserted nor updated.
                            if (!existingRecord)
                            {
                                usesToInsert.Add(importedUse);
                            }
                        }
                    }

                    if (res.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Appends the crop, target and treatment-kind filters for one use to the copied base
        /// statement. Each filter either compares the stored column with the parameter or, when the
        /// imported value is absent, requires the column to be NULL. The crop filter also requires
        /// NULL for the Generic support kind, even when a support id is set.
        /// </summary>
        private static void ComputeQueryRecoPhytoUses(StringBuilder query, PhytoUse importedUse)
        {
            if (GuidHelper.IsNullOrEmpty(importedUse.PhytoUseSupportId) || importedUse.PhytoUseSupportKind == PhytoUseSupportKinds.Generic)
            {
                query.Append(" AND (PU.CropCropId is null)  ");
            }
            else
            {
                query.Append(" AND (PU.CropCropId = @CropId) ");
            }

            // En import alto le ciblage est facultatif
            if (GuidHelper.IsNullOrEmpty(importedUse.PhytoUseTargetId))
            {
                query.Append(" AND (PU.TargetId is null)  ");
            }
            else
            {
                query.Append(" AND (PU.TargetId = @TargetId) ");
            }

            // En import alto le type de traitement est facultatif
            if ((!importedUse.TreatmentKindId.HasValue) || GuidHelper.IsNullOrEmpty(importedUse.TreatmentKindId.Value))
            {
                query.Append(" AND (PU.TreatmentKindId is null)  ");
            }
            else
            {
                query.Append(" AND (PU.TreatmentKindId = @TreatmentKindId) ");
            }
        }

        /// <summary>
        /// Recognizes average livestock records against PV.AverageLivestock in the current domain,
        /// with filters chosen from keys, running one query per record that is not already
        /// Recognized. One matching row marks the record Recognized with the stored id and a new
        /// AssociationId. No row marks it Unrecognized with a new BusinessId, and several rows mark
        /// it Dubious without touching its ids.
        /// </summary>
        public static BusinessResult<List<AverageLivestockRecognition>> AverageLivestocksRecognitionOrtho(List<AverageLivestockRecognition> averageLivestocks, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(averageLivestocks, "averageLivestocks");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Used in key combination
            BusinessResult<List<AverageLivestockRecognition>> res = new BusinessResult<List<AverageLivestockRecognition>>();
            // Scratch object shared by all records. It is read only when exactly one row was read
            // for the current record, and that means it was just written during the same
            // iteration.
            AverageLivestockRecognition uniqueAverageLivestock = new AverageLivestockRecognition();
            int resultCount = 0;

            StringBuilder query = new StringBuilder(@"  SELECT  PV.AverageLivestock.Id AS AverageLivestockId
                            FROM    PV.AverageLivestock
                            WHERE   PV.AverageLivestock.DomainId = @DomainId ");
            // Both farm keys add the same FarmId filter, and unknown keys add nothing. With no
            // known key, the query returns every average livestock of the domain.
            foreach (string key in keys)
            {
                // Key Ortho tests
                switch (key)
                {
                    case "VAR_FARM_ID":
                    case "VAR_FARM_SIRET":
                        query.Append(" AND PV.AverageLivestock.FarmId = @FarmId ");
                        break;
                    case "VAR_HARVESTYEAR_NAME":
                        query.Append(" AND PV.AverageLivestock.HarvestYearId = @HarvestYearId ");
                        break;
                    case "VAR_ANIMALCATEGORY_NAME":
                        query.Append(" AND PV.AverageLivestock.AnimalCategoryId = @AnimalCategoryId ");
                        break;
                    default:
                        break;
                }
            }
            query.Append(";");

            using (DataAccessSession<SqlDataExceptionHandler<AverageLivestockRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<AverageLivestockRecognition>>(res))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                {
                    // The same command and SQL serve every record; only the parameter values
                    // change.
                    foreach (AverageLivestockRecognition averageLivestock in averageLivestocks)
                    {
                        resultCount = 0;

                        if (averageLivestock.State != RecognitionState.Recognized)
                        {
                            // Parameters from the previous record are removed before the domain
                            // and key values are set. FarmId, HarvestYearId and AnimalCategoryId
                            // are always supplied, whether or not the query uses them.
                            command.Parameters.Clear();
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // Key construct
                            command.SetParam("@FarmId", averageLivestock.FarmId);
                            command.SetParam("@HarvestYearId", averageLivestock.HarvestYearId);
                            command.SetParam("@AnimalCategoryId", averageLivestock.AnimalCategoryId);

                            using (DataAccessReaderResult dr = command.ExecuteReader())
                            {
                                // Rows are interpreted only while res reports success. After a
                                // failure, the remaining records keep the state they had.
                                if (res.IsSuccess)
                                {
                                    while (dr.Read())
                                    {
                                        resultCount++;

                                        // Reading stops at the second row, which is enough to know
                                        // the match is ambiguous, and the scratch object still
                                        // holds the first row.
                                        if (resultCount > 1)
                                        {
                                            break;
                                        }

                                        // A fresh AssociationId is generated for each match, so
                                        // every recognized record gets its own.
                                        uniqueAverageLivestock.BusinessId = dr.GetGuidValue("AverageLivestockId");
                                        uniqueAverageLivestock.AssociationId = Guid.NewGuid();
                                        uniqueAverageLivestock.State = RecognitionState.Recognized;
                                    }

                                    // Example: rows X and Y give resultCount 2, and the record
                                    // becomes Dubious; row X alone gives 1, and the record takes
                                    // X's id as its BusinessId.
                                    if (resultCount == 1)
                                    {
                                        averageLivestock.BusinessId = uniqueAverageLivestock.BusinessId;
                                        averageLivestock.AssociationId = uniqueAverageLivestock.AssociationId;
                                        averageLivestock.State = uniqueAverageLivestock.State;
                                    }
                                    else if (resultCount == 0)
                                    {
                                        averageLivestock.State = RecognitionState.Unrecognized;
                                        // An unmatched record receives a fresh BusinessId here,
                                        // whereas unmatched animal categories keep theirs.
                                        averageLivestock.BusinessId = Guid.NewGuid();
                                    }
                                    else
                                    {
                                        averageLivestock.State = RecognitionState.Dubious;
                                    }
                                }
                            }
                        }
                    }

                    if (res.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // The list is returned even after a failure, with each record processed so far already
            // updated.
            res.Value = averageLivestocks;

            return res;
        }

        /// <summary>
        /// Recognizes animal categories by name in the current domain with the same counting rule
        /// as the average livestock lookup. One row gives Recognized with the stored id and a new
        /// AssociationId, no row gives Unrecognized, and several rows give Dubious.
        /// </summary>
        public static BusinessResult<List<AnimalCategoryRecognition>> AnimalCategoriesRecognitionOrtho(List<AnimalCategoryRecognition> animalCategories, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(animalCategories, "animalCategories");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // Used in key combination
            BusinessResult<List<AnimalCategoryRecognition>> res = new BusinessResult<List<AnimalCategoryRecognition>>();
            AnimalCategoryRecognition uniqueAnimalCategory = new AnimalCategoryRecognition();
            int resultCount;

            StringBuilder query = new StringBuilder(@"  SELECT  PV.AnimalCategory.Id AS AnimalCategoryId
                            FROM    PV.AnimalCategory
                            WHERE   PV.AnimalCategory.DomainId = @DomainId ");
            // Only VAR_ANIMALCATEGORY_NAME adds a filter, comparing Name under the collation from
            // SqlQueryService.GetCollate. Without that key, the query matches every category of
            // the domain.
            foreach (string key in keys)
            {
                // Key Ortho tests
                switch (key)
                {
                    case "VAR_ANIMALCATEGORY_NAME":
                        query.Append(" AND PV.AnimalCategory.Name = @AnimalCategoryName " + SqlQueryService.GetCollate());
                        break;
                    default:
                        break;
                }
            }
            query.Append(";");

            using (DataAccessSession<SqlDataExceptionHandler<AnimalCategoryRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<AnimalCategoryRecognition>>(res))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                {
                    foreach (AnimalCategoryRecognition animalCategory in animalCategories)
                    {
                        resultCount = 0;

                        if (animalCategory.State != RecognitionState.Recognized)
                        {
                            command.Parameters.Clear();
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // Key construct
                            command.SetParam("@AnimalCategoryName", animalCategory.Name);

                            using (DataAccessReaderResult dr = command.ExecuteReader())
                            {
                                if (res.IsSuccess)
                                {
                                    while (dr.Read())
                                    {
                                        resultCount++;

                                        if (resultCount > 1)
                                        {
                                            break;
                                        }

                                        uniqueAnimalCategory.BusinessId = dr.GetGuidValue("AnimalCategoryId");
                                        uniqueAnimalCategory.AssociationId = Guid.NewGuid();
                                        uniqueAnimalCategory.State = RecognitionState.Recognized;
                                    }

                                    if (resultCount == 1)
                                    {
                                        animalCategory.BusinessId = uniqueAnimalCategory.BusinessId;
                                        animalCategory.AssociationId = uniqueAnimalCategory.AssociationId;
                                        animalCategory.State = uniqueAnimalCategory.State;
                                    }
                                    else if (resultCount == 0)
                                    {
                                        // An unmatched category keeps its existing BusinessId and
                                        // AssociationId.
                                        animalCategory.State = RecognitionState.Unrecognized;
                                    }
                                    else
                                    {
                                        animalCategory.State = RecognitionState.Dubious;
                                    }
                                }
                            }
                        }
                    }

                    if (res.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            res.Value = animalCategories;

            return res;
        }

        /// <summary>
        /// Looks up each animal category in the stored associations of the given import rather than
        /// in the category table. The search uses its AssociationLabel under the
        /// VAR_ANIMALCATEGORY_NAME variable. Unlike the ortho methods, it processes every item
        /// whatever its current state.
        /// </summary>
        public BusinessResult<List<AnimalCategoryRecognition>> AnimalCategoriesRecognitionAsso(List<AnimalCategoryRecognition> animalCategories, Guid importId)
        {
            ParameterHelper.CheckNullParameter(animalCategories, "animalCategories");

            Lanlavik.Progiciel.Data.Connect conn1 = DalHelper.GetConnectLocal(null);
            BusinessResult<List<AnimalCategoryRecognition>> res = new BusinessResult<List<AnimalCategoryRecognition>>();
            FindedAssociation association;
            Dictionary<string, string> values;

            // The session is opened on the local connection, and that same connection is what
            // SearchValuesInAssociation receives for each item.
            using (DataAccessSession<SqlDataExceptionHandler<object>> currentSession = new DataAccessSession<SqlDataExceptionHandler<object>>(conn1, res))
            {
                foreach (var animalCategory in animalCategories)
                {
                    // A new dictionary per item, so each search sends only that item's label.
                    values = new Dictionary<string, string>();
                    values.Add("VAR_ANIMALCATEGORY_NAME", animalCategory.AssociationLabel);
                    association = this.SearchValuesInAssociation(values, Concept.AnimalCategory, importId, (Lanlavik.Progiciel.Data.Connect)currentSession.Connection, res);

                    if (association != null)
                    {
                        animalCategory.AssociationId = association.AssociationId;
                        // The association holds BusinessId as a string; the Guid constructor
                        // throws FormatException if the text is not in a GUID format.
                        animalCategory.BusinessId = new Guid(association.BusinessId);
                        animalCategory.State = association.State;
                    }
                    else
                    {
                        // A category with no association gets a new AssociationId but keeps its
                        // BusinessId.
                        animalCategory.AssociationId = Guid.NewGuid();
                        animalCategory.State = RecognitionState.Unrecognized;
                    }
                }

                if (res.IsSuccess)
                {
                    currentSession.Complete();
                }
            }

            res.Value = animalCategories;

            return res;

        }

        /// <summary>
        /// Maps each variable name to an importable variable of the concept, searching the
        /// concept's own variables and the variables of its linked concept keys, in the current
        /// domain or the shared Lanlavik domain. Names with no match are absent from the dictionary.
        /// The dictionary is only set when every query succeeded.
        /// </summary>
        public static BusinessResult<Dictionary<string, EntityKey>> IEVariablesRecognitionOrtho(List<string> names, Concept concept)
        {
            BusinessResult<Dictionary<string, EntityKey>> res = new BusinessResult<Dictionary<string, EntityKey>>();
            // Keyed by the caller's original name, not by the diacritic-stripped form sent to SQL.
            Dictionary<string, EntityKey> dataIEVariables = new Dictionary<string, EntityKey>();

            //On recherche les données IEVariable des own variable existante sinon on récupere les variables d'une concept key, sinon rien
            string query = @" SELECT variables.Id, variables.ResourceId, variables.conceptName, variables.conceptId, variables.variableConceptId
                                                FROM (SELECT variable.Id, variable.ResourceId, variable.ConceptId as conceptId, variable.ConceptId as variableConceptId, concept.NameResourceId as conceptName
                                                            FROM PV.Variable variable
                                                            INNER JOIN PV_System.Concept concept ON concept.Id = variable.ConceptId
                                                            INNER JOIN PV.IEVariable ieVariable ON (ieVariable.IEVariableId = variable.Id)
                                                            WHERE variable.ConceptId = @conceptId
                                                                AND ieVariable.IsImportable = 1
                                                                AND (variable.DomainId = @domainId OR variable.DomainId = @lanlavikDomainId)
                                                        UNION
                                                            SELECT variable.Id, variable.ResourceId, variable.ConceptId as conceptId, conceptKey.ConceptId as variableConceptId, concept.NameResourceId as conceptName
                                                            FROM PV_System.LinkedConcept linkedConcept
                                                            INNER JOIN PV.IEConceptKey conceptKey ON conceptKey.ConceptId = linkedConcept.ConceptId
                                                            INNER JOIN PV.IEConceptKey_Variable conceptKey_variable ON (conceptKey_variable.IEConceptKeyId = conceptKey.Id)
                                                            INNER JOIN PV.Variable variable ON (variable.Id = conceptKey_variable.VariableId)
                                                            INNER JOIN PV_System.Concept concept ON concept.Id = conceptKey.ConceptId
                                                            WHERE linkedConcept.MainConceptId = @conceptId
                                                                AND conceptKey.IsAvailableInBO = 1
                                                                AND conceptKey.IsReferential = 0
                                                                AND (variable.DomainId = @domainId OR variable.DomainId = @lanlavikDomainId)) as variables
                                                WHERE @name" + SqlQueryService.GetCollate() + "= (CASE WHEN variables.ConceptId = @conceptId THEN\r\n                                                                REPLACE(" + SqlQueryService.GetResourceStringFromTarget("variables.ResourceId") + ", '’', '' )" +
                                  "\r\n                                                              ELSE (REPLACE(" + SqlQueryService.GetResourceStringFromTarget("variables.conceptName") + ", '''', '') + ' - ' + REPLACE (" + SqlQueryService.GetResourceStringFromTarget("variables.ResourceId") + ", '’', '' )) END) ;";

            // The statement unions importable variables owned by the concept with the variables of
            // concept keys of linked concepts that are available in BO and not referential. Both
            // sources are limited to the current or the shared Lanlavik domain. A row whose
            // ConceptId is the requested concept matches on its variable text with ’ removed. Any
            // other row must match concept text, with ' removed, then " - ", then variable text
            // with ’ removed. For instance, a linked concept whose text is Farm, with a variable
            // Name, matches "Farm - Name".
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(res))
            {
                // Pour chaque nom de variable, on exécute la requête
                foreach (var varName in names)
                {
                    // A new command is created for each name with the same SQL; the concept is
                    // passed as its integer value.
                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.SetParam("@domainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // SQL compares against the name after RemoveDiacritics, under the
                        // collation from GetCollate.
                        cmd.SetParam("@name", RemoveDiacritics(varName));
                        cmd.SetParam("@conceptId", (int)concept);

                        using (var reader = cmd.ExecuteReader())
                        {
                            // Only the first row is used. If several variables match one name, the
                            // statement has no ORDER BY, so which row comes first is up to the
                            // database.
                            if (reader.Read())
                            {
                                EntityKey key = EntityKey.Create(new LookupIEVariable()
                                {
                                    Id = reader.GetGuidValue("Id"),
                                    ConceptId = reader.GetValue<int>("conceptId"),
                                    VariableConceptId = reader.GetValue<int>("variableConceptId")
                                });

                                // A name repeated in names is queried again, but only its first
                                // result is kept.
                                if (!dataIEVariables.ContainsKey(varName))
                                {
                                    dataIEVariables.Add(varName, key);
                                }
                            }
                        }
                    }
                }

                if (res.IsSuccess)
                {
                    res.Value = dataIEVariables;
                    session.Complete();
                }
            }

            return res;
        }
    }
}
