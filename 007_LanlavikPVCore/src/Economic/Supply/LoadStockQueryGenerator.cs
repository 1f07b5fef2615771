/*
 * Builds the SQL text that selects supply ids, with their FarmGroupId, from the per-category
 * supply table in the current domain. The table and id column come from the category. Extra
 * clauses are appended only for the filters that are set, so the caller must bind @DomainId and,
 * when their clauses appear, @FarmGroupIds, @SupplyKinds and @SupplyIds. For example, Seed with
 * non-global data and SupplyKinds set, but no SupplyIds, gives: SELECT PV.Seed.SeedId as Id,
 * PV.Seed.FarmGroupId as FarmGroupId FROM PV.Seed INNER JOIN PV.Supply ON PV.Supply.Id =
 * PV.Seed.SeedId WHERE PV.Seed.DomainId = @DomainId AND FarmGroupId IN (SELECT Id FROM
 * @FarmGroupIds) AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKinds).
 */
namespace Lanlavik.PV.Core.Economic.Supply
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Common.Supply;
    using System;
    using System.Text;

    internal static class LoadStockQueryGenerator
    {
        /// <summary>
        /// Only fixed table and column names are concatenated into the text; all filter values
        /// travel as parameters.
        /// </summary>
        public static string GetQuery(StockPriceSupplyFilter filter, Category cat)
        {
            string tableName = GetTableName(cat.SupplyCategory);
            string columnName = GetColumnName(cat.SupplyCategory);

            string columnNameWithTableName = tableName + "." + columnName;

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("SELECT " + columnNameWithTableName + " as Id");
            // Phyto rows return a NULL FarmGroupId, and they also get no farm-group clause further
            // down.
            if (cat.SupplyCategory == SupplyCategories.Phyto)
            {
                strBuilder.Append(", NULL as FarmGroupId ");
            }
            else
            {
                strBuilder.Append(", " + tableName + ".FarmGroupId as FarmGroupId ");
            }

            strBuilder.AppendLine("FROM " + tableName);

            // The join is added under the same condition as the SupplyKindId clause, which reads
            // PV.Supply.
            if (!filter.StockPriceSupplyFilterSettings.SupplyKinds.IsNullOrEmpty())
            {
                strBuilder.Append(" INNER JOIN PV.Supply ON PV.Supply.Id = " + columnNameWithTableName);
            }

            strBuilder.AppendLine(" WHERE " + tableName + ".DomainId = @DomainId ");
            if (cat.SupplyCategory != SupplyCategories.Phyto)
            {
                // Global data keeps only rows without a farm group; any other data kind keeps rows
                // whose farm group is in @FarmGroupIds.
                if (cat.SupplyDataKinds == SupplyDataKinds.Global)
                {
                    strBuilder.Append(" AND FarmGroupId IS NULL");
                }
                else
                {
                    strBuilder.Append(" AND FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ");
                }
            }

            if (!filter.StockPriceSupplyFilterSettings.SupplyKinds.IsNullOrEmpty())
            {
                strBuilder.Append(" AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKinds)");
            }

            if (!filter.SupplyIds.IsNullOrEmpty())
            {
                strBuilder.Append(" AND " + columnNameWithTableName + " IN (SELECT Id FROM @SupplyIds)");
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Any category outside the four listed throws NotSupportedException, and that makes
        /// GetQuery fail as well.
        /// </summary>
        public static string GetTableName(SupplyCategories cat)
        {
            switch (cat)
            {
                case SupplyCategories.Phyto:
                    return "PV.Phyto";
                case SupplyCategories.Seed:
                    return "PV.Seed";
                case SupplyCategories.Fertilizer:
                    return "PV.Fertilizer";
                case SupplyCategories.OtherSupply:
                    return "PV.OtherSupply";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Paired with GetTableName. For OtherSupply the id column is SupplyId, not a
        /// category-specific name.
        /// </summary>
        public static string GetColumnName(SupplyCategories cat)
        {
            switch (cat)
            {
                case SupplyCategories.Phyto:
                    return "PhytoId";
                case SupplyCategories.Seed:
                    return "SeedId";
                case SupplyCategories.Fertilizer:
                    return "FertilizerId";
                case SupplyCategories.OtherSupply:
                    return "SupplyId";
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
