/*
 * Builds SELECT, FROM and WHERE text (no ORDER BY) for PV.ExclusionZone, with optional table
 * hints. A table is joined when a selected field uses it, when a hint is registered for it, or
 * when a filter needs it. Exclusion causes are joined as a chain: PV.ExclusionCause, then its map
 * object under the alias MapObjectCause, then that object's business kind under ObjBusKindCause.
 * Asking for a deeper alias therefore pulls in every join above it. Build resets the shared helper
 * and captures each clause from its StringBuilder in turn, while parameters pile up in the helper.
 */
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// build optimized sql query according to ExclusionZoneFilter
    /// </summary>
    public class ExclusionZoneQueryBuilder
    {
        /// <summary>
        /// Holds the shared StringBuilder and parameter list for all Build* methods.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        public IList<Guid> Ids { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Hints are added to the FROM and to the joins that take this collection. Registering a
        /// hint for a table also forces that table's join through NeedTable.
        /// </summary>
        public TableHintCollection TableHints { get; private set; }

        /// <summary>
        /// The constructor sets this to -1. SelectClause decides what the value does.
        /// </summary>
        public int MaxRecord { get; set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

		#region Filter fields

        /// <summary>
        /// liste des fermes
        /// </summary>
		public IList<Guid> FarmIds { get; set; }

        public IList<Guid> FarmGroupIds { get; set; }

        public IList<Guid> ExclusionCauseIds { get; set; }

        public IList<Guid> SpeKindIds { get; set; }

        public Guid? SheetId { get; set; }

        public IList<Guid> MapObjectIds { get; set; }

        public Guid? MinMapObjectId { get; set; }

		#endregion

        /// <summary>
        /// Get/Set distinct 
        /// </summary>
        public bool Distinct { get; set; }

        public ExclusionZoneQueryBuilder()
        {
            Fields = new QueriedExpressionCollection();
            _impl = new QueryBuilderHelper();
            TableHints = new TableHintCollection();
            KeywordsPrefix = string.Empty;
            MaxRecord = -1;
            MinMapObjectId = null;
        }
		
        #region Results
        public string Select { get; private set; }

        public string From { get; private set; }

        public string Where { get; private set; }

        public string Query
        {
            // This builder has no sort fields, so Query ends with the WHERE clause.
            get { return Select + From + Where; }
        }

        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }
        #endregion Results

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        /// <summary>
        /// build query
        /// </summary>
        public void Build()
        {
            // Each clause is rendered into the shared StringBuilder, captured, then cleared.
            // Without the Clear, the next clause property would repeat the earlier text.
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
            // Unlike the other builders, a registered table hint alone counts as need. A hint for
            // PV.Farm joins PV.Farm even when no field uses it.
            return Fields.IsTableUsed(tableName) || TableHints.Get(tableName) != null;
        }

        /// <summary>
        /// Check if PV.MapObject table is required
        /// </summary>
        private bool NeedMapObjectJoin
        {
            // The SheetId condition names PV.MapObject.SheetId, and the spatial reference system
            // and business kind joins start from PV.MapObject, so each of these forces the join.
            get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; }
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
        private bool NeedSpatialReferenceSystem
        {
            get { return NeedTable("PV_System.SpatialReferenceSystem"); }
        }

        /// <summary>
        /// Check if FarmGroup or PV.Farm tables are required
        /// </summary>
        private bool NeedFarmJoin
        {
            // The FarmGroupIds condition names PV.Farm.FarmGroupId, so a non-empty list forces the
            // join. An empty list does not, unless a field uses PV.Farm.
            get { return NeedTable("PV.Farm") || (FarmGroupIds != null && FarmGroupIds.Count > 0); }
        }

        private bool NeedThirdJoin
        {
            get { return NeedTable("PV.Third"); }
        }
        /// <summary>
        /// Check if PV.ExclusionCause table is required
        /// </summary>
        private bool NeedExclusionCauseJoin
        {
            // Needed whenever either alias below it is needed, because MapObjectCause is joined
            // from PV.ExclusionCause.
            get { return NeedTable("PV.ExclusionCause") || NeedMapObjectCauseJoin; }
        }

        /// <summary>
        /// Check if MapObject of PV.ExclusionCause table is required
        /// </summary>
        private bool NeedMapObjectCauseJoin
        {
            // ObjBusKindCause is joined from MapObjectCause, so needing the business kind alias
            // also needs this one.
            get { return NeedTable("MapObjectCause") || NeedObjBusKindCauseJoin; }
        }

        /// <summary>
        /// Check if ObjectBusinessKind of MapObjectCause table is required
        /// </summary>
        private bool NeedObjBusKindCauseJoin
        {
            get { return NeedTable("ObjBusKindCause"); }
        }
        /// <summary>
        /// Check if PV_System.SPEKind table is required
        /// </summary>
        private bool NeedSpeKindJoin
        {
            get { return NeedTable("PV_System.SPEKind"); }
        }

        private void BuildFrom()
        {
            _impl.FromClause("PV.ExclusionZone", TableHints);
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "PV.ExclusionZone", "MapObjectId",
                    "PV.MapObject", "Id", TableHints);

                if(NeedSpatialReferenceSystem)
                    _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin)
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
            }
            if(NeedFarmJoin)
                _impl.InnerJoin(1, "PV.ExclusionZone", "FarmId", 
                    "PV.Farm", "FarmId", TableHints);
            // PV.Third is matched on the zone's FarmId, so the third row joined is the one whose
            // Id equals that farm ID.
            if (NeedThirdJoin)
                _impl.InnerJoin(1, "PV.ExclusionZone", "FarmId",
                    "PV.Third", "Id", TableHints);
            if (NeedExclusionCauseJoin)
            {
                _impl.InnerJoin(1, "PV.ExclusionZone", "ExclusionCauseId",
                    "PV.ExclusionCause", "Id", TableHints);

                if (NeedMapObjectCauseJoin)
                {
                    // PV.MapObject is joined a second time under the alias MapObjectCause, so it
                    // does not clash with the zone's own PV.MapObject join. Fields must use the
                    // alias to reach the cause's map object.
                    _impl.InnerJoin(2, "PV.ExclusionCause", "MapObjectId", "PV.MapObject",
                                   "Id", "MapObjectCause");

                    if (NeedObjBusKindCauseJoin)
                        _impl.InnerJoin(3, "MapObjectCause", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id", "ObjBusKindCause");
                }
            }

            if (NeedSpeKindJoin)
            {
                // Written by hand so the hint, if any, comes after the table name. The ON clause
                // then reads "PV_System.SPEKind.DomainId = <domain id> AND
                // PV.ExclusionZone.SPEKindId = PV_System.SPEKind.Id", with the domain ID put
                // straight into the text.
                _impl.AppendIndent(1);
                _impl.Append("INNER JOIN PV_System.SPEKind ");
                var tableHint =  TableHints.Get("PV_System.SPEKind");
                if (tableHint != null)
                {
                    _impl.Append("{0} ", tableHint.GetSql());
                }
                _impl.Append("ON (");
                _impl.Append("PV_System.SPEKind.DomainId = {0} ", PV.Common.DalTools.SqlQueryService.GetLanlavikDomainId());
                _impl.AppendLine("AND PV.ExclusionZone.SPEKindId = PV_System.SPEKind.Id)");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExclusionZone");
            // The false argument asks for no NULL match on these list conditions. The FarmGroupIds
            // condition on PV.Farm depends on the join that NeedFarmJoin adds for a non-empty
            // list.
            _impl.WhereCondition("PV.ExclusionZone", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, false);
            _impl.WhereCondition("PV.ExclusionZone", "ExclusionCauseId", ExclusionCauseIds, false);
			_impl.WhereCondition("PV.ExclusionZone", "Id", Ids, false);
            _impl.WhereCondition("PV.ExclusionZone", "SPEKindId", SpeKindIds, false);
            // Names PV.ExclusionZone.MapObjectId with the named parameter @MinMapObjectId and does
            // not need the MapObject join.
            _impl.WhereCondition("PV.ExclusionZone", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.ExclusionZone", "MapObjectId", MapObjectIds);
        }
    }
}
