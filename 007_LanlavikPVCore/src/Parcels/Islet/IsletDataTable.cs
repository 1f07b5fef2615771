/*
 * Builds an in-memory DataTable whose columns hold the fields of an islet, and fills one row per
 * islet for an insert or update call. Create makes the empty table, and Insert is then called once
 * per islet with that table. Optional values are passed through
 * SqlQueryService.GetDataTableParameter, and two private helpers first turn a missing city or map
 * object into null.
 */
using System;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Méthodes d'appoint pour les DataTables des ilôts.
    /// </summary>
    public static class IsletDataTable
    {
        /// <summary>
        /// Instancie un nouvel objet <see cref="DataTable"/> representatif de la table IsletTbl.
        /// </summary>
        /// <returns>Un nouvel objet geré.</returns>
        public static DataTable Create()
        {
            var dt = new DataTable();
            // If adding a column throws, the half-built table is disposed before the exception is
            // rethrown, so the caller is never left holding it.
            try
            {
                // With the invariant locale, the table's string comparisons and sorting do not
                // depend on the current culture.
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("DomainId", typeof(int));
                dt.Columns.Add("Id", typeof(Guid));
                dt.Columns.Add("HarvestYearId", typeof(Guid));
                dt.Columns.Add("FarmId", typeof(Guid));
                dt.Columns.Add("Name", typeof(string));
                // Code is an integer column, while ANCode is kept as text.
                dt.Columns.Add("Code", typeof(int));
                dt.Columns.Add("PlanSurface", typeof(double));
                dt.Columns.Add("Comment", typeof(string));
                dt.Columns.Add("CityId", typeof(Guid));
                dt.Columns.Add("ImageId", typeof(Guid));
                dt.Columns.Add("MapObjectId", typeof(Guid));
                dt.Columns.Add("AspectId", typeof(Guid));
                dt.Columns.Add("PVIsletKindId", typeof(int));
                dt.Columns.Add("ALRARIXComparisonKindId", typeof(int));                
                dt.Columns.Add("ANCode", typeof(string));
                dt.Columns.Add("IsModifiedToExportOnTelepac", typeof(bool));
                dt.Columns.Add("PACMotivationJustification", typeof(string));
                dt.Columns.Add("IsletPACMotivationId", typeof(int));
                dt.Columns.Add("PACReferenceIsletNumber", typeof(string));                
            }
            catch
            {
                dt.Dispose();
                throw;
            }

            return dt;
        }

        /// <summary>
        /// Ajoute une ligne à la DataTable pour un appel en insertion / mise à jour. 
        /// </summary>
        /// <param name="tbl">DataTable.</param>
        /// <param name="domainId">Identifiant du domaine.</param>
        /// <param name="islet">Objet métier.</param>
        /// <param name="alrarixCompKind">Type de comparaison ALRARIX.</param>
        public static void Insert(DataTable tbl, int domainId, Common.Parcels.Islet.Islet islet, ALRARIXComparisonKind? alrarixCompKind)
        {
            // NewRow takes its columns from tbl, so tbl must come from Create. Setting a column
            // the table lacks throws ArgumentException.
            var row = tbl.NewRow();
            row["DomainId"] = domainId;
            row["Id"] = islet.Id;
            row["HarvestYearId"] = islet.HarvestYearId;
            row["FarmId"] = islet.FarmId;
            row["Name"] = islet.Name;
            row["Code"] = islet.Code;
            // PlanSurface is always written as 0, whatever the islet holds.
            row["PlanSurface"] = 0;
            row["Comment"] = islet.Comment;
            // A null or empty city text becomes null before the value is converted for the table.
            row["CityId"] = SqlQueryService.GetDataTableParameter(GetCityId(islet.CityId));
            row["ImageId"] = islet.ImageId;
            row["MapObjectId"] = SqlQueryService.GetDataTableParameter(GetMapObjectId(islet.MapObjectId));
            row["AspectId"] = islet.Aspect.Id;
            row["PVIsletKindId"] = islet.PVIsletKind;
            row["ALRARIXComparisonKindId"] = SqlQueryService.GetDataTableParameter(alrarixCompKind);
            row["ANCode"] = islet.ANCode;
            row["PACMotivationJustification"] = islet.PACMotivationJustification;
            row["IsletPACMotivationId"] = SqlQueryService.GetDataTableParameter(islet.PACMotivationId);
            row["IsModifiedToExportOnTelepac"] = SqlQueryService.GetDataTableParameter(islet.IsModifiedToExportOnTelepac);
            row["PACReferenceIsletNumber"] = islet.PACReferenceIsletNumber;
            tbl.Rows.Add(row);
        }

        /// <summary>
        /// A null or empty string gives null. Any other text is parsed by the Guid constructor,
        /// which throws FormatException if the text is not a GUID.
        /// </summary>
        private static Guid? GetCityId(string cityId)
        {
            if (string.IsNullOrEmpty(cityId))
            {
                return null;
            }

            return new Guid(cityId);
        }

        /// <summary>
        /// Guid.Empty is treated as having no map object and becomes null. Any other value passes
        /// through unchanged.
        /// </summary>
        private static Guid? GetMapObjectId(Guid mapObjectId)
        {
            if (mapObjectId == Guid.Empty)
            {
                return null;
            }

            return mapObjectId;
        }
    }
}
