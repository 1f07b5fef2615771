/*
 * Checks that sheet category names are unique and records a BlockingAndModal Unicity violation on
 * the Name property of each offender. Duplicates are found first within the given collection,
 * keeping the first occurrence of each name. Each first occurrence with a non-empty name is then
 * checked against stored rows of the current domain, other than its own Id. Nothing is written to
 * the database, and a SQL error is analysed and then rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map
{
    public class SheetCategoryRuleService : Lanlavik.ServiceModel.ServiceBase
    {
        /// <summary>
        /// Public entry point used before add and update; a null result is replaced by one that the
        /// caller does not see.
        /// </summary>
        public void CheckSheetCategories(SheetCategoryCollection sheetCategories, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheetCategories, "sheetCategories");
            if (businessResult == null)
                businessResult = new BusinessResult();

            CheckSheetCategoryUnicity(sheetCategories, businessResult);
        }

        private void CheckSheetCategoryUnicity(SheetCategoryCollection sheetCategories, BusinessResult businessResult)
        {
            string query;
            // Holds the first category seen for each name; only these reach the database check.
            var sheetCategoryAlreadyChecked = new SheetCategoryCollection();

            ParameterHelper.CheckNullParameter(sheetCategories, "sheetCategories");
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Mise en évidence des erreurs de saisie sur la même saisie
            foreach (var sheetCategory in sheetCategories)
            {
                // Names are compared with string equality, which is case-sensitive. For example,
                // with "A", "B", "A", the third entry gets the violation and the kept list is the
                // first "A" and "B".
                if (sheetCategoryAlreadyChecked.Find(sc => sc.Name == sheetCategory.Name) == null)
                {
                    sheetCategoryAlreadyChecked.Add(sheetCategory);
                }
                else
                {
                    businessResult
                    .EntitiesRef[sheetCategory]
                        .PropertiesRef["Name"]
                        .Violations
                        .Add(BusinessErrorKindsPV.FieldRef.Unicity,
                            BusinessViolationLevel.BlockingAndModal,
                            "Core.Map.Config.SheetCategory.Message.SheetCategoryUnicityError",
                            sheetCategory.Name);
                }
            }

            using (ConnectBase pvCnx = new Connect())
            {
                foreach (var sheetCategory in sheetCategoryAlreadyChecked)
                {
                    // Null or empty names skip the database query.
                    if (sheetCategory != null && !string.IsNullOrEmpty(sheetCategory.Name))
                    {
                        // Excluding the category's own Id lets an update keep its current name. A
                        // new category whose Id is not stored yet conflicts with any row of the
                        // same name in the domain.
                        query = @"IF EXISTS (SELECT Id
                                                                FROM PV.SheetCategory
                                                                WHERE Name = @Name
                                                                AND DomainId = @DomainId
                                                                AND Id <> @SheetCategoryId)
                                                        SELECT 1
                                                    ELSE
                                                        SELECT 0;";

                        using (var cmd = pvCnx.CreateSqlCommand(query))
                        {
                            pvCnx.Open();

                            try
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetCategoryId", sheetCategory.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", sheetCategory.Name, false));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // The query returns 1 when a conflicting row exists and 0
                                // otherwise, and the result is cast to int.
                                if ((int)cmd.ExecuteScalar() > 0)
                                    businessResult
                                        .EntitiesRef[sheetCategory]
                                            .PropertiesRef["Name"]
                                            .Violations
                                            .Add(BusinessErrorKindsPV.FieldRef.Unicity,
                                                BusinessViolationLevel.BlockingAndModal,
                                                "Core.Map.Config.SheetCategory.Message.SheetCategoryUnicityError",
                                                sheetCategory.Name);
                            }
                            catch (SqlException sqlEx)
                            {
                                // Unlike the data layer methods, this records the error and then
                                // rethrows it, so the exception reaches the caller.
                                new SqlDataExceptionHandler<SheetCategory>().Analyze(sqlEx, sheetCategory, businessResult);
                                throw;
                            }
                        }
                    }
                }
            }
        }

    }
}
