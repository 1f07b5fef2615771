/*
 * Enforces rules for ceiling records against the database: name uniqueness within the current
 * domain, choosing a free name, and finding ceilings whose specification is linked to a plot. Each
 * static method opens its own data access session and hands it the BusinessResult it returns.
 * After each query it checks result.IsSuccess before using the data read. The methods share no
 * state and need no calling order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    using FertiCeiling = Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeiling;

    public static class FertiCeilingRuleService
    {
        /// <summary>
        /// Runs one query per non-null ceiling against stored rows only, adding a Unicity error on
        /// Name for each clash. Two items in the collection with the same new name are not compared
        /// with each other.
        /// </summary>
        public static BusinessResult CheckFertiCeilingUnicity(FertiCeilingCollection fertiCeilings)
        {
            ParameterHelper.CheckNullParameter(fertiCeilings, "fertiCeilings");

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerFertiCeiling> session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(result))
            {
                // Returns 0 when another row in the same domain already has this name and 1
                // otherwise. Excluding the row's own Id lets an update keep its unchanged name.
                string sqlText =
                            @"IF EXISTS (        SELECT 1
                                                        FROM PV.FertiCeiling 
                                                        WHERE PV.FertiCeiling.Name = @Name
                                                        AND PV.FertiCeiling.Id <> @Id 
                                                        AND PV.FertiCeiling.DomainId = @DomainId)
                                                    SELECT 0
                                              ELSE
                                                    SELECT 1;";

                foreach (var fertiCeiling in fertiCeilings)
                {
                    if (fertiCeiling != null)
                    {
                        using (var cmd = session.CreateSqlCommand(sqlText))
                        {
                            cmd.Parameters.Clear();
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            cmd.SetParam("@Id", fertiCeiling.Id);
                            cmd.SetParam("@Name", fertiCeiling.Name);

                            var queryResult = cmd.ExecuteScalar();

                            if (result.IsSuccess)
                            {
                                // A 0 from the query means the name is taken.
                                if (queryResult.CommandResultAsInt.Value == 0)
                                {
                                    result.AddError(() => fertiCeiling.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Fertilizing.FertiCeiling.Message.FertiCeilingNameUnicityError", fertiCeiling.Name);
                                }
                            }
                        }
                    }
                }

                // The session is completed even when unicity errors were added, since the query
                // only reads.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Sets a unique name for the given fertiCeiling based on the collection.
        /// </summary>
        public static BusinessResult<FertiCeiling> SetFertiCeilingUnicity(FertiCeiling fertiCeiling, FertiCeilingCollection fertiCeilings)
        {
            string sqlText = string.Empty;

            var result = new BusinessResult<FertiCeiling>();
            // Stays null if reading failed, in which case only the collection's names are skipped
            // below.
            List<string> names = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(result))
            {

                sqlText =
                    @"SELECT   PV.FertiCeiling.Name AS Name
                                           FROM     PV.FertiCeiling 
                                           WHERE    PV.FertiCeiling.DomainId = @DomainId;";

                using (var cmd = session.CreateSqlCommand(sqlText))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using var reader = cmd.ExecuteReader();

                    if (result.IsSuccess)
                    {
                        names = new List<string>();

                        while (reader.Read())
                        {
                            names.Add(reader.GetStringValue("Name"));
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (result.IsSuccess)
            {
                if (names != null)
                {
                    // Adds collection names not yet stored; Except also drops repeats. Example:
                    // stored {A, B} and collection {B, C, C} give {A, B, C}. The collection must
                    // not be null here.
                    names.AddRange(fertiCeilings.Select(item => item.Name).Except(names));
                }

                // The ceiling passed in is renamed in place and also returned as the result value.
                fertiCeiling.Name = new CommonRule().FindAvailableName(fertiCeiling.Name, names);
                result.Value = fertiCeiling;
            }

            return result;
        }

        /// <summary>
        /// Returns a blocking UsingError for each given id whose ceiling's specification is
        /// attached to at least one plot. Each error entity is a new FertiCeiling carrying only its
        /// Id.
        /// </summary>
        public static BusinessResult CheckFertiCeilingUsed(List<Guid> deletedIds, ConnectBase connectBase)
        {
            string sqlText;
            BusinessResult result = new BusinessResult();
            BusinessResult errors = new BusinessResult();
            FertiCeiling fertiCeiling;

            using DataAccessSession<SqlDataExceptionHandlerFertiCeiling> session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connectBase, result);
            {
                // The joins keep only ceilings with a specification that has plot rows. GROUP BY
                // yields one row per ceiling even when many plots share the specification.
                sqlText =
                        @"   SELECT   PV.FertiCeiling.Id as FertiCeilingId
                                        FROM     PV.FertiCeiling
                                        INNER JOIN PV.Specification ON PV.Specification.Id = PV.FertiCeiling.SpecificationId AND PV.Specification.DomainId = PV.FertiCeiling.DomainId
                                        INNER JOIN PV.Specification_Plot ON PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification.DomainId = PV.Specification_Plot.DomainId
                                        WHERE    PV.FertiCeiling.Id IN (SELECT Id FROM @FertiCeilingIds)
                                        AND      PV.FertiCeiling.DomainId = @DomainId
                                        GROUP BY PV.FertiCeiling.Id";

                using (var cmd = session.CreateSqlCommand(sqlText))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The ids are sent as a table parameter read by the IN subquery.
                    cmd.Parameters.Add((object)SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", deletedIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            fertiCeiling = new FertiCeiling();

                            fertiCeiling.Id = reader.GetGuidValue("FertiCeilingId");

                            //recuperation de l'objet pour l'ajout des erreurs                      
                            errors.EntitiesRef[fertiCeiling].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.BlockingError, "//Tcla");
                        }
                    }
                }

                result.Merge(errors);

                // Usage errors alone do not stop completion. Only another kind of violation, such
                // as a data access failure, keeps the session uncompleted. A null or empty
                // violation list both count as none.
                if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || !result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
