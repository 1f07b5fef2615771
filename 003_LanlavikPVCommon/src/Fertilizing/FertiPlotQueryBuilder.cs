/*
 * Builds a SQL SELECT rooted on PV.FertiPlot in three pieces. Select comes from Fields, From holds
 * only the joins that Fields, SortingFields or the set criteria need, and Where comes from the
 * criteria. All text goes through one QueryBuilderHelper whose string buffer is cleared between
 * pieces, and SQL parameters collect in its Params list. Callers set Fields and criteria, call
 * Build, then read Query and Params. Each private Need property decides one join, and some pull in
 * others whose table they reference; Location, for example, pulls in City.
 */
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class FertiPlotQueryBuilder
    {
        /// <summary>
        /// Every build step writes into this helper's buffer Sb and parameter list, so each clause
        /// is captured from Sb in the order Build runs the steps.
        /// </summary>
        private readonly QueryBuilderHelper _impl = new QueryBuilderHelper();
        /// <summary>
        /// Base indentation for generated lines; the hand-written ObjectiveYieldUnit join and the
        /// GeometryBounding condition are indented one level deeper.
        /// </summary>
        public int Indent { get => _impl.Indent; set => _impl.Indent = value; }
        /// <summary>
        /// Delegates to the helper, so it carries whatever parameters the helper holds, including
        /// the rectangle parameters BuildWhere adds for GeometryBounding.
        /// </summary>
        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        /// <summary>
        /// Fields and SortingFields start empty, so Build writes nothing until fields are added;
        /// their setters are private, so callers fill these collections and cannot replace them.
        /// </summary>
        public FertiPlotQueryBuilder()
        {
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            MinId = null;
            MinMapObjectId = null;
        }
        /// <summary>
        /// Each list criterion becomes a WHERE condition in BuildWhere;
        /// FertiPlotFilterHelper.ResetFilter sets them all to null to mean no criterion.
        /// </summary>
        public IList<Guid> Ids
        {
            get;

            set;
        }

        /// <summary>
        /// Filters on PV.Plot.MapObjectId, not on PV.MapObject, so it does not force the map object
        /// join.
        /// </summary>
        public IList<Guid> MapObjectIds
        {
            get;
            set;
        }

        public Guid? MinId
        {
            get;
            set;
        }

        public Guid? MinMapObjectId
        {
            get;
            set;
        }

        /// <summary>
        /// When set, forces the map object join and adds an intersection test with rectangle
        /// parameters to the WHERE clause.
        /// </summary>
        public Rectangle2d? GeometryBounding
        {
            get;

            set;
        }

        /// <summary>
        /// Makes the map object joins inner joins when they are built; without those joins,
        /// BuildWhere adds an IS NOT NULL test on PV.Plot.MapObjectId instead.
        /// </summary>
        public bool OnlyWithGeometry
        {
            get;

            set;
        }

        /// <summary>
        /// Only the presence of a value is read: it forces the map object join and adds the
        /// sheet-kind subquery condition, and the Guid itself never enters the SQL.
        /// </summary>
        public Guid? SheetId
        {
            get;

            set;
        }

        public IList<Guid> FarmIds
        {
            get;

            set;
        }

        /// <summary>
        /// Filtered through PV.Farm.FarmGroupId, so a non-empty list forces the farm join.
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            get;

            set;
        }

        public IList<Guid> HarvestYearIds
        {
            get;

            set;
        }

        public IList<Guid> CropIds
        {
            get;

            set;
        }

        public IList<Guid> VarietyIds
        {
            get;

            set;
        }

        /// <summary>
        /// City ids are strings, unlike the other id lists.
        /// </summary>
        public IList<string> CityIds
        {
            get;

            set;
        }

        /// <summary>
        /// Filtered on PV.FertiPlotOAD, so a non-empty list forces the OADFertilizing joins that
        /// bring that table in.
        /// </summary>
        public IList<Guid> OADFertilizingIds
        {
            get;

            set;
        }

        /// <summary>
        /// Columns of the SELECT; the tables they use decide, through NeedTable, which optional
        /// joins BuildFrom emits.
        /// </summary>
        public QueriedExpressionCollection Fields
        {
            get;
            private set;
        }

        /// <summary>
        /// Read here only by NeedTable, so a table used only for sorting is still joined.
        /// </summary>
        public QueriedExpressionCollection SortingFields
        {
            get;
            private set;
        }

        public string Select
        {
            get;
            private set;
        }

        public string From
        {
            get;
            private set;
        }


        public string Where
        {
            get;
            private set;
        }

        /// <summary>
        /// Plain concatenation of the three pieces; before any Build all three are null and Query
        /// is an empty string, since C# treats null as empty in string concatenation.
        /// </summary>
        public string Query
        {
            get
            {
                return this.Select + this.From + this.Where;
            }
        }

        /// <summary>
        /// Returns the helper's own list, so the rectangle parameters that BuildWhere adds with
        /// AddRange land here directly.
        /// </summary>
        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        public void Build()
        {
            _impl.Reset();
            // With no Fields, nothing is built, and Select, From and Where keep whatever a
            // previous Build left in them.
            if (this.Fields == null || this.Fields.Count == 0)
            {
                return;
            }

            BuildSelect();
            SetSelect();
            // Clearing after each capture stops clauses from piling up; without it, From would
            // also contain the SELECT text.
            _impl.Sb.Clear();

            BuildFrom();
            SetFrom();
            _impl.Sb.Clear();

            BuildWhere();
            // Where is captured inline rather than by a Set method; BuildWhere is private, so only
            // Build writes it.
            this.Where = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        /// <summary>
        /// Construit l'intégralité de la clause de sélection des données.
        /// </summary>
        public void BuildSelect()
        {
            _impl.SelectClause(this.Fields);
        }

        /// <summary>
        /// Récupérer la portion de requête de sélection construite.
        /// </summary>
        public void SetSelect()
        {
            // Copies the whole buffer, so it must run right after BuildSelect and before the
            // buffer is cleared.
            this.Select = _impl.Sb.ToString();
        }

        /// <summary>
        /// Récupérer la portion de requête des conditions construite.
        /// </summary>
        public void SetFrom()
        {
            // Like SetSelect, it takes the entire buffer and must directly follow BuildFrom.
            this.From = _impl.Sb.ToString();
        }

        /// <summary>
        /// Construit toutes les jointures utilisées dans plusieurs clauses de la requête.
        /// </summary>
        public void BuildFrom()
        {
            // PV.Plot is always inner-joined to the root PV.FertiPlot, so later joins and
            // conditions may reference PV.Plot without a Need check.
            _impl.FromClause("PV.FertiPlot");

            _impl.InnerJoin(1, "PV.FertiPlot", "PlotId", "PV.Plot", "Id");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(1, "PV.FertiPlot", "FarmId", "PV.Farm", "FarmId");
            }

            if (NeedThirdJoin)
            {
                // Third is joined on the same FertiPlot.FarmId column as Farm, matched against
                // PV.Third.Id.
                _impl.InnerJoin(1, "PV.FertiPlot", "FarmId", "PV.Third", "Id");
            }

            if (NeedCropJoin)
            {
                // The sixth argument is the alias, and the Need properties test that alias (here
                // Crop), so PV.Crop and PV.Harvest can each be joined several times under
                // different names below.
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "CropId", "PV.Crop", "CropId", "Crop");
            }

            if (NeedHarvestJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "CropId", "PV.Harvest", "Id", "HarvestCrop");
            }

            if (NeedHarvestVarietyJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "VarietyId", "PV.Harvest", "Id", "HarvestVariety");
            }

            if (NeedVarietyJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "VarietyId", "PV.Variety", "VarietyId");
            }

            if (NeedCityJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "CityId", "PV.City", "Id");
            }

            if (NeedIsletJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", "IsletId", "PV.Islet", "Id");
            }

            if (NeedSoilKindJoin)
            {
                // The SoilKind, OADFertilizing, Location, PVPlotKind and SpatialReferenceSystem
                // joins pass the Lanlavik domain id as an extra argument.
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "SoilKindId", "PV.SoilKind", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedSoilKindAspectJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "SoilKindId", "PV.SoilKind_Aspect", "SoilKindId");
            }

            if (NeedOADFertilizingJoin)
            {
                // PV.FertiPlotOAD is joined first because the OADFertilizing join, its Aspect join
                // and the OADFertilizingIds condition all read its OADFertilizingId column.
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "FertiPlotOADId", "PV.FertiPlotOAD", "Id");
                _impl.LeftOuterJoin(2, "PV.FertiPlotOAD", "OADFertilizingId", "PV.OADFertilizing", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedOADFertilizingAspectJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlotOAD", "OADFertilizingId", "PV.OADFertilizing_Aspect", "OADFertilizingId");
            }

            if (NeedPrevUndersownCropJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "UndersownCropId", "PV.Crop", "CropId", "PrevUndersownCrop");
            }

            if (NeedPrevUndersownHarvestJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "UndersownCropId", "PV.Harvest", "Id", "HarvestPrevUndersownCrop");
            }

            if (NeedPreviousCropJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "PreviousCropId", "PV.Crop", "CropId", "PreviousCrop");
            }

            if (NeedPreviousHarvestJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "PreviousCropId", "PV.Harvest", "Id", "HarvestPreviousCrop");
            }

            if (NeedNextUndersownHarvestJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "NextUndersownCropId", "PV.Harvest", "Id", "HarvestNextUndersownCrop");
            }

            if (NeedLocationJoin)
            {
                // Joins from PV.City, which is present here because NeedCityJoin includes
                // NeedLocationJoin and the city join is emitted earlier in this method.
                _impl.LeftOuterJoin(1, "PV.City", "RegionLevel2LocationId", "PV.Location", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }

            if (this.NeedFertiPlotDescriptionJoin)
            {
                _impl.LeftOuterJoin(1, "PV.FertiPlot", "Id", "PV.FertiPlotDescription", "FertiPlotId");
            }

            if (NeedObjectiveYieldUnitJoin)
            {
                _impl.AppendIndent(this.Indent + 1);
                // Units may belong to the plot's domain or to the shared Lanlavik domain, hence the
                // IN over both.
                _impl.AppendLine("LEFT OUTER JOIN PV.Unit ObjectiveYieldUnit ON ObjectiveYieldUnit.DomainId IN (PV.Plot.DomainId, {0}) AND PV.Plot.YieldUnitId = ObjectiveYieldUnit.Id", SqlQueryService.GetLanlavikDomainId());
            }

            // The plot kind and map object joins are added last; both hang off PV.Plot.
            BuildSystemJoin();
            BuildMapObjectJoin();
        }

        private void BuildSystemJoin()
        {
            if (this.NeedPVPlotKindJoin)
            {
                _impl.InnerJoin(1, "PV.Plot", "PVPlotKindId", "PV_System.PVPlotKind", "Id", null, SqlQueryService.GetLanlavikDomainId(), null);
            }
        }

        private void BuildMapObjectJoin()
        {
            if (this.NeedMapObjectJoin)
            {
                // OnlyWithGeometry makes all three map joins inner, which drops plots without a
                // map object; otherwise they are left outer joins and those rows stay.
                var joinType = this.OnlyWithGeometry ? QueryBuilderJoinTypes.INNER_JOIN : QueryBuilderJoinTypes.LEFT_OUTER_JOIN;
                _impl.Join(1, joinType, "PV.Plot", "MapObjectId", "PV.MapObject", "Id", null, null);
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.Join(2, joinType, "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
                }

                if (NeedObjectBusinessKindJoin)
                {
                    _impl.Join(2, joinType, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id", null, null);
                }
            }
        }
        
        private void BuildWhere()
        {
            _impl.WhereClause("PV.FertiPlot");
            _impl.WhereCondition("PV.FertiPlot", "Id", this.Ids, false);
            _impl.WhereCondition("PV.FertiPlot", "FarmId", this.FarmIds, false);

            _impl.WhereCondition("PV.FertiPlot", "HarvestYearId", this.HarvestYearIds, false);

            _impl.WhereCondition("PV.FertiPlot", "CropId", this.CropIds, false);
            _impl.WhereCondition("PV.FertiPlot", "VarietyId", this.VarietyIds, false);
            _impl.WhereCondition("PV.FertiPlot", "CityId", this.CityIds, false);
            // Reads PV.FertiPlotOAD, which BuildFrom joins whenever OADFertilizingIds is
            // non-empty.
            _impl.WhereCondition("PV.FertiPlotOAD", "OADFertilizingId", this.OADFertilizingIds, false);

            if (this.SheetId.HasValue)
            {
                // The subquery lists the ids of sheets whose business kind is FertilizingPlot; the
                // enum is cast to int, so its number is written into the SQL text rather than
                // passed as a parameter.
                var g = string.Format(@"SELECT S.Id
            FROM PV.SheetBusinessKind SBK
            INNER JOIN PV.Sheet S ON (S.SheetBusinessKindId = SBK.Id)
            WHERE SBK.SheetBusinessKindKindId = {0}",
        (int)SheetBusinessKindKind.FertilizingPlot);
                // PV.MapObject is available here because a SheetId value forces NeedMapObjectJoin.
                _impl.WhereCondition("PV.MapObject", "SheetId", g);
            }

            _impl.WhereCondition("PV.Plot", "MapObjectId", this.MapObjectIds, false);

            // Same test as in NeedFarmJoin, so PV.Farm is always joined when this condition is
            // written.
            if (FarmGroupIds != null && FarmGroupIds.Count > 0)
            {
                _impl.WhereCondition("PV.Farm", "FarmGroupId", this.FarmGroupIds, false);
            }

            if (this.GeometryBounding.HasValue)
            {
                // The intersection test reads PV.MapObject, which NeedMapObjectJoin forces when
                // GeometryBounding is set; index 0 ties the SQL to its rectangle parameters.
                _impl.AppendIndent(this.Indent + 1);
                _impl.Append("AND {0}\n", MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 0));
                _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(this.GeometryBounding.Value, 0));
            }

            // When the map join exists and OnlyWithGeometry is set, the inner join already does
            // the filtering; without the join, this column test does it.
            if (!this.NeedMapObjectJoin && this.OnlyWithGeometry)
            {
                _impl.AppendLine("AND PV.Plot.MapObjectId IS NOT NULL");
            }
        }




        ////////////////////// NEED //////////////////////////
        private bool NeedTable(string tableName)
        {
            // A table counts as needed if either the selected or the sorting expressions use it,
            // whether by table name or by alias.
            return this.Fields.IsTableUsed(tableName) || this.SortingFields.IsTableUsed(tableName);
        }
        /// <summary>
        /// The SheetId and GeometryBounding conditions read PV.MapObject, and the spatial reference
        /// and business kind joins are made from it, so each of these forces this join.
        /// </summary>
        private bool NeedMapObjectJoin
        {
            get
            {
                return this.SheetId.HasValue ||
                    this.GeometryBounding.HasValue ||
                    this.NeedTable("PV.MapObject") ||
                    this.NeedSpatialReferenceSystemJoin ||
                    this.NeedObjectBusinessKindJoin;
            }
        }

        private bool NeedObjectBusinessKindJoin
        {
            get
            {
                return this.NeedTable("PV.ObjectBusinessKind");
            }
        }

        private bool NeedSpatialReferenceSystemJoin
        {
            get
            {
                return this.NeedTable("PV_System.SpatialReferenceSystem");
            }
        }

        private bool NeedFarmJoin
        {
            get
            {
                // && binds tighter than ||, so this is true for a non-empty FarmGroupIds or when
                // PV.Farm columns are used.
                return this.FarmGroupIds != null && this.FarmGroupIds.Count > 0 || this.NeedTable("PV.Farm");
            }
        }

        private bool NeedThirdJoin
        {
            get
            {
                return this.NeedTable("PV.Third");
            }
        }

        private bool NeedHarvestVarietyJoin
        {
            get
            {
                return this.NeedTable("HarvestVariety");
            }
        }

        private bool NeedCropJoin
        {
            get
            {
                return this.NeedTable("Crop");
            }
        }

        private bool NeedHarvestJoin
        {
            get
            {
                return this.NeedTable("HarvestCrop");
            }
        }

        private bool NeedVarietyJoin
        {
            get
            {
                return this.NeedTable("PV.Variety");
            }
        }

        private bool NeedCityJoin
        {
            get
            {
                // Location is joined from PV.City, so needing Location also means needing City.
                return this.NeedTable("PV.City") || this.NeedLocationJoin;
            }
        }
        private bool NeedLocationJoin
        {
            get
            {
                return this.NeedTable("PV.Location");
            }
        }

        private bool NeedIsletJoin
        {
            get
            {
                return this.NeedTable("PV.Islet");
            }
        }

        private bool NeedSoilKindJoin
        {
            get
            {
                // Needing SoilKind_Aspect also joins PV.SoilKind.
                return this.NeedTable("PV.SoilKind") || this.NeedSoilKindAspectJoin;
            }
        }

        private bool NeedSoilKindAspectJoin
        {
            get
            {
                return this.NeedTable("PV.SoilKind_Aspect");
            }
        }

        private bool NeedFertiPlotDescriptionJoin
        {
            get
            {
                return this.NeedTable("PV.FertiPlotDescription");
            }
        }

        private bool NeedOADFertilizingJoin
        {
            get
            {
                // True for the OADFertilizingIds condition and for the Aspect join, since both
                // read PV.FertiPlotOAD and only this join brings that table in.
                return this.NeedTable("PV.OADFertilizing") ||
                       (this.OADFertilizingIds != null && this.OADFertilizingIds.Count > 0) ||
                       this.NeedOADFertilizingAspectJoin;
            }
        }

        private bool NeedOADFertilizingAspectJoin
        {
            get
            {
                return this.NeedTable("PV.OADFertilizing_Aspect");
            }
        }

        private bool NeedPrevUndersownCropJoin
        {
            get
            {
                return this.NeedTable("PrevUndersownCrop");
            }
        }

        private bool NeedPrevUndersownHarvestJoin
        {
            get
            {
                return this.NeedTable("HarvestPrevUndersownCrop");
            }
        }
        private bool NeedPreviousCropJoin
        {
            get
            {
                return this.NeedTable("PreviousCrop");
            }
        }

        private bool NeedPreviousHarvestJoin
        {
            get
            {
                return this.NeedTable("HarvestPreviousCrop");
            }
        }

        private bool NeedNextUndersownHarvestJoin
        {
            get
            {
                return this.NeedTable("HarvestNextUndersownCrop");
            }
        }

        private bool NeedObjectiveYieldUnitJoin
        {
            get
            {
                // Matches the alias written by hand in BuildFrom's ObjectiveYieldUnit join.
                return this.NeedTable("ObjectiveYieldUnit");
            }
        }

        private bool NeedPVPlotKindJoin
        {
            get
            {
                return this.NeedTable("PV_System.PVPlotKind");
            }
        }
    }
}
