/*
 * Defines an in-memory table of rain-correction rows, each tying one plot and domain to a date and
 * decimal before- and after-treatment values. Create sets up the empty table and its five columns,
 * and Insert then adds one row per correction, so the table passed to Insert must have been built
 * by Create for its column names to exist.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot;

public static class PlotMileosRainCorrectionDataTable
{
    public static DataTable Create()
    {
        DataTable result;
        var rainCorrectionTable = new DataTable();
        // If adding a column throws, the half-built table is disposed before the exception is
        // rethrown, so a failed build leaves nothing open.
        try
        {
            result = rainCorrectionTable;
            // The invariant culture keeps the table's culture-dependent behaviour the same on
            // every machine.
            result.Locale = CultureInfo.InvariantCulture;

            result.Columns.Add("PlotId", typeof(System.Guid));
            result.Columns.Add("DomainId", typeof(int));
            result.Columns.Add("CorrectionDate", typeof(System.DateTime));
            result.Columns.Add("BeforeTreatment", typeof(decimal));
            result.Columns.Add("AfterTreatment", typeof(decimal));
        }
        catch
        {
            rainCorrectionTable.Dispose();
            throw;
        }
        return result;
    }

    public static void Insert(DataTable tbl, System.Guid plotId, int domainId, IEnumerable<PlotMileosRainCorrection> rainCorrections)
    {

        // A null or empty sequence leaves the table untouched.
        if (EnumerableHelper.IsNullOrEmpty(rainCorrections))
        {
            return;
        }

        foreach (var rainCorrection in rainCorrections)
        {
            // NewRow follows the table's own schema, so naming a column that Create did not add
            // makes the indexer assignments below throw.
            var plotKindSurfaceRow = tbl.NewRow();

            plotKindSurfaceRow["PlotId"] = plotId;
            plotKindSurfaceRow["DomainId"] = domainId;
            plotKindSurfaceRow["CorrectionDate"] = SqlQueryService.GetDataTableParameter(rainCorrection.Date);
            plotKindSurfaceRow["BeforeTreatment"] = SqlQueryService.GetDataTableParameter(rainCorrection.BeforeTreatment);
            plotKindSurfaceRow["AfterTreatment"] = SqlQueryService.GetDataTableParameter(rainCorrection.AfterTreatment);

            // A row from NewRow stays detached and is not part of the table until it is added
            // here.
            tbl.Rows.Add(plotKindSurfaceRow);
        }
    }
}
