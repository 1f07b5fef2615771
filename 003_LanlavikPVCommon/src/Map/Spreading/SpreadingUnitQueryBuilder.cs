/*
 * Builds SELECT, FROM, WHERE and ORDER BY text for PV.SpreadingUnit. A join is added when a
 * selected or sorted expression uses the table, or when a filter needs it: SheetId needs
 * PV.MapObject and FarmGroupIds needs PV.Farm. PV.Third is joined under two aliases: ThirdFarm
 * (inner, on FarmId) and ThirdLandLender (left outer, on LandLenderId). The system lookup tables
 * are joined with the domain ID from SqlQueryService. Build resets the shared helper and captures
 * each clause from its StringBuilder in turn, while parameters pile up in the helper's list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class SpreadingUnitQueryBuilder
    {
        /// <summary>
        /// Holds the StringBuilder and parameter list shared by every Build* method, and returned
        /// by Params and CopyParams.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        public QueriedExpressionCollection Fields { get; private set; }

        

        public string From { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        public string OrderBy { get; private set; }

        public List<Microsoft.Data.SqlClient.SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        public string Select { get; private set; }

        public QueriedExpressionCollection SortingFields { get; private set; }

        public string Where { get; private set; }

        /// <summary>
        /// The constructor sets this to -1, and SelectClause decides what the value does.
        /// </summary>
        public int MaxRecord { get; set; }

        public bool Distinct { get; set; }

        public IList<Guid> FarmGroupIds { get; set; }

        public IList<Guid> FarmIds { get; set; }

        public IList<Guid> Ids { get; set; }

        public Guid? SheetId { get; set; }

        public IList<Guid> MapObjectIds { get; set; }

        public IList<string> CityIds { get; set; }

        /// <summary>
        /// Get/Set the LandLenderIds
        /// </summary>
        public IList<Guid> LandLenderIds { get; set; }

        /// <summary>
        /// Get/Set the LandLenderNull
        /// </summary>
        public bool LandLenderNull { get; set; }

        /// <summary>
        /// Get/Set the CulturalPracticeIds
        /// </summary>
        public IList<int> CulturalPracticeIds { get; set; }

        /// <summary>
        /// Get/Set the CulturalPracticeNull
        /// </summary>
        public bool CulturalPracticeNull { get; set; }

        /// <summary>
        /// Each enum value is cast to int and matched against PV.SpreadingUnit.SpreadingAbilityId.
        /// </summary>
        public IList<SpreadingAbilities> Abilities { get; set; }

        /// <summary>
        /// When set, AreaFilterQueryHelper turns it into raw conditions on
        /// PV.SpreadingUnit.Surface.
        /// </summary>
        public PV.Common.Parcels.AreaFilter Area { get; set; }

        public Guid? MinId { get; set; }

        /// <summary>
        /// true filters GrassingGap = 1, false filters GrassingGap = 0, and null adds no condition.
        /// </summary>
        public bool? GrassingGap { get; set; }

        

        public SpreadingUnitQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            MaxRecord = -1;
            MinId = null;
        }

        public void Build()
        {
            // Each clause is captured and then cleared from the shared StringBuilder. Without a
            // Clear, the later clause properties would repeat earlier text.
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

        private void BuildFrom()
        {
            _impl.FromClause("PV.SpreadingUnit");

            if (NeedMapObjectJoin)
            {
                // The first argument is 1 for joins made from PV.SpreadingUnit and 2 for the joins
                // that start from PV.MapObject.
                _impl.InnerJoin(1, "PV.SpreadingUnit", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                    _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin)
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
            }

            if (NeedFarmJoin)
                _impl.InnerJoin(1, "PV.SpreadingUnit", "FarmId", "PV.Farm", "FarmId");
            if (NeedThirdFarmJoin)
                _impl.InnerJoin(1, "PV.SpreadingUnit", "FarmId", "PV.Third", "Id", "ThirdFarm");

            if (NeedSpreadingAbilityJoin)
            {
                // The extra argument passes the domain ID to the join with the system table. The
                // null before it means the table gets no alias.
                _impl.InnerJoin(1, "PV.SpreadingUnit", "SpreadingAbilityId", "PV_System.SpreadingAbility", "Id", null, PV.Common.DalTools.SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedSpreadingAbilityAspectJoin)
            {
                _impl.InnerJoin(1, "PV.SpreadingUnit", "SpreadingAbilityId", "PV.SpreadingAbility_Aspect", "SpreadingAbilityId");
            }


            if (NeedCityJoin)
            {
                // A left outer join keeps spreading units whose CityId matches no PV.City row.
                _impl.LeftOuterJoin(1, "PV.SpreadingUnit", "CityId", "PV.City", "Id");
            }
            if (NeedThirdLandLenderJoin)
            {
                // The second PV.Third join, on LandLenderId, is left outer, so units without a
                // matching land lender are kept.
                _impl.LeftOuterJoin(1, "PV.SpreadingUnit", "LandLenderId", "PV.Third", "Id", "ThirdLandLender");
            }

            // Also joined whenever the aspect table is needed, because NeedCulturalPracticeJoin
            // includes NeedCulturalPracticeAspectJoin.
            if (NeedCulturalPracticeJoin)
                _impl.LeftOuterJoin(1, "PV.SpreadingUnit", "CulturalPracticeId", "PV_System.CulturalPractice", "Id", null, PV.Common.DalTools.SqlQueryService.GetLanlavikDomainId());
            if (NeedCulturalPracticeAspectJoin)
                _impl.LeftOuterJoin(1, "PV.SpreadingUnit", "CulturalPracticeId", "PV.CulturalPractice_Aspect", "CulturalPracticeId");
          
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }

        private void BuildWhere()
        {

            _impl.WhereClause("PV.SpreadingUnit");

            _impl.WhereCondition("PV.SpreadingUnit", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.SpreadingUnit", "Id", Ids);
            // Names PV.Farm. NeedFarmJoin is true whenever FarmGroupIds is non-null, even when the
            // list is empty.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds);
            _impl.WhereCondition("PV.SpreadingUnit", "FarmId", FarmIds);
            _impl.WhereCondition("PV.SpreadingUnit", "CityId", CityIds);
            // Names PV.MapObject, which NeedMapObjectJoin adds whenever SheetId is non-null.
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.SpreadingUnit", "MapObjectId", MapObjectIds);
            // CulturalPracticeNull also lets the helper match a NULL CulturalPracticeId, beside
            // the listed IDs.
            _impl.WhereCondition("PV.SpreadingUnit", "CulturalPracticeId", CulturalPracticeIds, CulturalPracticeNull);

            _impl.WhereCondition("PV.SpreadingUnit", "LandLenderId", LandLenderIds, LandLenderNull);

            if (GrassingGap.HasValue)
            {
                _impl.WhereCondition("PV.SpreadingUnit", "GrassingGap", GrassingGap.Value ? 1 : 0);
            }

            // A null Abilities list is passed on as null. Otherwise each enum value is cast to its
            // int.
            _impl.WhereCondition("PV.SpreadingUnit", "SpreadingAbilityId", Abilities == null ? null : Abilities.Select(item=>(int)item).ToList());

            if (Area != null)
            {
                // Each condition string that AreaFilterQueryHelper returns for
                // PV.SpreadingUnit.Surface gets " AND " in front and goes on its own line in the
                // WHERE text.
                foreach (var condition in AreaFilterQueryHelper.Conditions(Area, "PV.SpreadingUnit.Surface").Select(str => " AND " + str))
                {
                    _impl.AppendLine(condition);
                }
            }
        }

        public string Query
        {
            // Holds the text of the last Build only. Before any Build, the null parts concatenate
            // to an empty string.
            get { return Select + From + Where + OrderBy; }
        }

        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }

        private bool NeedTable(string tableName)
        {
            // A table is needed if any selected or sorted expression names it. Filter needs are
            // added in NeedMapObjectJoin and NeedFarmJoin.
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        /// <summary>
        /// Check if PV.City table is required
        /// </summary>
        private bool NeedCityJoin
        {
            get { return NeedTable("PV.City"); }
        }

        /// <summary>
        /// Check if PV_System.CulturalPractice table is required
        /// </summary>
        private bool NeedCulturalPracticeJoin
        {
            // The aspect table is joined on the same CulturalPracticeId column, and needing it
            // also turns on this join.
            get { return NeedTable("PV_System.CulturalPractice") || NeedCulturalPracticeAspectJoin; }
        }

        /// <summary>
        /// Check if PV.CulturalPractice_Aspect table is required
        /// </summary>
        private bool NeedCulturalPracticeAspectJoin
        {
            get { return NeedTable("PV.CulturalPractice_Aspect"); }
        }

        /// <summary>
        /// Check if PV_System.SpreadingAbility table is required
        /// </summary>
        private bool NeedSpreadingAbilityJoin
        {
            get { return NeedTable("PV_System.SpreadingAbility"); }
        }

        /// <summary>
        /// Check if SpeadingAbilityAspect table is required
        /// </summary>
        private bool NeedSpreadingAbilityAspectJoin
        {
            get { return NeedTable("PV.SpreadingAbility_Aspect"); }
        }

        /// <summary>
        /// Check if ThirdLandLender table is required
        /// </summary>
        private bool NeedThirdLandLenderJoin
        {
            get { return NeedTable("ThirdLandLender"); }
        }

        /// <summary>
        /// Check if ThirdFarm table is required
        /// </summary>
        private bool NeedThirdFarmJoin
        {
            get { return NeedTable("ThirdFarm"); }
        }

        /// <summary>
        /// Check if PV.MapObject table is required
        /// </summary>
        private bool NeedMapObjectJoin
        {
            // SheetId filters on PV.MapObject.SheetId, and the spatial reference system and
            // business kind joins start from PV.MapObject.
            get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin; }
        }

        /// <summary>
        /// Check if PV_System.SpatialReferenceSystem table is required
        /// </summary>
        private bool NeedSpatialReferenceSystemJoin
        {
            get { return NeedTable("PV_System.SpatialReferenceSystem"); }
        }

        /// <summary>
        /// Check if PV.ObjectBusinessKind table is required
        /// </summary>
        private bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable("PV.ObjectBusinessKind"); }
        }

        /// <summary>
        /// Check if FarmGroup or PV.Farm tables are required
        /// </summary>
        private bool NeedFarmJoin
        {
            // A non-null FarmGroupIds forces this join even if the list is empty, because the
            // condition names PV.Farm.FarmGroupId.
            get { return NeedTable("PV.Farm") || FarmGroupIds != null; }
        }
    }
}
