/*
 * Builds a Transact-SQL select over PV.Zdh from the public filter properties, the requested Fields
 * and the TableHints. Build resets the shared QueryBuilderHelper and writes the select, from and
 * where clauses in turn into its one string builder. It saves each clause in Select, From and
 * Where and clears the builder between them, and Query concatenates the three. Joins are added
 * only when a field, a table hint or a filter property needs the joined table, so the where
 * conditions on PV.Farm and PV.MapObject rely on BuildFrom having added those joins. Parameters
 * collected while building are read through Params or CopyParams.
 */
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.ZDH
{
    public class ZDHQueryBuilder
    {
        /// <summary>
        /// Holds the string builder and parameter list that every clause builder writes to; Reset
        /// runs at the start of each Build before any clause is written.
        /// </summary>
        private readonly QueryBuilderHelper _impl = new QueryBuilderHelper();

        public QueryBuilderParamsHandling ParamsHandling
        {
            get { return _impl.ParamsHandling; }
            set { _impl.ParamsHandling = value; }
        }

        /// <summary>Ids to filter</summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>Negates the FarmGroup filter</summary>
        public bool FarmGroupNull { get; set; } = false;

        public QueriedExpressionCollection Fields { get; private set; } = new QueriedExpressionCollection();

        public TableHintCollection TableHints { get; private set; } = new TableHintCollection();

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        /// <summary>HarvestYearIds to filter</summary>
        public IList<Guid> HarvestYearIds { get; set; }

        /// <summary>Farm to filter</summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>FarmGroups to filter</summary>
        public IList<Guid> FarmGroupIds { get; set; }

        /// <summary>MapObjectIds to filter</summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary> Sheet id </summary>
        public Guid? SheetId { get; set; }

        /// <summary>MaxRecord</summary>
        public int MaxRecord { get; set; } = -1;

        /// <summary>Minimum Id (paging)</summary>
        public Guid? MinId { get; set; } = null;

        /// <summary>Minimum MapObjectId (paging)</summary>
        public Guid? MinMapObjectId { get; set; } = null;

        /// <summary>DBMS distinct keyword</summary>
        public bool Distinct { get; set; } = false;

        /// <summary>
        /// Besides repeating the initializer defaults, this sets the helper's KeywordsPrefix to an
        /// empty string.
        /// </summary>
        public ZDHQueryBuilder()
        {
            TableHints = new TableHintCollection();
            Fields = new QueriedExpressionCollection();
            KeywordsPrefix = string.Empty;
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        public string Select { get; private set; }
        public string From { get; private set; } /* aka 'from clause' */
        public string Where { get; private set; } /* aka 'where clause' */

        /// <returns>The generated Transact SQL query (select)</returns>
        public string Query => Select + From + Where;

        public List<Microsoft.Data.SqlClient.SqlParameter> Params => _impl.Params;
        public void CopyParams(IList dst) => _impl.CopyParams(dst);

        /// <summary>
        /// Call this after setting the filters, Fields and TableHints. Select, From, Where and
        /// Query stay null before the first call and reflect only the state at the last call.
        /// </summary>
        public void Build()
        {
            _impl.Reset();

            BuildSelect();
            Select = _impl.Sb.ToString();

            // All clauses share one string builder, so clearing here keeps the select text out of
            // From.
            _impl.Sb.Clear();
            BuildFrom();
            From = _impl.Sb.ToString();

            _impl.Sb.Clear();
            BuildWhere();
            Where = _impl.Sb.ToString();

            _impl.Sb.Clear();
        }

        private void BuildSelect() => _impl.SelectClause(Fields, MaxRecord, Distinct);

        private void BuildFrom()
        {
            _impl.FromClause("PV.Zdh", TableHints);
            if (NeedFarmJoin) _impl.InnerJoin(1, "PV.Zdh", "FarmId", "PV.Farm", "FarmId", TableHints);
            // PV.Third is matched on the same FarmId column as PV.Farm, against its Id.
            if(NeedThirdJoin)  _impl.InnerJoin(1, "PV.Zdh", "FarmId", "PV.Third", "Id", TableHints);
            // The spatial reference and business kind joins hang off PV.MapObject, and
            // NeedMapObjectJoin includes both, so they are never asked for without their parent
            // join.
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "PV.Zdh", "MapObjectId", "PV.MapObject", "Id", TableHints);
                if (NeedSpatialReferenceSystem) _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin) _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
            }
            if (NeedZdhDensityJoin) _impl.InnerJoin(1, "PV.Zdh", "ZDHDensityId", "PV_System.ZDHDensity", "Id", null, SqlQueryService.GetLanlavikDomainId());
            if (NeedZdhDensityAspectJoin) _impl.InnerJoin(1, "PV.Zdh", "ZDHDensityId", "PV.ZDHDensity_Aspect", "ZDHDensityId");
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.Zdh");
            // Both paging keys use strict greater-than, so a page starts after the last key of the
            // previous one.
            _impl.WhereCondition("PV.Zdh", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.Zdh", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.Zdh", "Id", Ids, nullReturn: false);
            // FarmGroupNull is passed as the null-return flag, so setting it also keeps the rows
            // whose farm group is NULL.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, FarmGroupNull);
            _impl.WhereCondition("PV.Zdh", "FarmId", FarmIds, nullReturn: false);
            _impl.WhereCondition("PV.Zdh", "HarvestYearId", HarvestYearIds, nullReturn: false);
            _impl.WhereCondition("PV.Zdh", "MapObjectId", MapObjectIds, nullReturn: false);
            // The sheet condition is on PV.MapObject, which is why a non-null SheetId forces the
            // map object join.
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
        }

        /// <summary>
        /// A table counts as needed when a selected field uses it or a table hint names it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName) || TableHints.Get(tableName) != null;
        }

        private bool NeedMapObjectJoin => NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin;

        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");

        private bool NeedSpatialReferenceSystem => NeedTable("PV_System.SpatialReferenceSystem");

        /// <summary>
        /// The farm group condition is on PV.Farm, so a farm group list forces this join even when
        /// no field uses the table.
        /// </summary>
        private bool NeedFarmJoin => NeedTable("PV.Farm") || FarmGroupIds != null;

        private bool NeedThirdJoin => NeedTable("PV.Third");

        private bool NeedZdhDensityJoin => NeedTable("PV_System.ZDHDensity");

        private bool NeedZdhDensityAspectJoin => NeedTable("PV.ZDHDensity_Aspect");
    }
}
