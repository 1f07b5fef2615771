/*
 * Builds an in-memory DataTable of PER plot data. Create lays out eighteen typed columns under the
 * invariant culture, and Insert appends one row per call from a PlotPER plus the caller's plot and
 * domain identifiers. Insert addresses columns by name, so the table must come from Create, and
 * any column added, renamed or retyped has to change in both methods.
 */
using System;
using System.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class PlotPERDataTable
    {
        public static DataTable Create()
        {
            // A failure while adding columns disposes the half-built table and rethrows. Otherwise
            // ownership of the table passes to the caller.
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("PlotPERId", typeof(System.Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("OFAGCropId", typeof(System.Guid));
                tbl.Columns.Add("PreviousOrUndersownCropId", typeof(System.Guid));
                tbl.Columns.Add("OFAGCropSowingKindId", typeof(int));
                tbl.Columns.Add("PreviousOrUndersownCropSowingKindId", typeof(int));
                tbl.Columns.Add("FruitTreeHighStalkNumber", typeof(int));
                tbl.Columns.Add("IsolatedTreeNumber", typeof(int));
                tbl.Columns.Add("ContractYear", typeof(int));
                // IsProductionAreaOfBiodiversity and IsLandToBuild are typed short, while
                // IsNCalculated is typed bool, so the three flags do not share one column type.
                tbl.Columns.Add("IsProductionAreaOfBiodiversity", typeof(short));
                tbl.Columns.Add("IsLandToBuild", typeof(short));
                tbl.Columns.Add("NormCropId", typeof(System.Guid));
                tbl.Columns.Add("StandardYield", typeof(int));
                tbl.Columns.Add("N", typeof(decimal));
                tbl.Columns.Add("P", typeof(decimal));
                tbl.Columns.Add("CustomYield", typeof(decimal));
                tbl.Columns.Add("ParcelNumber", typeof(String));
                tbl.Columns.Add("IsNCalculated", typeof(bool));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// The tbl argument must be a table built by Create. The plotPER argument is read for every
        /// column after NewRow, so a null plotPER throws before the row is added and leaves the
        /// table unchanged.
        /// </summary>
        public static void Insert(DataTable tbl, Guid plotId, int domainId, PlotPER plotPER)
        {
            
            DataRow row;
            row = tbl.NewRow();
            // The plotId argument fills the PlotPERId column, so the row is keyed by the plot
            // identifier itself rather than by a separate PER identifier.
            row["PlotPERId"] = plotId;
            row["DomainId"] = domainId;
            // Guid-valued fields call GetDataTableParameter without a type argument, while the
            // integer, decimal, string and bool fields name their type explicitly.
            row["OFAGCropId"] = SqlQueryService.GetDataTableParameter(plotPER.OFAGCropId);
            row["PreviousOrUndersownCropId"] = SqlQueryService.GetDataTableParameter(plotPER.PreviousOrUndersownCropId);
            row["OFAGCropSowingKindId"] = SqlQueryService.GetDataTableParameter<int>(plotPER.OFAGCropSowingKindId);
            row["PreviousOrUndersownCropSowingKindId"] = SqlQueryService.GetDataTableParameter<int>(plotPER.PreviousOrUndersownCropSowingKindId);
            row["FruitTreeHighStalkNumber"] = SqlQueryService.GetDataTableParameter<int>(plotPER.FruitTreeHighStalkNumber);
            row["IsolatedTreeNumber"] = SqlQueryService.GetDataTableParameter<int>(plotPER.IsolatedTreeNumber);
            row["ContractYear"] = SqlQueryService.GetDataTableParameter<int>(plotPER.ContractYear);
            // This column is always written as 0, whatever plotPER contains.
            row["IsProductionAreaOfBiodiversity"] = 0;
            // This value goes through the bool overload of GetDataTableParameter even though
            // Create types the column as short.
            row["IsLandToBuild"] = SqlQueryService.GetDataTableParameter<bool>(plotPER.IsLandToBuild);
            row["NormCropId"] = SqlQueryService.GetDataTableParameter(plotPER.NormCropId);
            row["StandardYield"] = SqlQueryService.GetDataTableParameter<int>(plotPER.StandardYield);
            row["N"] = SqlQueryService.GetDataTableParameter<decimal>(plotPER.N);
            row["P"] = SqlQueryService.GetDataTableParameter<decimal>(plotPER.P);
            row["CustomYield"] = SqlQueryService.GetDataTableParameter<decimal>(plotPER.CustomYield);
            row["ParcelNumber"] = SqlQueryService.GetDataTableParameter<string>(plotPER.ParcelNumber);
            row["IsNCalculated"] = SqlQueryService.GetDataTableParameter<bool>(plotPER.IsNCalculated);
            tbl.Rows.Add(row);
        }
    }
}
