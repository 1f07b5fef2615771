/*
 * Builds a SQL query over PV.ExclusionCause from the fields the caller asks for, the sort fields
 * and a set of filter properties. The caller fills Fields, SortingFields and the filters, calls
 * Build, then reads Query and Params or CopyParams. Build writes each clause in turn into the
 * shared QueryBuilderHelper's StringBuilder and stores each clause in its own property. Parameters
 * pile up in the helper's list across all clauses. A related table is joined only when a selected
 * or sorted expression uses it, or when a filter's WHERE condition refers to its columns.
 */
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class ExclusionCauseQueryBuilder
    {
        /// <summary>
        /// Holds the one StringBuilder and the one parameter list that every Build* method writes
        /// into. Params and CopyParams expose that same list.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        public IList<Guid> Ids { get; set; }

        public Guid? SheetId { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }

        public QueriedExpressionCollection SortingFields { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        #region Filter fields

        public IList<Guid> FarmGroupIds { get; set; }

        public IList<Guid> MapObjectIds { get; set; }

        public IList<string> SourceIds { get; set; }

        public IList<Guid> ObjectBusinessKindIds { get; set; }

        /// <summary>
        /// Passed to the FarmGroupIds condition together with the list, so the helper can also
        /// match rows whose FarmGroupId is NULL.
        /// </summary>
        public bool FarmGroupNull { get; set; }

        public Rectangle2d? GeometryBounding { get; set; }
        #endregion

        /// <summary>
        /// The constructor sets this to -1. SelectClause decides what a given value does to the
        /// SELECT text.
        /// </summary>
        public int MaxRecord { get; set; }

        public Guid? MinId { get; set; }

        public Guid? MinMapObjectId { get; set; }

        /// <summary>
        /// Get/Set distinct 
        /// </summary>
        public bool Distinct { get; set; }

        public ExclusionCauseQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            KeywordsPrefix = string.Empty;
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        #region Results
        public string Select { get; private set; }

        public string From { get; private set; }

        public string Where { get; private set; }

        public string OrderBy { get; private set; }

        public string Query
        {
            // Holds the text of the last Build only. Before any Build, all four parts are null,
            // and C# string concatenation turns that into an empty string.
            get { return Select + From + Where + OrderBy; }
        }

        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }
        #endregion Results

        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }

        /// <summary>
        /// build query
        /// </summary>
        public void Build()
        {
            // Build captures each clause from the shared StringBuilder and then clears it, so the
            // next clause starts from empty text. Leaving out a Clear would copy the earlier
            // clause text into the later property and duplicate it in Query.
            _impl.Reset();

            BuildSelect();
            Select = _impl.Sb.ToString();
            _impl.Sb.Clear(); //reset text

            BuildFrom();
            From = _impl.Sb.ToString();
            _impl.Sb.Clear(); //reset text


            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear(); //reset text

            BuildOrderBy();
            OrderBy = _impl.Sb.ToString();
            _impl.Sb.Clear(); //reset text
        }

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }

        /// <summary>
        /// Check il est nécessaire de joindre la table dbo.Table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool NeedTable(string tableName)
        {
            // Checks only the selected and sorted expressions. The Need* properties add the cases
            // where a filter needs the table.
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        /// <summary>
        /// Check if PV.MapObject table is required
        /// </summary>
        private bool NeedMapObjectJoin
        {
            get
            {
                // PV.MapObject must be joined whenever a join hangs off it (spatial reference
                // system, business kind). It is also needed whenever a WHERE condition names its
                // columns: SheetId, GeometryBounding and ObjectBusinessKindIds all filter on
                // PV.MapObject.
                return NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin ||
                    NeedObjectBusinessKindJoin || SheetId != null || GeometryBounding != null || ObjectBusinessKindIds != null;
            }
        }

        /// <summary>
        /// Check if PV.ObjectBusinessKind table is required
        /// </summary>
        private bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable("PV.ObjectBusinessKind"); }
        }

        /// <summary>
        /// Check if PV_System.SpatialReferenceSystem table is required
        /// </summary>
        private bool NeedSpatialReferenceSystemJoin
        {
            get { return NeedTable("PV_System.SpatialReferenceSystem"); }
        }

        /// <summary>
        /// Check if PV.FarmGroup table is required
        /// </summary>
        private bool NeedFarmGroupJoin
        {
            // Depends on fields only, because the FarmGroupIds filter uses
            // PV.ExclusionCause.FarmGroupId directly and needs no join.
            get { return NeedTable("PV.FarmGroup"); }
        }

        private void BuildFrom()
        {
            _impl.FromClause("PV.ExclusionCause");

            if (NeedMapObjectJoin)
            {
                // The first argument is 1 for joins made from PV.ExclusionCause and 2 for the
                // joins that start from PV.MapObject below.
                _impl.InnerJoin(1, "PV.ExclusionCause", "MapObjectId", "PV.MapObject", "Id");

                if(NeedSpatialReferenceSystemJoin)
                    _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin)
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
            }
            if (NeedFarmGroupJoin)
            {
                // A left outer join keeps exclusion causes whose FarmGroupId matches no
                // PV.FarmGroup row. An inner join would drop those rows.
                _impl.LeftOuterJoin(1, "PV.ExclusionCause", "FarmGroupId", "PV.FarmGroup", "Id");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExclusionCause");

            // This condition names PV.MapObject. That table is present because NeedMapObjectJoin
            // is true whenever SheetId is non-null.
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.ExclusionCause", "FarmGroupId", FarmGroupIds, FarmGroupNull);
            _impl.WhereCondition("PV.ExclusionCause", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.ExclusionCause", "MapObjectId", MapObjectIds);
            _impl.WhereCondition("PV.ExclusionCause", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");

            _impl.WhereCondition("PV.ExclusionCause", "Id", Ids);
            _impl.WhereCondition("PV.ExclusionCause", "SourceId", SourceIds);
            // Also names PV.MapObject, which NeedMapObjectJoin adds whenever ObjectBusinessKindIds
            // is non-null.
            _impl.WhereCondition("PV.MapObject", "ObjectBusinessKindId", ObjectBusinessKindIds);

            // The intersection test is written as raw text against PV.MapObject. Its rectangle
            // parameters go straight into the shared parameter list, and the non-null bounding
            // already forced the MapObject join.
            if(GeometryBounding != null)
            {
                _impl.AppendIndent(1);
                _impl.Append("AND {0}\n", PV.Common.Map.MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject"));
                _impl.Params.AddRange(PV.Common.Map.MapObjectQueryHelper.GetRectangleParameters(GeometryBounding.Value));
            }
        }

        private void BuildOrderBy()
        {
            // With no sort fields, OrderBy stays an empty string and Query ends with the WHERE
            // clause.
            if (SortingFields.Count == 0)
                return;
            _impl.Sb.Append(KeywordsPrefix);
            _impl.Sb.AppendLine("ORDER BY ");
            // The expressions are joined one per line, each indented by four spaces. For two
            // sorting fields A and B this gives the prefix, then "ORDER BY ", then a line with "
            // A," and a line with "    B".
            _impl.Sb.AppendLine(string.Join(",\n", SortingFields.Select(item => "    " + item.Expression)));
        }
    }
}
