/*
 * Builds an in-memory table of three typed columns: an int domain id and two Guids for group
 * printing settings and document category. Create returns the empty schema, and Insert appends one
 * row to a table made by Create, matching columns by name.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Settings
{
    public static class CollapsedDocumentCategoryDataTable
    {
        /// <summary>
        /// Créer le schéma de la datatable
        /// </summary>
        /// <returns></returns>
        public static DataTable Create()
        {
            DataTable tbl = new DataTable();

            try
            {
                // The invariant culture keeps the table's sorting and string comparisons from
                // changing with the culture of the calling thread.
                tbl.Locale = CultureInfo.InvariantCulture;

                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("GroupPrintingSettingsId", typeof(Guid));
                tbl.Columns.Add("DocumentCategoryId", typeof(Guid));
             }
            catch
            {
                // A failure while adding columns disposes the half-built table before rethrowing,
                // so the caller never receives it.
                tbl.Dispose();
                throw;
            }

            return tbl;
        }

        /// <summary>
        /// Insère une ligne dans la datatable
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="groupPrintingSettingsId"></param>
        /// <param name="documentCategoryId"></param>
        /// <param name="domainId"></param>
        public static void Insert(DataTable tbl, int domainId, Guid groupPrintingSettingsId, Guid documentCategoryId)
        {
            // NewRow copies the schema from Create; each column name below must match Create
            // exactly, or the indexer throws.
            DataRow row = tbl.NewRow();

            row["DomainId"] = domainId;
            row["GroupPrintingSettingsId"] = groupPrintingSettingsId;
            row["DocumentCategoryId"] = documentCategoryId;

            tbl.Rows.Add(row);
        }
    }
}
