/*
 * Builds a parameterised SQL query over PV.Sna from optional id filters, requested fields, sort
 * fields and bounding rectangles. Callers fill the properties, call Build and read Query and
 * Params. Build writes SELECT, FROM, WHERE and ORDER BY one after another into the buffer of a
 * single QueryBuilderHelper, storing and clearing each piece. Joined tables are added only when
 * Fields, SortingFields or a filter refers to them.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Map.SNA
{
    public class SnaQueryBuilder
    {
        private readonly QueryBuilderHelper _impl;
        public QueryBuilderParamsHandling ParamsHandling
        {
            get { return _impl.ParamsHandling; }
            set { _impl.ParamsHandling = value; }
        }
        public IList<Guid> Ids { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> HarvestYearIds { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public Guid? SheetId { get; set; }
        /// <summary>
        /// Fields feed the SELECT list and SortingFields the ORDER BY; NeedTable scans both to
        /// decide which joins to add.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }
        public int MaxRecord { get; set; }
        public Guid? MinId { get; set; }
        public Guid? MinMapObjectId { get; set; }
        public IList<Rectangle2d> GeometryBoundings { get; set; }
        public bool Distinct { get; set; }

        public SnaQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            KeywordsPrefix = string.Empty;
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>
        /// Built on each read from the pieces stored by the last Build, in clause order.
        /// </summary>
        public string Query { get { return Select + From + Where + OrderBy; } }
        public List<SqlParameter> Params { get { return _impl.Params; } }
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }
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
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }
        private void BuildFrom()
        {
            _impl.FromClause("PV.Sna");
            // The spatial reference system and object business kind joins hang off PV.MapObject at
            // depth 2, so they are only reachable inside this block.
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "PV.Sna", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(2);
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }
            if (NeedFarmJoin)
            {
                // PV.Farm and PV.Third are both inner-joined on PV.Sna.FarmId, so rows with no
                // matching farm or third are dropped when either join is present.
                _impl.InnerJoin(1, "PV.Sna", "FarmId", "PV.Farm", "FarmId");
            }
            if (NeedThirdJoin)
            {
                _impl.InnerJoin(1, "PV.Sna", "FarmId", "PV.Third", "Id");
            }
            if (NeedSnaCategoryJoin)
            {
                // Hand-written join text; the domain id is placed into the SQL through the {0}
                // placeholder instead of being added to Params.
                _impl.AppendIndent(1);
                _impl.Append("INNER JOIN PV_System.SNACategory ON (");
                // The category table is joined on the Lanlavik domain id as well as the category
                // id.
                _impl.Append("PV_System.SNACategory.DomainId = {0} ", SqlQueryService.GetLanlavikDomainId());
                _impl.AppendLine("AND PV.Sna.SNACategoryId = PV_System.SNACategory.Id)");
            }
        }
        private void BuildWhere()
        {
            _impl.WhereClause("PV.Sna");
            _impl.WhereCondition("PV.Sna", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.Sna", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.Sna", "Id", Ids, false);
            _impl.WhereCondition("PV.Sna", "FarmId", FarmIds, false);
            // Filters on PV.MapObject.SheetId, which NeedMapObjectJoin joins whenever SheetId is
            // set; the FarmGroupId condition likewise relies on NeedFarmJoin.
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, false);
            _impl.WhereCondition("PV.Sna", "HarvestYearId", HarvestYearIds, false);
            _impl.WhereCondition("PV.Sna", "MapObjectId", MapObjectIds, false);
            if (GeometryBoundings != null)
            {
                // Keeps a row when its map object's extent overlaps any rectangle in
                // @BoundingBoxes, treating Value1/Value2 as minimum X/Y and Value3/Value4 as
                // maximum X/Y. Example: an object spanning X 10..20 against a box spanning X
                // 15..30 fails both Xmax < 15 and Xmin > 30, so it overlaps on X. The subquery
                // joins PV.MapObject itself, so no outer map object join is needed.
                _impl.Append("\r\n   AND PV.Sna.MapObjectId IN (\r\n      SELECT S.MapObjectId \r\n      FROM PV.Sna S\r\n         INNER JOIN PV.MapObject MO ON S.DomainId = MO.DomainId AND S.MapObjectId = MO.Id\r\n            INNER JOIN @BoundingBoxes BB ON (NOT ((MO.Xmax < BB.Value1) OR (MO.Xmin > BB.Value3) OR (MO.Ymin > BB.Value4) OR (MO.Ymax < BB.Value2)))\r\n      WHERE S.DomainId = @DomainId)\r\n");
                // A non-null but empty list still adds the subquery and the parameter; with no
                // rows in the list the IN subquery matches nothing.
                Params.Add(SqlQueryService.CreateNListParameter("@BoundingBoxes", GeometryBoundings));
            }
        }
        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        private bool NeedTable(string tableName)
        {
            // Sort fields count too, so ordering by a column of a joined table also brings in that
            // join.
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        bool NeedMapObjectJoin { get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin; } }
        bool NeedSpatialReferenceSystemJoin { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        bool NeedFarmJoin { get { return NeedTable("PV.Farm") || FarmGroupIds != null; } }
        bool NeedThirdJoin { get { return NeedTable("PV.Third"); } }
        bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind"); } }
        bool NeedSnaCategoryJoin { get { return NeedTable("PV_System.SNACategory"); } }
    }
}
