/*
 * Builds a one-row, one-column result that holds the names of the specifications a plot is linked
 * to, joined into one string. The database is queried only when that field is asked for and a plot
 * id is given. The query runs in a new transaction scope on a local connection, and that
 * connection is released in the finally block. SQL errors are recorded in businessResult before
 * being rethrown. The row is returned as a reader over an in-memory DataTable, so no database
 * connection stays open while the caller reads it.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Name of the calculated plot field holding the names of the specifications the plot is
        /// registered in, in name order, separated by ", " (empty when it is in none).
        /// </summary>
        public const string PlotSpecificationNamesField = "PARC_CAHIERS_DES_CHARGES_NOMS";

        /// <summary>
        /// Returns a single-row reader of the calculated fields of one plot ("Parcelle_champs_calcules")
        /// among those asked (all when UsedFields is null). The caller reads the row by field name.
        /// </summary>
        public static IDataReader LoadPlotCalculatedProperties(PlotCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (businessResult == null) { businessResult = new BusinessResult(); }

            var specificationNames = new List<string>();
            // A null UsedFields means every calculated field is wanted. Otherwise a field is
            // computed only if its name is in the list.
            bool isUsed(string field) => filter.UsedFields == null || filter.UsedFields.Contains(field);

            // When the query is skipped, the name list stays empty. The method still returns its
            // single row, holding an empty string.
            if (isUsed(PlotSpecificationNamesField) && !GuidHelper.IsNullOrEmpty(filter.PlotId))
            {
                using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    var connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        // DISTINCT keeps a specification once even if it is linked to the plot
                        // more than once. ORDER BY fixes the order of the joined names:
                        // specifications "B" and "A" give "A, B".
                        const string sqlStatement = @"
SELECT DISTINCT PV.Specification.Name AS CDC_NOM
FROM PV.Specification_Plot
    INNER JOIN PV.Specification ON (PV.Specification.DomainId = PV.Specification_Plot.DomainId AND PV.Specification.Id = PV.Specification_Plot.SpecificationId)
WHERE PV.Specification_Plot.DomainId = @DomainId
    AND PV.Specification_Plot.PlotId = @PlotId
ORDER BY PV.Specification.Name;";
                        var command = connectLocal.CreateSqlCommand(sqlStatement);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", filter.PlotId.Value));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                specificationNames.Add(SqlQueryService.GetStringFromDataReader(reader, "CDC_NOM"));
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                        throw;
                    }
                    finally
                    {
                        // This is paired with GetConnectLocal above and runs whether the read
                        // succeeded or threw.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            var dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add(PlotSpecificationNamesField, typeof(string));
            // string.Join over an empty list gives "", so callers can always read exactly one row.
            dataTable.Rows.Add(string.Join(", ", specificationNames));
            return dataTable.CreateDataReader();
        }
    }
}
