/*
 * Builds a parameterised SQL SELECT over PV.CadastralPlot from filter properties, selected fields
 * and sort fields. CadastralPlotFilterHelper copies a CadastralPlotFilter onto a builder. Callers
 * then set Fields and SortingFields and call Build, which writes SELECT, FROM, WHERE and ORDER BY
 * through one shared QueryBuilderHelper buffer and stores each part. A join is added only when a
 * selected or sorted field uses its table or a filter needs it, and the Need properties tie
 * BuildFrom to BuildWhere. Query and Params are complete only after Build, and Query puts the
 * harvest-year declaration made in BuildWhere ahead of the SELECT.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public static class CadastralPlotFilterHelper
    {
        /// <summary>
        /// Copies a filter onto an existing builder. Only the farm group, farm and city lists are
        /// cleared first, so other properties keep their earlier values when the filter leaves them
        /// unset. SheetId is always overwritten, even with null, and GeometryFilter is always reset
        /// to Dont_Care.
        /// </summary>
        public static void SetFilter(CadastralPlotQueryBuilder qb, CadastralPlotFilter filter, Guid? sheetId)
        {
            qb.FarmGroupIds = null;
            qb.FarmIds = null;
            qb.CityIds = null;

            qb.SheetId = sheetId;
            if (filter.DefaultFilterSettings != null)
            {
                if (filter.DefaultFilterSettings.HaveFarms)
                {
                    qb.FarmIds = filter.DefaultFilterSettings.FarmIds;
                }
                // An empty Guid counts as no harvest year, so HarvestYearId keeps whatever value
                // it had.
                if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                {
                    qb.HarvestYearId = filter.DefaultFilterSettings.HarvestYearId;
                }
            }

            if (filter.MapFilter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
            {
                qb.MapObjectIds = filter.MapFilter.MapObjectIds;
            }

            if (filter.CityIds != null && filter.CityIds.Count > 0)
            {
                qb.CityIds = filter.CityIds;
            }

            if (filter.OwnerIds != null && filter.OwnerIds.Count > 0)
            {
                qb.OwnerIds = filter.OwnerIds;
            }

            if (filter.FarmingKinds != null && filter.FarmingKinds.Count > 0)
            {
                // FarmingKinds holds enum values, and the query compares their integer values with
                // PV.CadastralPlot.FarmingKindId.
                qb.FarmingKindIds = filter.FarmingKinds.Select(it => (int)it).ToList();
            }

            if (filter.Area != null)
            {
                qb.Area = filter.Area;
            }

            // PVCadastralPlotKinds is used as a bit mask, and only a value above zero is copied.
            if (filter.PVCadastralPlotKinds > 0)
            {
                qb.Kinds = filter.PVCadastralPlotKinds;
            }

            if (filter.Ids != null && filter.Ids.Any())
            {
                // ToList creates a new list, so later changes to the filter's collection do not
                // reach the builder.
                qb.Ids = filter.Ids.ToList();
            }

            qb.GeometryFilter = GeometryFilter.Dont_Care;
        }
    }

    public class CadastralPlotQueryBuilder
    {
        /// <summary>
        /// Holds the shared string buffer, the indentation and the parameter list that every Build
        /// step writes into.
        /// </summary>
        readonly QueryBuilderHelper _impl;
        public QueryBuilderParamsHandling ParamsHandling
        {
            get => _impl.ParamsHandling;
            set => _impl.ParamsHandling = value;
        }

        public IList<Guid> Ids { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<string> CityIds { get; set; }
        public IList<Guid> OwnerIds { get; set; }
        public IList<int> FarmingKindIds { get; set; }

        public PVCadastralPlotKind Kinds { get; set; }
        public AreaFilter Area { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public GeometryFilter GeometryFilter { get; set; }
        public int MaxRecord { get; set; }
        public Guid? MinId { get; set; }
        public Guid? MinMapObjectId { get; set; }
        public Guid? HarvestYearId { get; set; }
        public Guid? SheetId { get; set; }
        public bool Distinct { get; set; }
        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }

        public string KeywordsPrefix
        {
            get => _impl.KeywordsPrefix;
            set => _impl.KeywordsPrefix = value;
        }

        /// <summary>
        /// Only BuildWhere fills this, and only when HarvestYearId is set, with the DECLARE that
        /// its condition reads. Build clears it first, so a repeated Build does not repeat the
        /// declaration.
        /// </summary>
        public string Declarations { get; private set; }
        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>
        /// The declarations come first because the WHERE clause refers to the variable they
        /// declare.
        /// </summary>
        public string Query => Declarations + Select + From + Where + OrderBy;
        public List<SqlParameter> Params => _impl.Params;

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        public CadastralPlotQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            // MaxRecord starts at -1 and is passed unchanged to SelectClause. BuildWhere compares
            // MinId and MinMapObjectId using the Greater operator.
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        /// <summary>
        /// Each section is written into the shared buffer, then copied into its property, and the
        /// buffer is cleared before the next section. BuildWhere relies on joins that BuildFrom
        /// chose from the same Need properties, and it also adds parameters and declarations.
        /// </summary>
        public void Build()
        {
            _impl.Reset();
            Declarations = string.Empty;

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
            _impl.FromClause("PV.CadastralPlot");

            if (NeedMapObjectJoin)
            {
                // With an inner join, plots that have no map object are dropped. Otherwise a left
                // outer join keeps them, with null map-object columns.
                var joinType = GeometryFilter == GeometryFilter.With ? QueryBuilderJoinTypes.Inner : QueryBuilderJoinTypes.LeftOuter;

                _impl.Join(1, joinType, "PV.CadastralPlot", "MapObjectId", "PV.MapObject", "Id");

                // These joins hang off PV.MapObject, so they sit at indent 2 inside this block,
                // and their Need properties switch the map-object join on.
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsLeftOuterJoin(2);
                }

                if (NeedObjectBusinessKindJoin)
                {
                    _impl.LeftOuterJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }

            if (NeedFarmJoin)
            {
                _impl.InnerJoin(1, "PV.CadastralPlot", "FarmId", "PV.Farm", "FarmId");
            }

            // PV.Third is joined twice, once for the farm and once for the owner, so each join has
            // its own alias. The farm join is inner, while the owner join is left outer so plots
            // without a matching owner are kept.
            if (NeedThirdFarmJoin)
            {
                _impl.InnerJoin(1, "PV.CadastralPlot", "FarmId", "PV.Third", "Id", "ThirdFarm");
            }

            if (NeedCityJoin)
            {
                _impl.InnerJoin(1, "PV.CadastralPlot", "CityId", "PV.City", "Id");
            }

            if (NeedThirdOwnerJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CadastralPlot", "OwnerId", "PV.Third", "Id", "ThirdOwner");
            }

            if (NeedFarmingKindJoin)
            {
                _impl.AppendIndent(1);
                // This join is written by hand because it also limits FarmingKind to the Lanlavik
                // domain, whose id is formatted into the SQL text.
                _impl.Append("LEFT OUTER JOIN PV_System.FarmingKind ON (");
                _impl.Append("PV_System.FarmingKind.DomainId = {0} ", SqlQueryService.GetLanlavikDomainId());
                _impl.AppendLine("AND PV.CadastralPlot.FarmingKindId = PV_System.FarmingKind.Id)");
            }

            if (NeedFarmingKindAspectJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CadastralPlot", "FarmingKindId", "PV.FarmingKind_Aspect", "FarmingKindId");
            }

            // This is an inner join, so when a kind column is selected or sorted, a plot whose
            // kind id has no row for that domain is dropped.
            if (NeedPVCadastralPlotKindJoin)
            {
                _impl.AppendIndent(1);
                _impl.Append("INNER JOIN PV_System.PVCadastralPlotKind ON (");
                _impl.Append("PV_System.PVCadastralPlotKind.DomainId = {0} ", SqlQueryService.GetLanlavikDomainId());
                _impl.AppendLine("AND PV.CadastralPlot.PVCadastralPlotKindId = PV_System.PVCadastralPlotKind.Id)");
            }

            // Both harvest-year joins hit the same table and need aliases. The harvest-year
            // condition in BuildWhere reads these aliases, which is why their Need properties also
            // turn on when HarvestYearId is set.
            if (NeedStartingHarvestYearJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CadastralPlot", "StartingHarvestYearId", "PV.HarvestYear", "Id", "StartingHarvestYear");
            }

            if (NeedEndingHarvestYearJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CadastralPlot", "EndingHarvestYearId", "PV.HarvestYear", "Id", "EndingHarvestYear");
            }

            if (NeedArendasContractDataJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CadastralPlot", "Id", "PV.ArendasContractData", "CadastralPLotId");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.CadastralPlot");

            // The FarmGroupIds condition reads PV.Farm, which NeedFarmJoin joins whenever that
            // list is non-empty.
            _impl.WhereCondition("PV.CadastralPlot", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.CadastralPlot", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.CadastralPlot", "Id", Ids);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds);
            _impl.WhereCondition("PV.CadastralPlot", "FarmId", FarmIds);
            _impl.WhereCondition("PV.CadastralPlot", "CityId", CityIds);
            _impl.WhereCondition("PV.CadastralPlot", "OwnerId", OwnerIds);
            _impl.WhereCondition("PV.CadastralPlot", "FarmingKindId", FarmingKindIds);
            _impl.WhereCondition("PV.CadastralPlot", "MapObjectId", MapObjectIds);

            if (HarvestYearId != null)
            {
                // The harvest year id is resolved once into its YearId, and a plot matches when
                // that year lies between its starting and ending years. A missing start becomes
                // -32768 and a missing end 32767, so an open end always passes. For example, with
                // YearId 5, a null start and an end of 3 give -32768 <= 5, but 3 >= 5 fails, so
                // the plot is excluded.
                Params.Add(SqlParameterHelper.GetParameter("@HarvestYearId", HarvestYearId.Value));

                Declarations += "DECLARE @CadastralPlotHarvestYearId int = (SELECT YearId FROM PV.HarvestYear WHERE DomainId = @DomainId AND Id = @HarvestYearId);\n";

                _impl.AppendIndent(_impl.Indent + 1);
                _impl.AppendLine("AND (ISNULL(StartingHarvestYear.YearId, {0}) <= @CadastralPlotHarvestYearId)", short.MinValue);
                _impl.AppendIndent(_impl.Indent + 1);
                _impl.AppendLine("AND (ISNULL(EndingHarvestYear.YearId, {0}) >= @CadastralPlotHarvestYearId)", short.MaxValue);
            }

            if (Area != null)
            {
                // Area conditions come back as bare expressions on Surface, and each gets an AND
                // prefix without the indent used by other conditions.
                foreach (string condition in AreaFilterQueryHelper.Conditions(Area, "PV.CadastralPlot.Surface").Select(str => $" AND {str}"))
                {
                    _impl.AppendLine(condition);
                }
            }

            if (NeedKindsWhere)
            {
                _impl.AppendIndent(1);
                // This is a bitwise test: a plot matches if its kind id shares any bit with Kinds.
                // For example, Kinds 6 matches kind ids 2 and 4, but not 1.
                _impl.AppendLine("AND (PV.CadastralPlot.PVCadastralPlotKindId & {0}) <> 0", (int)Kinds);
            }

            // The sheet condition needs PV.MapObject, which is joined whenever SheetId is set or
            // the selected or sorted fields use it.
            if (NeedMapObjectJoin)
            {
                _impl.WhereCondition("PV.MapObject", "SheetId", SheetId, QueryBuilderCompOperators.Equal, "@SheetId");
            }

            switch (GeometryFilter)
            {
                // With and Without test the plot's own MapObjectId, and With has also made the
                // map-object join inner in BuildFrom. Any value not listed here throws.
                case GeometryFilter.With:
                    _impl.AppendIndent(1);
                    _impl.AppendLine($"AND PV.CadastralPlot.MapObjectId IS NOT NULL");
                    break;

                case GeometryFilter.Without:
                    _impl.AppendIndent(1);
                    _impl.AppendLine($"AND PV.CadastralPlot.MapObjectId IS NULL");
                    break;

                case GeometryFilter.None:
                case GeometryFilter.Dont_Care:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        /// <summary>
        /// A table counts as needed when any selected or sorting expression refers to it, by table
        /// name or by alias.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        /// <summary>
        /// Includes the joins that hang off PV.MapObject, so turning on any of them also brings in
        /// their parent join.
        /// </summary>
        private bool NeedMapObjectJoin => NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin || SheetId != null;
        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");
        private bool NeedFarmJoin => NeedTable("PV.Farm") || FarmGroupIds != null && FarmGroupIds.Any(); //Jointure pour filtre sur le groupe d'exploitations
        private bool NeedCityJoin => NeedTable("PV.City");
        private bool NeedThirdOwnerJoin => NeedTable("ThirdOwner");
        private bool NeedThirdFarmJoin => NeedTable("ThirdFarm");
        private bool NeedSpatialReferenceSystemJoin => NeedTable("PV_System.SpatialReferenceSystem");
        private bool NeedPVCadastralPlotKindJoin => NeedTable("PV_System.PVCadastralPlotKind");
        private bool NeedFarmingKindJoin => NeedTable("PV_System.FarmingKind");
        private bool NeedStartingHarvestYearJoin => NeedTable("StartingHarvestYear") || HarvestYearId != null;
        private bool NeedEndingHarvestYearJoin => NeedTable("EndingHarvestYear") || HarvestYearId != null;
        private bool NeedFarmingKindAspectJoin => NeedTable("PV.FarmingKind_Aspect");
        private bool NeedArendasContractDataJoin => NeedTable("PV.ArendasContractData");
        /// <summary>
        /// No condition is written for 0, which would match no plot, or for All.
        /// </summary>
        private bool NeedKindsWhere => (Kinds != 0 && Kinds != PVCadastralPlotKind.All);
    }
}
