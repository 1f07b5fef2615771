/*
 * Builds a parameterised SQL SELECT over PV.ExclusionSPZone, with SELECT, FROM and WHERE parts and
 * no ORDER BY. After setting filters, fields and hints, the caller runs Build and reads Query and
 * Params. Joins follow from private Need* properties that inspect the selected fields and the
 * hints. The exclusion cause branch can join PV.MapObject and PV.ObjectBusinessKind a second time
 * under the aliases MapObjectCause and ObjBusKindCause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class ExclusionSPZoneQueryBuilder
    {
        #region Members

        private readonly QueryBuilderHelper _impl;

        #endregion

        #region Foreign Keys

        public IList<Guid> Ids { get; set; }

        #endregion

        #region Clause Fields

        /// <summary>
        /// There is no sort list, so only these expressions and the hints decide which tables are
        /// joined.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        #endregion

        #region Join Facilities

        public TableHintCollection TableHints { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        #endregion

        #region Comparison Facilities

        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> ExclusionCauseIds { get; set; }
        public IList<Guid> SpeKindIds { get; set; }
        public Guid? SheetId { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public bool Distinct { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// MaxRecord does not exist here; BuildSelect passes -1 to SelectClause on every build.
        /// </summary>
        public ExclusionSPZoneQueryBuilder()
        {
            Fields = new QueriedExpressionCollection();
            _impl = new QueryBuilderHelper();
            TableHints = new TableHintCollection();
            KeywordsPrefix = string.Empty;
        }

        #endregion

        #region Output API

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        /// <summary>
        /// The query has no ORDER BY part; before Build runs it is an empty string.
        /// </summary>
        public string Query { get { return (Select + From + Where); } }
        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        #endregion

        #region Process

        /// <summary>
        /// Each clause goes into the shared buffer, is copied out, and the buffer is cleared, so
        /// the three parts stay separate.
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

        #endregion

        #region Private API

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, -1, Distinct);
        }

        /// <summary>
        /// Unlike the other builders, only selected fields and hints count, since nothing here is
        /// sorted.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName)
                || TableHints.Get(tableName) != null;
        }

        private bool NeedMapObjectJoin { get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; } }
        private bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind"); } }
        private bool NeedSpatialReferenceSystem { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        private bool NeedFarmJoin { get { return NeedTable("PV.Farm"); } }
        private bool NeedThirdJoin { get { return NeedTable("PV.Third"); } }
        private bool NeedExclusionCauseJoin { get { return NeedTable("PV.ExclusionCause") || NeedMapObjectCauseJoin; } }
        /// <summary>
        /// The needs form a chain: a field on ObjBusKindCause requires MapObjectCause, which
        /// requires PV.ExclusionCause, so all three joins are emitted at levels In1 to In3.
        /// </summary>
        private bool NeedMapObjectCauseJoin { get { return NeedTable("MapObjectCause") || NeedObjBusKindCauseJoin; } }
        private bool NeedObjBusKindCauseJoin { get { return NeedTable("ObjBusKindCause"); } }
        private bool NeedSpeKindJoin { get { return NeedTable("PV_System.SPEKind"); } }

        private void BuildFrom()
        {
            _impl.FromClause("PV.ExclusionSPZone", TableHints);
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExclusionSPZone", "MapObjectId", "PV.MapObject", "Id", TableHints);
                if (NeedSpatialReferenceSystem)
                {
                    _impl.MapObjectToSrsJoin(TableLevels.In2);
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(TableLevels.In2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExclusionSPZone", "FarmId", "PV.Farm", "FarmId", TableHints);
            }
            if (NeedThirdJoin)
            {
                // PV.Third is joined on the zone's FarmId against Third.Id, the same column the
                // PV.Farm join uses against Farm.FarmId.
                _impl.InnerJoin(TableLevels.In1, "PV.ExclusionSPZone", "FarmId", "PV.Third", "Id", TableHints);
            }
            if (NeedExclusionCauseJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExclusionSPZone", "ExclusionCauseId", "PV.ExclusionCause", "Id", TableHints);
                if (NeedMapObjectCauseJoin)
                {
                    // The alias keeps the cause's map object apart from the zone's own
                    // PV.MapObject join, which may appear in the same query.
                    _impl.InnerJoin(TableLevels.In2, "PV.ExclusionCause", "MapObjectId", "PV.MapObject", "Id", "MapObjectCause");
                    if (NeedObjBusKindCauseJoin)
                    {
                        _impl.InnerJoin(TableLevels.In3, "MapObjectCause", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id", "ObjBusKindCause");
                    }
                }
            }
            if (NeedSpeKindJoin)
            {
                _impl.InnerJoin(
                    TableLevels.In1,
                    "PV.ExclusionSPZone",
                    "SPEKindId",
                    "PV_System.SPEKind",
                    "Id",
                    null,
                    SqlQueryService.GetLanlavikDomainId(),
                    TableHints.Get("PV_System.SPEKind")
                );
            }
        }

        /// <summary>
        /// Only the SheetId condition names another table; its PV.MapObject join comes from
        /// NeedMapObjectJoin, which tests SheetId. The other conditions are on zone columns and
        /// need no join.
        /// </summary>
        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExclusionSPZone");

            _impl.WhereCondition("PV.ExclusionSPZone", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.ExclusionSPZone", "ExclusionCauseId", ExclusionCauseIds, false);
            _impl.WhereCondition("PV.ExclusionSPZone", "Id", Ids, false);
            _impl.WhereCondition("PV.ExclusionSPZone", "SPEKindId", SpeKindIds, false);
            _impl.WhereCondition("PV.ExclusionSPZone", "MapObjectId", MapObjectIds, false);
        }

        #endregion
    }
}
