/*
 * Builds DataTables of label positions in a fixed column layout named by TableTypeName.
 * CreateEmpyDataTable defines the schema, AddRowsToDataTable writes one row per label position
 * with a single domain id for all of them, and CreateDataTableWithRows joins the two while making
 * sure a half-filled table is disposed if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Core.Map
{
    public static class LabelPositionTableTypeFactory
    {
        /// <summary>
        /// Not read inside this class; it is exposed for callers.
        /// </summary>
        public static readonly string TableTypeName = "PV.LabelPositionTableType";

        /// <summary>
        /// Column names live in constants so the schema and the row writer cannot drift apart.
        /// </summary>
        private const string MapObjectIdColumnName = "MapObjectId";
        private const string MapSheetSettingsIdColumnName = "MapSheetSettingsId";
        private const string DomainIdColumnName = "DomainId";
        private const string AnchorXColumnName = "AnchorX";
        private const string AnchorYColumnName = "AnchorY";
        private const string BaseXColumnName = "BaseX";
        private const string BaseYColumnName = "BaseY";

        public static DataTable CreateEmpyDataTable()
        {
            DataTable dt = new DataTable();
            try
            {
                // Invariant culture keeps string comparison and sorting in the table independent
                // of the current culture.
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dt.Columns.Add(MapObjectIdColumnName, typeof(Guid));
                dt.Columns.Add(MapSheetSettingsIdColumnName, typeof(Guid));
                dt.Columns.Add(DomainIdColumnName, typeof(int));
                dt.Columns.Add(AnchorXColumnName, typeof(double));
                dt.Columns.Add(AnchorYColumnName, typeof(double));
                dt.Columns.Add(BaseXColumnName, typeof(double));
                dt.Columns.Add(BaseYColumnName, typeof(double));
            }
            catch
            {
                dt.Dispose();
                throw;
            }
            return dt;
        }

        private static void AddRowsToDataTable(IEnumerable<LabelPosition> labelPositions, int domainId, DataTable dataTable)
        {
            //Verif des paramètres
            Requires.NotNull(labelPositions, nameof(labelPositions));

            foreach (LabelPosition labelPosition in labelPositions)
            {
                DataRow newRow = dataTable.NewRow();

                // Each LabelPosition gives one row; Anchor and Base are split into separate X and
                // Y double columns.
                newRow[MapObjectIdColumnName] = labelPosition.MapObjectId;
                //Le MapSheetId est optionnel. Le nullable est nécessaire pour pouvoir faire la mise à jour  sans utiliser la clef composite.
                newRow[MapSheetSettingsIdColumnName] = labelPosition.MapSheetSettingsId;
                // The domain comes from the argument, not from the label position, so every row of
                // one call shares it.
                newRow[DomainIdColumnName] = domainId;
                newRow[AnchorXColumnName] = labelPosition.Anchor.X;
                newRow[AnchorYColumnName] = labelPosition.Anchor.Y;
                newRow[BaseXColumnName] = labelPosition.Base.X;
                newRow[BaseYColumnName] = labelPosition.Base.Y;

                dataTable.Rows.Add(newRow);
            }
        }

        public static DataTable CreateDataTableWithRows(IEnumerable<LabelPosition> labelPositions, int domainId)
        {
            //Verif des paramètres
            Requires.NotNull(labelPositions, nameof(labelPositions));

            DataTable dt = null;
            DataTable dataTable = null;
            try
            {
                dt = CreateEmpyDataTable();
                AddRowsToDataTable(labelPositions, domainId, dt);
                // Ownership moves to dataTable and dt is cleared, so the finally block disposes
                // the table only when creating it or adding rows threw.
                dataTable = dt;
                dt = null;
            }
            finally
            {
                if (dt != null)
                    dt.Dispose();
            }
            return dataTable;
        }
    }
}
