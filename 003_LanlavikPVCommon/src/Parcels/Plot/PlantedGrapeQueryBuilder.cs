/*
 * Builds a parameterised SQL SELECT over PV.PlantedGrape from a set of filter properties and two
 * expression collections. Build resets a shared QueryBuilderHelper, then BuildSelect, BuildFrom,
 * BuildWhere and BuildOrderBy each write into the helper's StringBuilder in turn. After each step
 * the text is captured into Select, From, Where or OrderBy and the builder is cleared. Joins are
 * added only when a Need* property finds that a selected field reads the table or a filter
 * references its columns. SQL parameters collect in the helper and are exposed through Params and
 * CopyParams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Construction d'une requête SQL pour les parcelles viticoles (ParcellePlanté).
    /// </summary>
    public class PlantedGrapeQueryBuilder
    {
        /// <summary>
        /// Shared by every Build* step: it owns the StringBuilder, the indent level and the
        /// parameter list, so the clause steps must run one after another on the same instance.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        #region -- Paramètres d'interrogation --

        /// <summary>
        /// A null list means the filter is off. A non-null list also counts as active in the Need*
        /// properties, which is how the table its column lives on gets joined.
        /// </summary>
        public IList<Guid> Ids { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> HarvestYearIds { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public IList<Guid> PlotIds { get; set; }
        /// <summary>
        /// When set, only plots whose sowing-to-harvest or destruction window contains this date
        /// are kept; the full condition is written at the end of BuildWhere.
        /// </summary>
        public Nullable<DateTime> PlotDate { get; set; }
        public IList<Guid> PlotCropIds { get; set; }
        public IList<Guid> PlotPACCropIds { get; set; }
        public IList<Guid> PlotVarietyIds { get; set; }
        public IList<Guid> PlotIsletIds { get; set; }
        public IList<Guid> PlotSupportIds { get; set; }
        /// <summary>
        /// City ids are strings, unlike the Guid lists around them, and are passed unchanged to
        /// WhereCondition.
        /// </summary>
        public IList<string> PlotCityIds { get; set; }
        public IList<Guid> PlotOADFertilizingIds { get; set; }
        public List<Guid> PlotSpecificationIds { get; set; }
        public AreaFilter PlotArea { get; set; }
        public Nullable<Guid> SheetId { get; set; }
        /// <summary>
        /// Passed as is to SelectClause; the constructor sets it to -1 and SelectClause decides
        /// what that value does.
        /// </summary>
        public int MaxRecord { get; set; }
        /// <summary>
        /// Compared with a strict greater-than on PV.PlantedGrape.Id, so the row whose Id equals
        /// MinId is itself excluded.
        /// </summary>
        public Nullable<Guid> MinId { get; set; }
        public Nullable<Guid> MinMapObjectId { get; set; }
        /// <summary>
        /// Sélection uniquement les parcelles ayant une géométrie.
        /// </summary>
        public bool OnlyWithGeometry { get; set; }
        /// <summary>
        /// Distinct on all SELECT
        /// </summary>
        public bool Distinct { get; set; }

        #endregion

        #region --ExpressionCollection --
        /// <summary>
        /// Selected expressions; besides the SELECT list, they decide through NeedTable which
        /// lookup tables get joined.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }
        /// <summary>
        /// Used only for ORDER BY; the Need* properties do not inspect it.
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; }
        #endregion

        #region -- Build Requirements --

        private bool NeedTable(string tableName)
        {
            // Table usage is read from Fields only, by the table's full schema-qualified name,
            // e.g. "PV_System.CutKind".
            return this.Fields.IsTableUsed(tableName);
        }
        /// <summary>
        /// Make a join with PV.Plot table if needed.
        /// </summary>
        public bool NeedPlotJoin
        {
            get
            {
                // The Farm, Harvest and Variety joins hang off PV.Plot, so needing any of them
                // forces the Plot join. Each Plot column filter used in BuildWhere (FarmIds,
                // HarvestYearIds, CropIds, …) also forces it. PlotIds is absent because it filters
                // PV.PlantedGrape.PlotId.
                return this.NeedTable("PV.Plot")
                    || this.NeedFarmJoin
                    || this.NeedHarvestJoin
                    || this.NeedVarietyJoin
                    || this.FarmIds != null
                    || this.HarvestYearIds != null
                    || this.PlotCropIds != null
                    || this.PlotVarietyIds != null
                    || this.PlotIsletIds != null
                    || this.PlotCityIds != null
                    || this.PlotOADFertilizingIds != null
                    || this.PlotSupportIds != null
                    || this.PlotArea != null
                    || this.PlotDate.HasValue;
            }

        }
        /// <summary>
        /// Make a LEFT OUTER JOIN with PV.PlotPAC table if needed.
        /// </summary>
        public bool NeedPlotPACJoin
        {
            // PACCropIds is filtered on PV.PlotPAC.PACCropId in BuildWhere, so a non-null list
            // forces this join even when no PlotPAC field is selected.
            get { return this.NeedTable("PV.PlotPAC") || this.PlotPACCropIds != null; }
        }
        /// <summary>
        /// Make a join with PV.Harvest table if needed.
        /// </summary>
        public bool NeedHarvestJoin
        {
            get { return this.NeedTable("PV.Harvest"); }
        }
        private bool NeedVarietyJoin
        {
            get { return this.NeedTable("PV.Variety"); }
        }
        private bool NeedRootstockJoin
        {
            get { return this.NeedTable("PV.Rootstock"); }
        }
        private bool NeedClaimJoin
        {
            get { return this.NeedTable("PV.Claim"); }
        }
        private bool NeedNamingJoin
        {
            get { return this.NeedTable("PV.Naming"); }
        }
        private bool NeedMapObjectJoin
        {
            // SheetId is filtered on PV.MapObject, and the spatial reference system and business
            // kind tables join through PV.MapObject, so each of these forces the MapObject join.
            get { return this.NeedTable("PV.MapObject") || this.NeedSpatialReferenceSystemJoin || this.NeedObjectBusinessKindJoin || this.SheetId.HasValue; }
        }
        private bool NeedFarmJoin
        {
            get
            {
                // FarmGroupIds is filtered on PV.Farm.FarmGroupId, which is reachable only through
                // this join.
                return this.NeedTable("PV.Farm") || this.FarmGroupIds != null;
            }
        }
        private bool NeedObjectBusinessKindJoin
        {
            get { return this.NeedTable("PV.ObjectBusinessKind"); }
        }
        private bool NeedSpatialReferenceSystemJoin
        {
            get { return this.NeedTable("PV_System.SpatialReferenceSystem"); }
        }
        private bool NeedTrellisingKindJoin
        {
            get { return this.NeedTable("PV_System.TrellisingKind"); }
        }
        private bool NeedCutKindJoin
        {
            get { return this.NeedTable("PV_System.CutKind"); }
        }
        private bool NeedGrassingKindJoin
        {
            // Selecting an aspect column also brings in the GrassingKind table join.
            get { return this.NeedTable("PV_System.GrassingKind") || this.NeedGrassingKindAspectJoin; }
        }
        private bool NeedGrassingKindAspectJoin
        {
            get { return this.NeedTable("PV.GrassingKind_Aspect"); }
        }
        private bool NeedSituationJoin
        {
            get { return this.NeedTable("PV_System.Situation"); }
        }
        #endregion

        #region -- Sortie --

        /// <summary>
        /// Préfixe pour les alias de paramêtres dans query string.
        /// </summary>
        public string KeywordsPrefix
        {
            // Delegated to the helper, so the prefix applies to whatever parameter aliases the
            // helper generates.
            get { return this._impl.KeywordsPrefix; }
            set { this._impl.KeywordsPrefix = value; }
        }
        /// <summary>
        /// Requete SQL de type SELECT
        /// </summary>
        public string Select { get; private set; }
        /// <summary>
        /// Requete SQL de type INNER JOIN / LEFT OUTER JOIN
        /// </summary>
        public string From { get; private set; }
        /// <summary>
        /// Requete SQL de type WHERE
        /// </summary>
        public string Where { get; private set; }
        /// <summary>
        /// Requete SQL de type ORDER BY
        /// </summary>
        public string OrderBy { get; private set; }
        /// <summary>
        /// Requete SQL de type SELECT
        /// </summary>
        public string Query
        {
            // Only meaningful after Build. Before that, all four parts are null, and C# string
            // concatenation turns them into an empty string.
            get { return this.Select + this.From + this.Where + this.OrderBy; }
        }
        /// <summary>
        /// Paramêtres de la requête SQL.
        /// </summary>
        public List<Microsoft.Data.SqlClient.SqlParameter> Params
        {
            // Filled during Build; BuildWhere appends @SpecificationIds and @FilterDate to it
            // directly.
            get { return this._impl.Params; }
        }
        /// <summary>
        /// Copie les paramêtres de la requête SQL dans <paramref name="dst"/>.
        /// </summary>
        /// <param name="dst"></param>
        public void CopyParams(IList dst)
        {
            this._impl.CopyParams(dst);
        }
        #endregion

        #region -- Constructor (De base PV) --
        public PlantedGrapeQueryBuilder()
        {
            // The helper must exist before KeywordsPrefix is assigned below, since that setter
            // writes through to it.
            this._impl = new QueryBuilderHelper();
            this.Fields = new QueriedExpressionCollection();
            this.SortingFields = new QueriedExpressionCollection();
            this.KeywordsPrefix = string.Empty;
            this.MaxRecord = -1;
            this.MinId = null;
            this.MinMapObjectId = null;
        }
        #endregion

        #region -- Build -- (méthods en white box... )

        private void BuildSelect()
        {
            this._impl.SelectClause(this.Fields, this.MaxRecord, Distinct);
        }

        private void BuildFrom()
        {
            // Fetched once and reused for every PV_System lookup join; PV.MapObject and
            // PV.ObjectBusinessKind use the current domain id instead.
            int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            this._impl.FromClause("PV.PlantedGrape");

            if (this.NeedMapObjectJoin)
            {
                int domainId = SqlQueryService.GetCurrentDomainId();
                // With OnlyWithGeometry, an inner join drops planted grapes with no map object.
                // The two joins chained off MapObject reuse the same join type.
                QueryBuilderJoinTypes joinType = this.OnlyWithGeometry ? QueryBuilderJoinTypes.Inner : QueryBuilderJoinTypes.LeftOuter;

                // The first argument is 1 for joins from PV.PlantedGrape and 2 for joins from an
                // already-joined table (PV.MapObject, PV.Plot).
                this._impl.Join(1, joinType, "PV.PlantedGrape", "MapObjectId", "PV.MapObject", "Id", domainId: domainId);
                if (this.NeedSpatialReferenceSystemJoin)
                {
                    this._impl.Join(2, joinType, "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", domainId: lanlavikDomainId);
                }
                if (this.NeedObjectBusinessKindJoin)
                {
                    this._impl.Join(2, joinType, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id", domainId: domainId);
                }
            }
            if (this.NeedPlotJoin)
            {
                // Inner join: whenever a Plot field or Plot filter is in play, planted grapes
                // without a matching PV.Plot row disappear from the result.
                this._impl.InnerJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.PlotId), "PV.Plot", nameof(Plot.Id));
                if (this.NeedFarmJoin)
                    this._impl.InnerJoin(2, "PV.Plot", nameof(Plot.FarmId), "PV.Farm", nameof(Model.Farm.FarmId));
                if (this.NeedHarvestJoin)
                    this._impl.LeftOuterJoin(2, "PV.Plot", nameof(Plot.VarietyId), "PV.Harvest", nameof(Model.Harvest.Id));
                if (this.NeedVarietyJoin)
                    this._impl.LeftOuterJoin(2, "PV.Plot", nameof(Plot.VarietyId), "PV.Variety", nameof(Variety.VarietyId));
            }
            if (this.NeedPlotPACJoin)
            {
                // Left outer, so rows without a PlotPAC still appear unless the PACCropIds
                // condition in BuildWhere removes them.
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.PlotId), "PV.PlotPAC", nameof(PlotPAC.PlotPACId));
            }
            if (this.NeedRootstockJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.RootstockId), "PV.Rootstock", nameof(Rootstock.Id));
            }
            if (this.NeedClaimJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.ClaimId), "PV.Claim", nameof(Model.Claim.Id));
            }
            if (this.NeedNamingJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.NamingId), "PV.Naming", nameof(Naming.Id));
            }
            if (this.NeedTrellisingKindJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.TrellisingKindId), "PV_System.TrellisingKind", nameof(TrellisingKind.Id), domainId: lanlavikDomainId);
            }
            if (this.NeedCutKindJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.CutKindId), "PV_System.CutKind", nameof(CutKind.Id), domainId: lanlavikDomainId);
            }
            if (this.NeedGrassingKindJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.GrassingKindId), "PV_System.GrassingKind", nameof(GrassingKind.Id), domainId: lanlavikDomainId);
            }
            if (this.NeedGrassingKindAspectJoin)
            {
                // Joined directly from PlantedGrape.GrassingKindId, not through the
                // PV_System.GrassingKind table.
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.GrassingKindId), "PV.GrassingKind_Aspect", nameof(GrassingKind_Aspect.GrassingKindId));
            }
            if (this.NeedSituationJoin)
            {
                this._impl.LeftOuterJoin(1, "PV.PlantedGrape", nameof(PlantedGrape.SituationId), "PV_System.Situation", nameof(Model.Situation.Id), domainId: lanlavikDomainId);
            }
        }

        private void BuildWhere()
        {
            // Opens the WHERE on PV.PlantedGrape; every condition below is appended after it.
            this._impl.WhereClause("PV.PlantedGrape");

            this._impl.WhereCondition("PV.PlantedGrape", "Id", this.MinId, QueryBuilderCompOperators.Greater, "@MinId");
            // Same strict greater-than as MinId, applied to MapObjectId under @MinMapObjectId.
            this._impl.WhereCondition("PV.PlantedGrape", "MapObjectId", this.MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");

            // Filtre sur SheetId
            this._impl.WhereCondition("PV.MapObject", "SheetId", this.SheetId);

            // Filtre sur ParcelId
            this._impl.WhereCondition("PV.PlantedGrape", "Id", this.Ids);

            // Filtre sur MapObjectId
            this._impl.WhereCondition("PV.PlantedGrape", "MapObjectId", this.MapObjectIds);

            // Filtre sur HarvestYearId
            this._impl.WhereCondition("PV.Plot", nameof(Plot.HarvestYearId), this.HarvestYearIds);

            // Filtre sur FarmGroupId
            this._impl.WhereCondition("PV.Farm", nameof(Model.Farm.FarmGroupId), this.FarmGroupIds);

            // Filtre sur FarmId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.FarmId), this.FarmIds);
            // Filters the PlantedGrape foreign key itself, so it works without the PV.Plot join.
            this._impl.WhereCondition("PV.PlantedGrape", nameof(Model.PlantedGrape.PlotId), this.PlotIds);

            // Filtre sur CropId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.CropId), this.PlotCropIds);

            // Filtre sur VarietyId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.VarietyId), this.PlotVarietyIds);

            // Filtre sur PACCropId
            this._impl.WhereCondition("PV.PlotPAC", nameof(Model.PlotPAC.PACCropId), this.PlotPACCropIds);

            // Filtre sur IsletId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.IsletId), this.PlotIsletIds);

            // Filtre sur SupportId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.SupportId), this.PlotSupportIds);

            // Filtre sur CityId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.CityId), this.PlotCityIds);

            // Filtre sur PlotOADFertilizingId
            this._impl.WhereCondition("PV.Plot", nameof(Model.Plot.OADFertilizingId), this.PlotOADFertilizingIds);

            // Filtre sur PlotSpecificationId
            if (this.PlotSpecificationIds != null)
            {
                this._impl.AppendIndent(this._impl.Indent + 1);
                // Keeps planted grapes whose plot is linked, in PV.Specification_Plot for
                // @DomainId, to at least one id in the @SpecificationIds table parameter.
                this._impl.AppendLine("AND PV.PlantedGrape.PlotId IN (SELECT SP.PlotId FROM @SpecificationIds Ids INNER JOIN PV.Specification_Plot SP ON SP.DomainId = @DomainId AND Ids.id = SP.SpecificationId)");

                // Added to the same Params list the helper uses, so Params and CopyParams return
                // it with the other parameters.
                this._impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", this.PlotSpecificationIds));
            }

            // Filtre sur PlotArea
            if (this.PlotArea != null)
            {
                // AreaFilterQueryHelper produces the conditions for the PV.Plot.Surface column
                // (nameof(Model.Plot) gives "Plot"). Each condition is prefixed with " AND " and
                // written on its own line, one indent deeper than the current level.
                foreach (string condition in AreaFilterQueryHelper.Conditions(this.PlotArea, $"PV.{nameof(Model.Plot)}.Surface").Select(str => " AND " + str))
                {
                    this._impl.AppendIndent(this._impl.Indent + 1);
                    this._impl.AppendLine(condition);
                }
            }

            // Filtre sur PlotDate
            if (this.PlotDate.HasValue)
            {
                // A plot is active on @FilterDate when it has started and has not ended. Started
                // means SowingDate, or EstimatedSowingDate when there is no SowingDate, falls on
                // or before the date. Not ended means any of these falls on or after it:
                // HarvestingDate (else EstimatedHarvestDate) or DestructionDate (else
                // EstimatedDestructionDate). For example, with no SowingDate, an
                // EstimatedSowingDate before the filter date satisfies the first group.
                this._impl.AppendLine(@"
    AND ((PV.Plot.SowingDate IS NOT NULL AND PV.Plot.SowingDate <= @FilterDate) OR 
        (PV.Plot.SowingDate IS NULL AND PV.Plot.EstimatedSowingDate IS NOT NULL AND PV.Plot.EstimatedSowingDate <= @FilterDate))
    AND ((PV.Plot.HarvestingDate IS NOT NULL AND PV.Plot.HarvestingDate >= @FilterDate) OR 
        (PV.Plot.HarvestingDate IS NULL AND PV.Plot.EstimatedHarvestDate IS NOT NULL AND PV.Plot.EstimatedHarvestDate >= @FilterDate) OR 
        (PV.Plot.DestructionDate IS NOT NULL AND PV.Plot.DestructionDate >= @FilterDate) OR 
        (PV.Plot.DestructionDate IS NULL AND PV.Plot.EstimatedDestructionDate IS NOT NULL AND PV.Plot.EstimatedDestructionDate >= @FilterDate))
");
                // Date parameter matching the @FilterDate placeholder written just above.
                this._impl.Params.Add(SqlQueryService.CreateDateParameter("@FilterDate", this.PlotDate.Value));
            }
            // When MapObject is not joined, the inner join chosen in BuildFrom cannot enforce
            // OnlyWithGeometry, so a null check on the foreign key does it instead.
            if (!this.NeedMapObjectJoin && OnlyWithGeometry)
            {
                this._impl.AppendIndent(1);
                this._impl.AppendLine("AND PV.PlantedGrape.MapObjectId IS NOT NULL");
            }
        }

        private void BuildOrderBy()
        {
            this._impl.OrderByClause(this.SortingFields);
        }

        public void Build()
        {
            // Resets the helper before anything is written, so this Build starts from the helper's
            // initial state.
            this._impl.Reset();

            this.BuildSelect();
            // Each clause is captured and the builder cleared before the next step, so Select,
            // From, Where and OrderBy each hold only their own text.
            this.Select = this._impl.Sb.ToString();
            this._impl.Sb.Clear();

            this.BuildFrom();
            this.From = this._impl.Sb.ToString();
            this._impl.Sb.Clear();

            // WHERE runs after FROM; Params then contains whatever parameters BuildWhere added.
            this.BuildWhere();
            this.Where = this._impl.Sb.ToString();
            this._impl.Sb.Clear();

            this.BuildOrderBy();
            this.OrderBy = this._impl.Sb.ToString();
            this._impl.Sb.Clear();
        }
        #endregion
    }
}
