/*
 * Builds a parameterised SQL query over PV.Sie from optional id filters and a list of requested
 * fields. Callers fill the filter properties and Fields, call Build, then read Query and Params;
 * SieFilterHelper.SetFilter fills the filters from an SIEFilter. Build writes the SELECT, FROM and
 * WHERE text in turn into the buffer of one QueryBuilderHelper, storing and clearing each piece. A
 * join is added only when a requested field or a filter needs its table, and the filters that read
 * PV.Farm and PV.MapObject also turn on those joins.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Map.SIE
{
    public class SIEQueryBuilder
    {
        /// <summary>
        /// The helper owns the string buffer, the parameter list, the parameter handling mode and
        /// the keyword prefix; several public properties only forward to it.
        /// </summary>
        private readonly QueryBuilderHelper _impl;
        public IList<System.Guid> Ids { get; set; }
        public IList<System.Guid> FarmGroupIds { get; set; }
        public IList<System.Guid> MapObjectIds { get; set; }
        public IList<System.Guid> HarvestYearIds { get; set; }
        public IList<System.Guid> FarmIds { get; set; }
        public IList<System.Guid> IsletIds { get; set; }
        public IList<int> SIEKindIds { get; set; }
		public IList<int> IAEKindIds { get; set; }
        public QueryBuilderParamsHandling ParamsHandling
        {
            get { return _impl.ParamsHandling; }
            set { _impl.ParamsHandling = value; }
        }
		public System.Guid? SheetId { get; set; }
        public int MaxRecord { get; set; }
        public System.Guid? MinId { get; set; }
        public System.Guid? MinMapObjectId { get; set; }
        public bool Distinct { get; set; }
        public QueriedExpressionCollection Fields { get; private set; }
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }
        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        /// <summary>
        /// Concatenated on each read from the pieces stored by the last Build, so it is stale after
        /// any property change until Build runs again; before the first Build all three pieces are
        /// null and the result is an empty string.
        /// </summary>
        public string Query { get { return Select + From + Where; } }
        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }
        public SIEQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            
            // -1 is the value handed to SelectClause when no caller sets MaxRecord.
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }
        /// <summary>
        /// Each clause is written into the shared buffer, copied out and the buffer cleared, so
        /// Select, From and Where each hold only their own text.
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
        }
        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }
        private void BuildFrom()
        {
            // Root table; every join below hangs off PV.Sie at depth 1 except the two that hang
            // off PV.MapObject at depth 2.
            _impl.FromClause("PV.Sie");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(1, "PV.Sie", "FarmId", "PV.Farm", "FarmId");
            }

            if (NeedThirdJoin)
            {
                _impl.InnerJoin(1, "PV.Sie", "FarmId", "PV.Third", "Id");
            }
            
            if (NeedIsletJoin)
            {
                // Left outer, so SIE rows without a matching islet stay in the result with null
                // islet columns.
                _impl.LeftOuterJoin(1, "PV.Sie", "IsletId", "PV.Islet", "Id");
            }
            
            if (NeedSieKindJoin)
            {
                // The kind tables take the extra domain id argument from
                // SqlQueryService.GetLanlavikDomainId(); SIEKind is an inner join, so rows whose
                // kind has no match are dropped, while IAEKind is left outer and keeps them.
                _impl.InnerJoin(1, "PV.Sie", "SIEKindId", "PV_System.SIEKind", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }
			
			if (NeedIAEKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Sie", "IAEKindId", "PV_System.IAEKind", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }
            // The spatial reference system and object business kind joins are built on
            // PV.MapObject, so NeedMapObjectJoin is true whenever either of them is needed.
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "PV.Sie", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(2);
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }
        }
        private void BuildWhere()
        {
            _impl.WhereClause("PV.Sie"); 
            // Strict greater-than comparisons on Id and MapObjectId, so passing the last id
            // already read selects only rows after it.
            _impl.WhereCondition("PV.Sie", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.Sie", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            // The list filters are passed to the helper whether set or null; what a null list
            // produces is decided inside QueryBuilderHelper.
            _impl.WhereCondition("PV.Sie", "Id", Ids, false);
            // Reads PV.Farm, which is why NeedFarmJoin also checks FarmGroupIds.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, false);
            _impl.WhereCondition("PV.Sie", "MapObjectId", MapObjectIds, false);            
            _impl.WhereCondition("PV.Sie", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.Sie", "HarvestYearId", HarvestYearIds, false);
            _impl.WhereCondition("PV.Sie", "IsletId", IsletIds, false);     
			_impl.WhereCondition("PV.Sie", "SIEKindId", SIEKindIds, false);
			_impl.WhereCondition("PV.Sie", "IAEKindId", IAEKindIds, false);
        }

        /// <summary>
        /// A table counts as needed when any queried expression in Fields uses it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }
        
        /// <summary>
        /// Example: Fields use only PV.Sie columns but FarmGroupIds holds one id; this is true,
        /// PV.Farm is inner-joined and the FarmGroupId condition can refer to it.
        /// </summary>
        bool NeedFarmJoin { get { return NeedTable("PV.Farm") || FarmGroupIds != null; } }
        bool NeedThirdJoin { get { return NeedTable("PV.Third"); } }
        bool NeedIsletJoin { get { return NeedTable("PV.Islet"); } }
        bool NeedSieKindJoin { get { return NeedTable("PV_System.SIEKind"); } }
		bool NeedIAEKindJoin { get { return NeedTable("PV_System.IAEKind"); } }
        /// <summary>
        /// SheetId filters on PV.MapObject.SheetId, so setting it alone forces the map object join.
        /// </summary>
        bool NeedMapObjectJoin { get { return SheetId != null || NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin; } }
        bool NeedSpatialReferenceSystemJoin { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind"); } }
    }

    public static class SieFilterHelper
    {
        /// <summary>
        /// Clears every list filter first so a reused builder keeps none from an earlier call;
        /// SheetId comes from the argument and is set before the null-filter check, so it applies
        /// even when filter is null. Fields, MaxRecord, MinId and Distinct are left untouched.
        /// </summary>
        public static void SetFilter(SIEQueryBuilder qb, SIEFilter filter, System.Guid? sheetId = null)
        {
            qb.FarmIds = null;
            qb.FarmGroupIds = null;
            qb.HarvestYearIds = null;
            qb.Ids = null;
            qb.MapObjectIds = null;
            qb.IsletIds = null;
            qb.SIEKindIds = null;
			qb.IAEKindIds = null;

            if (!sheetId.IsNullOrEmpty())
            {
                qb.SheetId = sheetId.Value;
            }
            else
            {
                qb.SheetId = null;
            }

            if (filter == null)
            {
                return;
            }

            // An empty map-object list leaves MapObjectIds null rather than an empty list.
            if (filter.MapFilter.MapObjectIds != null)
            {
                if (filter.MapFilter.MapObjectIds.Count > 0)
                {
                    qb.MapObjectIds = filter.MapFilter.MapObjectIds;
                }
            }
            // Paramètres de filtres par défaut
            if (filter.DefaultFilterSettings != null)
            {
                // Assigned even when null; a non-null FarmGroupIds later triggers the PV.Farm
                // join.
                qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                qb.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
                // Guid.Empty means no harvest year; any other value becomes a one-element list,
                // e.g. year id Y gives HarvestYearIds = [Y].
                if (filter.DefaultFilterSettings.HarvestYearId != System.Guid.Empty)
                {
                    qb.HarvestYearIds = new List<System.Guid> { filter.DefaultFilterSettings.HarvestYearId };
                }
            }

            // Paramètre du Web Dal
            if(filter.Ids != null)
            {
                // Ids is copied into a new list; the other lists are assigned by reference, so
                // later changes to the filter's lists are seen by the builder.
                qb.Ids = new List<System.Guid>(filter.Ids);
            }
            if (!filter.IsletIds.IsNullOrEmpty())
            {
                qb.IsletIds = filter.IsletIds;
            }

            if (!filter.SIEKindIds.IsNullOrEmpty())
            {
                qb.SIEKindIds = filter.SIEKindIds;
            }
			
			if (!filter.IAEKindIds.IsNullOrEmpty())
            {
                qb.IAEKindIds = filter.IAEKindIds;
            }
        }
    }
}
