/*
 * Builds a parameterised SQL query over secondary objects whose root and map object tables depend
 * on the rights level. The Level setter picks the physical tables, and the FROM clause aliases
 * them as SecondaryObject and MapObject, so joins, WHERE conditions and NeedTable checks refer to
 * the aliases and work at either level. Build writes SELECT, FROM, WHERE and ORDER BY in turn into
 * one QueryBuilderHelper buffer and stores each piece. Rectangle filters add numbered parameters
 * to Params while the WHERE clause is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Secondary
{
    using Microsoft.Data.SqlClient;

    public class SecondaryObjectQueryBuilder
    {
        readonly QueryBuilderHelper _impl;

        /// <summary>
        /// Physical table names for the current level, aliased SecondaryObject and MapObject in the
        /// FROM clause.
        /// </summary>
        string _rootTable;
        string _mapObjectTable;
        RightLinkLevel _level;

        public QueryBuilderParamsHandling ParamsHandling { get { return _impl.ParamsHandling; } set { _impl.ParamsHandling = value; } }
        public RightLinkLevel Level
        {
            get { return _level; }
            set
            {
                // Returns early when the level is unchanged, so the table names are only rewritten
                // on an actual switch.
                if (_level == value)
                {
                    return;
                }
                _level = value;
                switch (_level)
                {
                    case RightLinkLevel.FarmGroup:
                        _rootTable = "PV.SecondaryObject";
                        _mapObjectTable = "PV.MapObject";
                        break;
                    case RightLinkLevel.Sheet:
                        _rootTable = "PV.SecondaryObjectDomain";
                        _mapObjectTable = "PV.MapObjectSecondaryDomain";
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        public IList<Guid> Ids { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public Guid? SheetId { get; set; }
        public List<Rectangle2d> Intersecting { get; set; }
        public List<Rectangle2d> NotIntersecting { get; set; }
        public List<Guid> AssociatedCauses { get; set; }
        public int MaxRecord { get; set; }
        public System.Guid? MinId { get; set; }
        public System.Guid? MinMapObjectId { get; set; }
        public bool Distinct { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }
        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        public string Query { get { return Select + From + Where + OrderBy; } }
        public List<SqlParameter> Params { get { return _impl.Params; } }
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }

        public SecondaryObjectQueryBuilder()
        {
            // The setter touches only the level and table fields, so it can run before _impl
            // exists.
            Level = RightLinkLevel.FarmGroup;
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();

            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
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
            // Root table under the alias SecondaryObject; at Sheet level this is
            // PV.SecondaryObjectDomain.
            _impl.FromClause(_rootTable, "SecondaryObject");

            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "SecondaryObject", "MapObjectId", _mapObjectTable, "Id", "MapObject");
                if (NeedSpatialReferenceSystemJoin)
                {
                    // Joined from the MapObject alias at depth 2, with the domain id argument from
                    // SqlQueryService.GetLanlavikDomainId().
                    _impl.InnerJoin(2, "MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(2, "MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }

            if (NeedFarmGroupJoin)
            {
                // At Sheet level the farm group is joined through a fixed ON condition that uses
                // no farm group id from the root row; at FarmGroup level it is joined on
                // SecondaryObject.FarmGroupId. Both are left outer joins, so neither removes
                // secondary objects.
                if (Level == RightLinkLevel.Sheet)
                {
                    _impl.AppendIndent(_impl.Indent + 1);
                    _impl.AppendLine("LEFT OUTER JOIN PV.FarmGroup ON (SecondaryObject.DomainId IS NULL AND PV.FarmGroup.Id IS NULL)");
                }
                else
                {
                    _impl.LeftOuterJoin(1, "SecondaryObject", "FarmGroupId", "PV.FarmGroup", "Id");
                }
            }
        }
        private void BuildWhere()
        {
            _impl.WhereClause("SecondaryObject");
            _impl.WhereCondition("SecondaryObject", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("SecondaryObject", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            // Condition on the MapObject alias, which NeedMapObjectJoin adds whenever SheetId is
            // set.
            _impl.WhereCondition("MapObject", "SheetId", SheetId);
            _impl.WhereCondition("SecondaryObject", "Id", Ids, false);
            // FarmGroupIds are ignored at Sheet level.
            if (Level == RightLinkLevel.FarmGroup)
            {
                _impl.WhereCondition("SecondaryObject", "FarmGroupId", FarmGroupIds, false);
            }

            _impl.WhereCondition("SecondaryObject", "MapObjectId", MapObjectIds, false);
            // Filters on the exclusion cause linked to the business kind;
            // NeedObjectBusinessKindJoin includes AssociatedCauses != null, so the table is joined
            // whenever this list is set.
            _impl.WhereCondition("PV.ObjectBusinessKind", "AssociatedExclusionCauseId", AssociatedCauses, false);

            // One counter across both rectangle loops gives every rectangle its own parameter
            // index; two intersecting and one non-intersecting rectangle use indexes 0, 1 and 2.
            int bboxParamIndex = 0;
            if (Intersecting != null && Intersecting.Any())
            {
                _impl.AppendIndent(1);
                _impl.AppendLine("AND (");
                // Intersecting rectangles are combined with OR, so a map object passes if it meets
                // any of them.
                for (int i = 0; i < Intersecting.Count; i++)
                {
                    _impl.AppendIndent(2);
                    if (i != 0)
                    {
                        _impl.Append("OR ");
                    }
                    _impl.AppendLine("({0})", MapObjectQueryHelper.GetSqlWhereIsIntersecting("MapObject", bboxParamIndex));
                    // The rectangle's parameters are added straight to the helper's list with the
                    // same index used in the SQL text.
                    _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(Intersecting[i], bboxParamIndex));
                    ++bboxParamIndex;
                }
                _impl.AppendIndent(1);
                _impl.AppendLine(")");
            }
            if (NotIntersecting != null && NotIntersecting.Any())
            {
                _impl.AppendIndent(1);
                _impl.AppendLine("AND (");
                // Non-intersecting rectangles are combined with AND, so a map object must avoid
                // every one of them.
                for (int i = 0; i < NotIntersecting.Count; i++)
                {
                    _impl.AppendIndent(2);
                    if (i != 0)
                    {
                        _impl.Append("AND ");
                    }
                    _impl.AppendLine("({0})", MapObjectQueryHelper.GetSqlWhereIsNotIntersecting("MapObject", bboxParamIndex));
                    _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(NotIntersecting[i], bboxParamIndex));
                    ++bboxParamIndex;
                }
                _impl.AppendIndent(1);
                _impl.AppendLine(")");
            }
        }
        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        private bool NeedTable(string tableName)
        {
            // Sort fields count too, so an ORDER BY on a joined table's column pulls in that join.
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        bool NeedMapObjectJoin 
        {
            get 
            {
                // A non-null but empty rectangle list still forces the map object join, although
                // BuildWhere adds no rectangle condition for it.
                return (SheetId != null) || (Intersecting != null) || (NotIntersecting != null) || NeedTable("MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin;
            }
        }
        bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind") || AssociatedCauses != null; } }
        bool NeedSpatialReferenceSystemJoin { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        bool NeedFarmGroupJoin { get { return (NeedTable("PV.FarmGroup")); } }
    }
}
