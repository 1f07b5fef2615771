namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The table of the spreading exclusion zones (PV.ExclusionZone) and its columns, as the exclusion zone DAL
    /// names them in its queries, its parameters (@ and the column) and when it reads the rows.</summary>
    /// <remarks>The columns are bare names, the ones the rows are read by; ColumnIdRef is the id named with its table,
    /// for the select lists the query builder reads the table from.</remarks>
    public static class PVExclusionZone
    {
        public const string TableName = "PV.ExclusionZone";

        public const string ColumnId = "Id";

        /// <summary>The id column named with its table.</summary>
        public const string ColumnIdRef = TableName + "." + ColumnId;

        public const string ColumnDomainId = "DomainId";

        public const string ColumnExclusionCauseId = "ExclusionCauseId";

        public const string ColumnMapObjectId = "MapObjectId";

        public const string ColumnFarmId = "FarmId";

        public const string ColumnSPEKindId = "SPEKindId";

        /// <summary>Distance of the zone around its object (nullable).</summary>
        public const string ColumnDistance = "Distance";
    }
}
