/*
 * Business-rule checks for burying delays, which report their findings as warnings or violations
 * in a BusinessResult instead of returning a yes or no. Name uniqueness is checked in two passes:
 * first among the supplied entities, then each distinct name against the stored rows of the
 * current domain. Each stored-row comparison leaves out the row with the entity's own Id, so an
 * entity never clashes with itself. CheckFertiCalcNeed compares an incoming NationalId with the
 * stored one, and CheckEfficiencyCoefficient warns about an entity without a NationalId, depending
 * on the current user's function rights.
 */
namespace Lanlavik.PV.Core.List.Burrying
{
    #region using directives
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Burrying;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Microsoft.Data.SqlClient;
    #endregion
    public class BurryingDelayRuleService : ServiceBase
    {
        /// <summary>
        /// Returns a new result holding a warning when the stored row with this Id in the current
        /// domain has a NationalId different from the one passed in. A new entity with no stored
        /// row yields an empty result, and so does a stored NULL NationalId, because SQL's &lt;&gt;
        /// never matches NULL.
        /// </summary>
        public BusinessResult CheckFertiCalcNeed(BurryingDelay burryingDelai)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerBurryingMode> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerBurryingMode>(businessResult))
            {
                string cmdText = "IF EXISTS (SELECT PV.BurryingDelay.Id\r\n                                        FROM PV.BurryingDelay\r\n                                        WHERE \r\n                                            PV.BurryingDelay.Id = @Id \r\n                                            AND PV.BurryingDelay.DomainId = @DomainId \r\n                                            AND PV.BurryingDelay.NationalId <> @NationalId) \r\n                                SELECT 1\r\n                            ELSE\r\n                                SELECT 0";
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(cmdText))
                {
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@Id", burryingDelai.Id);
                    dataAccessCommand.SetParam("@NationalId", burryingDelai.NationalId);
                    // The IF EXISTS batch always selects exactly one value, either 1 or 0, so
                    // reading it as an int is enough to decide.
                    if (dataAccessCommand.ExecuteScalar().CommandResultAsInt == 1)
                    {
                        businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForBurryingDelay, "Core.List.Crop.Message.FertiCalcNeededWarning", new object[]
                        {
                            burryingDelai.Id.ToString()
                        });
                    }
                }
            }
            return businessResult;
        }
        /// <summary>
        /// Validates the collection argument, then hands the collection and result to the unicity
        /// check.
        /// </summary>
        public void CheckBurryingDelays(BurryingDelayCollection burryingDelays, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingDelays, "burryingDelays");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            this.CheckBurryingDelayUnicity(burryingDelays, businessResult);
        }
        public void CheckBurryingDelayUnicity(BurryingDelayCollection burryingDelays, BusinessResult businessResult)
        {
            // Keeps the first entity met for each name. Later entities with the same name are
            // flagged instead of added, so only this reduced set is compared with the database.
            // For names A, B, A, the third entity gets a violation and two queries run, one for A
            // and one for B.
            BurryingDelayCollection burryingDelayCollection = new BurryingDelayCollection();
            ParameterHelper.CheckNullParameter(burryingDelays, "burryingDelays");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            foreach (BurryingDelay burryingDelay in burryingDelays)
            {
                // String == is an ordinal, case-sensitive comparison, so "Field" and "field" are
                // treated as different names. Two null names compare equal, so the second
                // null-named entity is flagged.
                if (burryingDelayCollection.Find((BurryingDelay bd) => bd.Name == burryingDelay.Name) != null)
                {
                    businessResult.EntitiesRef[burryingDelay].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingDelayUnicityError", new string[]
                    {
                        burryingDelay.Name
                    });
                }
                else
                {
                    burryingDelayCollection.Add(burryingDelay);
                }
            }
            using (Connect connect = new Connect())
            {
                foreach (BurryingDelay burryingDelay2 in burryingDelayCollection)
                {
                    // Null entries and empty or null names are skipped here, so they are never
                    // checked against stored rows.
                    if (burryingDelay2 != null && !string.IsNullOrEmpty(burryingDelay2.Name))
                    {

                        // Excluding the entity's own Id lets an update that keeps the same name
                        // pass, while any other row with that name in the domain counts as a
                        // clash.
                        string cmdText = "IF EXISTS (SELECT Id\r\n                                                                FROM PV.BurryingDelay\r\n                                                                WHERE Name = @Name\r\n                                                                AND DomainId = @DomainId\r\n                                                                AND Id <> @BurryingDelayId)\r\n                                                        SELECT 1\r\n                                                    ELSE\r\n                                                        SELECT 0;";
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(cmdText))
                        {
                            connect.Open();
                            try
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingDelayId", burryingDelay2.Id));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingDelay2.Name, false));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // The cast to int holds because the batch ends by selecting the
                                // literal 1 or 0.
                                if ((int)sqlCommand.ExecuteScalar() > 0)
                                {
                                    businessResult.EntitiesRef[burryingDelay2].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingDelayUnicityError", new string[]
                            {
                                burryingDelay2.Name
                            });
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The handler records the SQL error against this entity in the
                                // result before the exception propagates to the caller. Violations
                                // added earlier stay in the result.
                                new SqlDataExceptionHandlerBurryingDelay().Analyze(sqlException, burryingDelay2, businessResult);
                                // NOTE: we cannot handle the exception in here
                                throw;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The result is built fresh and returned, never merged into a result owned by the caller.
        /// </summary>
        public static BusinessResult CheckEfficiencyCoefficient(BurryingDelay burryingDelay)
        {
            return BurryingDelayRuleService.CheckCoeff11(burryingDelay);
        }
        private static BusinessResult CheckCoeff11(BurryingDelay burryingDelay)
        {
            BusinessResult businessResult = new BusinessResult();
            // Entities that already carry a NationalId skip the rights lookup and get an empty
            // result.
            if (GuidHelper.IsNullOrEmpty(burryingDelay.NationalId))
            {
                FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);
                // The warning is raised only when function "241" is not held with modification
                // rights, and also either function "125" lacks modification rights or CheckPPF
                // reports true.
                if ((functions.GetFunction("125").RightType != RightType.Modification || Lanlavik.PV.Core.Supply.Fertilizer.FertilizerRuleService.CheckPPF(null).Value) && functions.GetFunction("241").RightType != RightType.Modification)
                {
                    // The lambda binds the warning to the NationalId property, so the message
                    // points at the missing reference.
                    businessResult.AddWarning<Guid?>(() => burryingDelay.NationalId, BusinessErrorKinds.EntityRef.EntityRefBase, "Core.List.Burrying.Message.MessageAlerteCoeff11", Array.Empty<object>());
                }
            }
            return businessResult;
        }
    }
}
