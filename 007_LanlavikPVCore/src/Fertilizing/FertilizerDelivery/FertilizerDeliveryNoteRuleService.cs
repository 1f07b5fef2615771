/*
 * Enforces that a fertilizer delivery note's code is unique within the current domain, farm group
 * and harvest year, and can rewrite a code that clashes. CheckFertilizerDeliveryNotes runs
 * CheckFertilizerDeliveryNoteUnicity on each note and merges the outcomes into one result. Each
 * check opens its own DataAccessSession and queries PV.FertilizerDeliveryNote.
 * SetFertilizerDeliveryNoteUnicity is the repair step: it gathers every code the farm group
 * already uses, in the database and in the given collection, and asks CommonRule for a free code,
 * which it writes back onto the note. Both database paths call session.Complete only while their
 * result still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using System.Linq;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    public static class FertilizerDeliveryNoteRuleService
    {
        #region Public Methods

        /// <summary>
        /// Each note is checked separately and no connection is passed, so every check opens its
        /// own session. An empty collection returns a fresh result with nothing merged into it, and
        /// a null collection throws as soon as the loop starts.
        /// </summary>
        public static BusinessResult CheckFertilizerDeliveryNotes(FertilizerDeliveryNoteCollection fertilizerDeliveryNotes)
        {
            var result = new BusinessResult();
            foreach (var fertilizerDeliveryNote in fertilizerDeliveryNotes)
            {
                result.Merge(CheckFertilizerDeliveryNoteUnicity(fertilizerDeliveryNote));
            }
            return result;
        }

        public static BusinessResult CheckFertilizerDeliveryNoteUnicity(FertilizerDeliveryNote fertilizerDeliveryNote, ConnectBase connect = null)
        {
            // A null note throws through ParameterHelper before any session is opened.
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNote, "fertilizerDeliveryNote");

            var result = new BusinessResult();

            //control d'unicité : Le PV existe déjà : N° [FertilizerDeliveryNote.Code] , [FarmGroup.Name]/[HarvestYear.YearId]
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The IF EXISTS guard produces rows only when another note in the same domain,
                // with a different Id, has the same Code, FarmGroupId and HarvestYearId. Excluding
                // the note's own Id means a note that is already saved does not match itself. The
                // second SELECT repeats those filters and joins HarvestYear and FarmGroup in the
                // same domain to get the names for the message. A duplicate whose year or farm
                // group row is missing therefore yields no row and no error.
                string sqlQuery = @"  IF EXISTS ( SELECT PV.FertilizerDeliveryNote.Id
                                                            FROM PV.FertilizerDeliveryNote
                                                            WHERE PV.FertilizerDeliveryNote.DomainId = @DomainId
                                                            AND PV.FertilizerDeliveryNote.Code = @Code
                                                            AND PV.FertilizerDeliveryNote.FarmGroupId = @FarmGroupId
                                                            AND PV.FertilizerDeliveryNote.HarvestYearId = @HarvestYearId
                                                            AND PV.FertilizerDeliveryNote.Id <> @Id)
                                                        SELECT PV.FertilizerDeliveryNote.Code, 
                                                               PV.FarmGroup.Name as FarmGroupName,
                                                               PV.HarvestYear.YearId as Year
                                                            FROM PV.FertilizerDeliveryNote
                                                                INNER JOIN PV.HarvestYear
                                                                ON PV.FertilizerDeliveryNote.HarvestYearId = PV.HarvestYear.Id AND PV.FertilizerDeliveryNote.DomainId = PV.HarvestYear.DomainId
                                                                INNER JOIN PV.FarmGroup
                                                                ON PV.FertilizerDeliveryNote.FarmGroupId = PV.FarmGroup.Id AND PV.FertilizerDeliveryNote.DomainId = PV.FarmGroup.DomainId
                                                            WHERE PV.FertilizerDeliveryNote.DomainId = @DomainId
                                                            AND PV.FertilizerDeliveryNote.Code = @Code
                                                            AND PV.FertilizerDeliveryNote.FarmGroupId = @FarmGroupId
                                                            AND PV.FertilizerDeliveryNote.HarvestYearId = @HarvestYearId
                                                            AND PV.FertilizerDeliveryNote.Id <> @Id;";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    //paramètres
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", fertilizerDeliveryNote.Id);
                    command.SetParam("@Code", fertilizerDeliveryNote.Code);
                    command.SetParam("@FarmGroupId", fertilizerDeliveryNote.FarmGroupId);
                    command.SetParam("@HarvestYearId", fertilizerDeliveryNote.HarvestYearId);

                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so several duplicates still produce a single
                        // error.
                        if (reader.Read())
                        {
                            string farmGroupName = reader.GetStringValue("FarmGroupName");
                            string fertilizerIdCode = reader.GetStringValue("Code");
                            // The int year is formatted with the invariant culture, so the message
                            // shows plain digits whatever the current culture is.
                            string harvestYear = reader.GetValue<int>("Year").ToString(System.Globalization.CultureInfo.InvariantCulture);

                            // The lambda ties the error to the Code property. The message key
                            // takes three arguments in this order: the clashing code, the farm
                            // group name and the year.
                            result.AddError(() => fertilizerDeliveryNote.Code, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Fertilizing.FertilizerDelivery.Message.FertilizerIdUnicity",
                                            fertilizerIdCode,
                                            farmGroupName,
                                            harvestYear);
                        }
                    }
                }

                // Complete operation if success
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the check, this reads the codes of the whole farm group across every harvest year
        /// and does not exclude the note's own Id, so the replacement avoids any code the farm
        /// group uses. The note passed in is changed in place and is also returned in Value.
        /// </summary>
        public static BusinessResult<FertilizerDeliveryNote> SetFertilizerDeliveryNoteUnicity(FertilizerDeliveryNote fertilizerDeliveryNote, FertilizerDeliveryNoteCollection fertilizerDeliveryNotes)
        {
            string query = string.Empty;
            BusinessResult<FertilizerDeliveryNote> result = new BusinessResult<FertilizerDeliveryNote>();
            var existingCodes = new System.Collections.Generic.List<string>();
            //Si le code est déjà utilisé ailleurs, on calcule un nouveau code avec un suffixe

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                query = @"SELECT   PV.FertilizerDeliveryNote.Code AS Code
                                           FROM     PV.FertilizerDeliveryNote 
                                           WHERE    PV.FertilizerDeliveryNote.DomainId = @DomainId
                                           AND      PV.FertilizerDeliveryNote.FarmGroupId = @FarmGroupId ;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@FarmGroupId", fertilizerDeliveryNote.FarmGroupId);

                    using (var reader = command.ExecuteReader())
                    {
                        // Codes are collected only while result holds no error, so if the query
                        // fails, existingCodes stays empty.
                        if (result.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                existingCodes.Add(reader.GetStringValue("Code"));
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // If any database step failed, the note keeps its code and Value is left unset.
            if (result.IsSuccess)
            {
                // Codes from the in-memory collection are added as well, so the new code cannot
                // clash with another note saved in the same batch. Except drops codes already in
                // the list and yields each remaining code once. The note's own current code is
                // part of the collection, so it counts as taken.
                existingCodes.AddRange(fertilizerDeliveryNotes.Select(item => item.Code).Except(existingCodes));
                // FindAvailableName receives the current code and the list of taken codes. Its
                // result replaces Code on the same object the caller holds in its collection.
                fertilizerDeliveryNote.Code = new CommonRule().FindAvailableName(fertilizerDeliveryNote.Code, existingCodes);
                result.Value = fertilizerDeliveryNote;
            }

            return result;
        }

        #endregion Public Methods
    }
}
