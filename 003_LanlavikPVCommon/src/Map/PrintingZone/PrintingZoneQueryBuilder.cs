namespace Lanlavik.PV.Common.Map.PrintingZone
{
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Location;
    using Lanlavik.PV.Common.Map.MapObject;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Help to build require SQL
    /// </summary>
    public class PrintingZoneQueryBuilder
    {
        /// <summary>
        /// All clause building, parameter collection and the SQL text buffer are delegated to this
        /// helper; the builder only decides which clauses and joins are needed.
        /// </summary>
        private readonly Lanlavik.PV.Common.QueryBuilderHelper _impl;

        /// <summary>
        /// Filter by PrintingZi IDs
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// Filter on referenced farm(s) by primary key
        /// </summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>
        /// Filter on referenced farm(s) through group of farms by primary key
        /// </summary>
        public IList<Guid> FarmGroupIds { get; set; }

        /// <summary>
        /// Filter by map object ids.
        /// </summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary>
        /// Filtering on sheet ids reads a column of the map object table, so a non-null list forces
        /// the map object join even when no map object field is selected.
        /// </summary>
        public IList<Guid> SheetIds { get; set; }

        /// <summary>
        /// Expected (read) expression fields
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Expression actually used in the order by statement
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; }

        /// <summary>
        /// The prefix of the column used for the query. 
        /// Generally created to avoid ambiguity columns.
        /// </summary>
        public string KeywordsPrefix { get { return _impl.KeywordsPrefix; } set { _impl.KeywordsPrefix = value; } }

        /// <summary>
        /// Maximum record to be returned
        /// </summary>
        public int MaxRecord { get; set; }

        /// <summary>
        /// Get recorded with ID greater than (>)
        /// </summary>
        public Guid? MinId { get; set; }

        /// <summary>
        /// Compared with "&gt;" against the printing zone's MapObjectId column, independently of
        /// MinId; both may be set at once.
        /// </summary>
        public Guid? MinMapObjectId { get; set; }

        /// <summary>
        /// The output 'face' fields.
        /// </summary>
        public string Select { get; private set; }

        /// <summary>
        /// The small main tables's query.
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// The filters applied on the main table's dataset.
        /// </summary>
        public string Where { get; private set; }

        /// <summary>
        /// The dataset sorting operation.
        /// </summary>
        public string OrderBy { get; private set; }

        /// <summary>
        /// The is the entire content for query.
        /// </summary>
        public string Query
        {
            get
            {
                // Only meaningful after Build(); before that every part is null and the
                // concatenation yields an empty string.
                return (Select + From + Where + OrderBy);
            }
        }

        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }

        public PrintingZoneQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            KeywordsPrefix = string.Empty;
            // -1 is passed to the select clause as the "no limit" value; any other value is handed
            // over as the record cap.
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;

            SheetIds = null;
        }

        /// <summary>
        /// Copy all the params values to the destination collection
        /// </summary>
        /// <param name="dst"></param>
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }


        #region -> Building query methods <-
        /// <summary>
        /// The helper's single buffer is reused for each clause: it must be read and cleared
        /// between steps, otherwise each part would also contain the text of the previous ones.
        /// Reset comes first so a second Build does not keep parameters or text from the previous
        /// call.
        /// </summary>
        public void Build()
        {
            _impl.Reset();
            BuildSelect();
            Select = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFrom();
            From = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildOrderBy();
            OrderBy = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord);
        }

        private void BuildFrom()
        {
            // Joins below are emitted in dependency order: a level 2 join references the map
            // object table, so it must follow the level 1 join that introduces it.
            _impl.FromClause(PrintingZone.MainTableName);

            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, PrintingZone.MainTableName, "MapObjectId", MapObject.MainTableName, "Id");
                // Only reachable inside the map object join, because the spatial reference system
                // is reached through the map object row.
                if (NeedSpatialReferenceSystemJoin)
                    _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin)
                    _impl.InnerJoin(2, MapObject.MainTableName, "ObjectBusinessKindId", ObjectBusinessKind.MainTableName, "Id");
            }
            
            if (NeedFarmJoin)
                _impl.InnerJoin(1, PrintingZone.MainTableName, "FarmId", Common.Farm.Farm.MainTableName, "FarmId");

            if (NeedThirdJoin)
                _impl.InnerJoin(1, PrintingZone.MainTableName, "FarmId", Common.Third.Third.MainTableName, "Id");

            // The predefined format table is addressed by namespace plus table name, and this
            // exact string must match the name used in NeedMapPredefinedPrintingFormat and in the
            // field expressions.
            if (NeedMapPredefinedPrintingFormat)
                _impl.InnerJoin(1, PrintingZone.MainTableName, "PrintingFormat", Common.MapPredefinedPrintingFormatTableInfos.NamespaceName + "." + Common.MapPredefinedPrintingFormatTableInfos.MainTableName, 
                    "Id", domainId: SqlQueryService.GetLanlavikDomainId());
        }

        private void BuildWhere()
        {
            _impl.WhereClause(PrintingZone.MainTableName);
            // Null filters are expected to add nothing, so each condition below is optional and
            // the order only affects the text, not the result.
            _impl.WhereCondition(PrintingZone.MainTableName, "Id", MinId, Lanlavik.PV.Common.QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition(PrintingZone.MainTableName, "MapObjectId", MinMapObjectId, Lanlavik.PV.Common.QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            // References the map object table; this only compiles into valid SQL because
            // NeedMapObjectJoin is true whenever SheetIds is non-null.
            _impl.WhereCondition(MapObject.MainTableName, "SheetId", SheetIds);
            _impl.WhereCondition(PrintingZone.MainTableName, "Id", Ids);
            _impl.WhereCondition(PrintingZone.MainTableName, "FarmId", FarmIds);
            // References the farm table; NeedFarmJoin turns true whenever FarmGroupIds is non-null
            // so the alias exists.
            _impl.WhereCondition(Common.Farm.Farm.MainTableName, "FarmGroupId", FarmGroupIds);
            _impl.WhereCondition(PrintingZone.MainTableName, "MapObjectId", MapObjectIds);
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }
        #endregion -> Building query methods <-


        #region -> need table methods <-
        /// <summary>
        /// Unlike the location builders, sorting fields count too, so ordering by a joined column
        /// also adds its join.
        /// </summary>
        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        bool NeedMapObjectJoin
        {
            get 
            {
                // Child joins imply this join, since they are emitted only inside it.
                return NeedTable(MapObject.MainTableName) 
                    || NeedSpatialReferenceSystemJoin
                    || NeedObjectBusinessKindJoin
                    || SheetIds != null;
            }
        }
        bool NeedSpatialReferenceSystemJoin
        {
            get
            {
                return NeedTable(PVSystem.SpatialReferenceSystem.MainTableName);
            }
        }

        bool NeedMapPredefinedPrintingFormat
        {
            get
            {
                return NeedTable(Common.MapPredefinedPrintingFormatTableInfos.NamespaceName + "." + Common.MapPredefinedPrintingFormatTableInfos.MainTableName);
            }
        }
        bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable(ObjectBusinessKind.MainTableName); }
        }
        
        bool NeedFarmJoin
        {
            get { return NeedTable(Common.Farm.Farm.MainTableName) || FarmGroupIds != null; }
        }
        
        bool NeedThirdJoin
        {
            get { return NeedTable(Common.Third.Third.MainTableName); }
        }

        #endregion -> need table methods <-
    }
}
