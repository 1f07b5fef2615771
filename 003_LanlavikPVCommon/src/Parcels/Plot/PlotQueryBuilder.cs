/*
 * Builds a T-SQL query over PV.Plot from optional filter properties and two expression
 * collections, Fields and SortingFields. Build resets the shared QueryBuilderHelper, then writes
 * the SELECT, FROM, WHERE and ORDER BY parts one after another into the helper's StringBuilder and
 * stores each part in its own property. Query concatenates those parts, and Params holds the SQL
 * parameters added along the way. FROM adds a join only when a Need property reports that Fields
 * or SortingFields reference the table or alias, or that a set filter reads it. When
 * CropCycleComplete is set and a per-plot filter is present, WHERE nests a second builder that
 * selects the main plot ids of the matching plots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Holds the filter state and the built clause strings. One instance can be built several
    /// times; each Build overwrites Select, From, Where and OrderBy from the current property
    /// values.
    /// </summary>
    public class PlotQueryBuilder
    {
        /// <summary>
        /// Owns the StringBuilder, the indentation, the keyword prefix and the parameter list.
        /// Every clause method and every delegating property works on this one instance, so the
        /// clause methods must run in Build's order, with each part read out before the next is
        /// written.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        #region Public properties
        /// <summary>
        /// Base indentation forwarded to the helper. The nested main-plot subquery is created with
        /// this value plus 2, so its text sits inside the outer IN ( ... ) block.
        /// </summary>
        public int Indent
        {
            get { return _impl.Indent; }
            set { _impl.Indent = value; }
        }

        /// <summary>
        /// When true and any filter tested by HaveToFilterOnMainPlotIdInSubquery is set, WHERE
        /// keeps every plot whose MainPlotId matches that of a filtered plot, not only the filtered
        /// plots. ShallowCopyFiltering does not copy it, so the nested builder always sees false.
        /// </summary>
        public bool CropCycleComplete { get; set; }

        /// <summary>
        /// Liste des ids des parcelles a tester. Si null (par défaut), on ne filtre pas par id de parcelle
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// Liste des ids des supports des parcelles a tester. Si null (par défaut), on ne filtre pas par id du support de parcelle
        /// </summary>
        public IList<Guid> SupportIds { get; set; }

        /// <summary>
        /// Liste des ids des parcelles principales a tester. Si null (par défaut), on ne filtre pas par id de parcelle principale
        /// </summary>
        public IList<Guid> MainPlotIds { get; set; }

        /// <summary> Liste des Ids des groupes d'Exploitations où chercher les parcelles </summary>
        public IList<Guid> FarmGroupIds { get; set; }

        /// <summary> Liste des campagnes pour les parcelles à rechercher </summary>
        public IList<Guid> HarvestYearIds { get; set; }

        /// <summary> Liste des noms identifiant que l'on test pour les parcelles </summary>
        public IList<string> BlockNumbers { get; set; }

        /// <summary> Liste des Ids des ilots de GC1 pour lesquelles on recherche </summary>
        public IList<Guid> IsletIds { get; set; }

        /// <summary> Liste des Ids des communes de GC1 pour lesquelles on recherche </summary>
        public IList<string> CityIds { get; set; }

        /// <summary> Liste des Ids des lignes de fertilisation raisonnée pour lesquelles on recherche </summary>
        public IList<Guid> OADFertilizingIds { get; set; }

        /// <summary> Liste des Ids des cultures PAC </summary>
        public IList<Guid> PACCropIds { get; set; }

        /// <summary> Liste des Ids des Spécification FAO bio pour lesquelles on recherche </summary>
        public IList<Guid> SpecificationIds { get; set; }

        /// <summary> Types de parcelles à rechercher </summary>
        public PVPlotKinds Kinds { get; set; }

        /// <summary> Date à laquelle la parcelle existait </summary>
        public DateTime? Date { get; set; }

        /// <summary> Filtre pour les surfaces des parcelles </summary>
        public AreaFilter Area { get; set; }

        /// <summary> Liste des ids des Exploitations où chercher les parcelles </summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary> Liste des Ids des objets cartographiques des parcelles </summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary> Liste des Ids des cultures chez chaque exploitation pour les parcelles à rechercher </summary>
        public IList<Guid> CropIds { get; set; }

        public IList<Guid> VarietyIds { get; set; }

        /// <summary> Si vrai, permet de rechercher les parcelles avec l'ident de la logique de plurispé non défini. </summary>
        public bool AssociatedSpecificationPlotPACNull { get; set; }

        /// <summary> Liste des Ids des parcelles associées </summary>
        public IList<Guid> AssociatedSpecificationPlotPACIds { get; set; }

        /// <summary> Boite à intersecter avec les objet des parcelles </summary>
        public Rectangle2d? GeometryBounding { get; set; }

        /// <summary> Permet de rechercher uniquement les parcelles qui ont un objet associé </summary>
        public bool OnlyWithGeometry { get; set; }

        /// <summary> Id de la prairie </summary>
        public Guid? SheetId { get; set; }

        /// <summary> Indique le nombre maximal d'enregistrements a renvoyé. Vaut -1 si tous </summary>
        public int MaxRecord { get; set; } = -1;

        /// <summary> Valeur minimale de l'id renvoyé. Ignoré si null </summary>
        public Guid? MinId { get; set; }

        /// <summary> Valeur minimale de l'id de l'objet géographique. Ignoré si null </summary>
        public Guid? MinMapObjectId { get; set; }

        /// <summary>
        /// Copies the filter and paging properties from src to dst, except CropCycleComplete. List
        /// properties are assigned by reference, so both builders share the same list instances and
        /// a change to one list is seen by both. Fields, SortingFields, Distinct, DomainId and
        /// Indent are not copied, so dst keeps its own select list and indentation.
        /// </summary>
        private static void ShallowCopyFiltering(PlotQueryBuilder src, PlotQueryBuilder dst)
        {
            dst.Ids = src.Ids;
            dst.SupportIds = src.SupportIds;
            dst.MainPlotIds = src.MainPlotIds;
            dst.FarmGroupIds = src.FarmGroupIds;
            dst.HarvestYearIds = src.HarvestYearIds;
            dst.BlockNumbers = src.BlockNumbers;
            dst.IsletIds = src.IsletIds;
            dst.CityIds = src.CityIds;
            dst.OADFertilizingIds = src.OADFertilizingIds;
            dst.PACCropIds = src.PACCropIds;
            dst.SpecificationIds = src.SpecificationIds;
            dst.Kinds = src.Kinds;
            dst.Date = src.Date;
            dst.Area = src.Area;
            dst.FarmIds = src.FarmIds;
            dst.MapObjectIds = src.MapObjectIds;
            dst.CropIds = src.CropIds;
            dst.VarietyIds = src.VarietyIds;
            dst.AssociatedSpecificationPlotPACNull = src.AssociatedSpecificationPlotPACNull;
            dst.AssociatedSpecificationPlotPACIds = src.AssociatedSpecificationPlotPACIds;
            dst.GeometryBounding = src.GeometryBounding;
            dst.OnlyWithGeometry = src.OnlyWithGeometry;
            dst.SheetId = src.SheetId;
            dst.MaxRecord = src.MaxRecord;
            dst.MinId = src.MinId;
            dst.MinMapObjectId = src.MinMapObjectId;
        }

        /// <summary>
        /// Champs à récupérer par la requête.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; } = new QueriedExpressionCollection();

        /// <summary>
        /// Expressions for ORDER BY. Their tables count in NeedTable and BuildJoinHistory just like
        /// those in Fields, so sorting on a column of a joined table is enough to make that join
        /// appear.
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; } = new QueriedExpressionCollection();

        /// <summary>
        /// La requête doit elle contenir DISTINCT
        /// </summary>
        public bool Distinct { get; set; }

        /// <summary>
        /// Préfixe pour les mots clés (GROUP BY, ORDER BY)
        /// </summary>
        public string KeywordsPrefix
        {
            // Forwarded to the helper, which prefixes the GROUP BY and ORDER BY keywords with it.
            get => _impl.KeywordsPrefix;
            set => _impl.KeywordsPrefix = value;
        }

        /// <summary>
        /// Clause de selection + une éventuelle partie propre à la sous classe
        /// </summary>
        public string Select { get; private set; }

        /// <summary>
        /// Clause from + une éventuelle partie propre à la sous classe
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// Clause where + une éventuelle partie propre à la sous classe
        /// </summary>
        public string Where { get; private set; }

        /// <summary>
        /// Clause order by + une éventuelle partie propre à la sous classe
        /// </summary>
        public string OrderBy { get; private set; }

        /// <summary>
        /// Retourne la concaténation de Select + From + Where + OrderBy. Appeler Build si on ne l'a pas fait avant
        /// </summary>
        public string Query => Select + From + Where + OrderBy;

        /// <summary>
        /// Liste de params utilisés dans From ou Where. A ne pas modifier. Utiliser CopyParams si besoin
        /// </summary>
        public List<SqlParameter> Params => _impl.Params;

        /// <summary>
        /// Défini par SetDomainId. Null si ce n'est pas appelé
        /// </summary>
        public int? DomainId { get; private set; }
        #endregion

        /// <summary>
        /// Constructeur par défaut. Configure la requête avec des valeurs par défaut.
        /// </summary>
        public PlotQueryBuilder() => _impl = new QueryBuilderHelper();

        /// <summary>
        /// Overrides the domain that BuildWhere filters on. If it is null,
        /// SqlQueryService.GetCurrentDomainId() is read when Build runs.
        /// </summary>
        public void SetDomainId(int? domainId) => DomainId = domainId;

        /// <summary>Applies the filter to the query, outside a synchronisation (see <see cref="PlotFilterHelper.SetFilterNoSync"/>).</summary>
        public void SetFilterNoSync(Lanlavik.PV.Common.BusinessFilter.FilterBase filter) => PlotFilterHelper.SetFilterNoSync(this, filter);

        /// <summary>
        /// Hands the helper's parameters to dst through the helper. This is the route the Params
        /// comment points to when a separate list is needed.
        /// </summary>
        public void CopyParams(IList dst) => _impl.CopyParams(dst);

        /// <summary>
        /// Construit la requête à partir des propriété de l'objet courant. Les propriété alimentent les properties From, Where, Select, OrderBy et Params
        /// </summary>
        public void Build()
        {
            // Resets the helper before the four clauses are written. After each clause, its text
            // is read from the shared StringBuilder and the builder is cleared, so the next clause
            // starts empty.
            _impl.Reset();

            BuildSelect();
            Select = _impl.Sb.ToString();
            _impl.Sb.Clear();

            BuildFrom();
            From = _impl.Sb.ToString();
            _impl.Sb.Clear();

            // WHERE is built after FROM. It adds to Params and, in the main-plot case, merges in
            // the parameters of a complete nested query.
            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear();

            BuildOrderBy();
            OrderBy = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        /// <summary>
        /// Construit la clause SELECT 
        /// </summary>
        public void BuildSelect()
        {
            // Passes Fields, MaxRecord and Distinct to the helper. A MaxRecord of -1 stands for
            // all rows, and the nested subquery relies on that value.
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }

        /// <summary>
        /// Construit la clause FROM 
        /// </summary>
        public void BuildFrom()
        {
            // PV.Plot is always the root table. Each join below is guarded by a Need property, so
            // an unreferenced table adds no join. The first argument is the indentation level: 1
            // for tables joined from PV.Plot, 2 for tables reached through an already joined
            // table.
            _impl.FromClause("PV.Plot");
            if (NeedFarmJoin)
            {
                // Inner join, so plots whose FarmId matches no farm row are dropped. FarmGroupIds
                // also forces this join, because the farm group condition in WHERE reads PV.Farm.
                _impl.InnerJoin(1, "PV.Plot", nameof(PlotFieldNames.FarmId), "PV.Farm", "FarmId");
            }

            if (NeedThirdJoin)
            {
                // PV.Third is joined on the same FarmId column used for PV.Farm, matched to
                // Third.Id.
                _impl.InnerJoin(1, "PV.Plot", nameof(PlotFieldNames.FarmId), "PV.Third", "Id");
            }

            if (NeedCropJoin)
            {
                // PV.Crop and PV.Harvest are both reached through the plot's CropId. Left outer
                // joins keep plots whose CropId has no match.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.CropId), "PV.Crop", "CropId");
            }
            if (NeedHarvestJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.CropId), "PV.Harvest", "Id");
            }

            if (NeedHarvestYearJoin)
            {
                // Inner join, unlike most joins here, so selecting a PV.HarvestYear column removes
                // plots with no matching harvest year row.
                _impl.InnerJoin(1, "PV.Plot", nameof(PlotFieldNames.HarvestYearId), "PV.HarvestYear", "Id");
            }
            if (NeedCityJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.CityId), "PV.City", "Id");
            }
            if (NeedIsletJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.IsletId), "PV.Islet", "Id");
            }
            if (NeedSoilAnalysisJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.SoilAnalysisId), "PV.SoilAnalysis", "Id");
            }
            if (NeedSoilKindJoin)
            {
                // Reference tables such as PV.SoilKind receive the id from
                // SqlQueryService.GetLanlavikDomainId as domainId. The hand-written unit joins
                // below accept the same id next to the plot's own DomainId.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.SoilKindId), "PV.SoilKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedSoilKindAspectJoin)
            {
                // The aspect table is joined directly on the plot's SoilKindId, not through
                // PV.SoilKind. NeedSoilKindJoin is also true whenever this join is needed, so both
                // tables are present together.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.SoilKindId), "PV.SoilKind_Aspect", "SoilKindId");
            }

            if (NeedOADFertilizingJoin)
            {
                // PV.OADFertilizing and its aspect table are both keyed on the plot's
                // OADFertilizingId. Unlike the soil kind pair, needing the aspect table does not
                // force the base join.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.OADFertilizingId), "PV.OADFertilizing", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedOADFertilizingAspectJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.OADFertilizingId), "PV.OADFertilizing_Aspect", "OADFertilizingId");
            }
            if (NeedSurfaceUnitJoin)
            {
                _impl.AppendIndent(Indent + 1);
                // Written by hand because the unit may belong either to the plot's own domain or
                // to the shared domain id, so the ON clause uses IN with both values. The
                // SurfaceUnit alias keeps this join apart from the other PV.Unit joins.
                _impl.AppendLine("LEFT OUTER JOIN PV.Unit SurfaceUnit ON SurfaceUnit.DomainId IN (PV.Plot.DomainId, {0}) AND PV.Plot.SurfaceUnitId = SurfaceUnit.Id", SqlQueryService.GetLanlavikDomainId());
            }
            // Adds up to three more PV.Unit joins, each under its own alias.
            BuildYieldUnitsJoin();
            if (NeedHarvestVarietyJoin)
            {
                // A second PV.Harvest join, aliased HarvestVariety and keyed on VarietyId, so it
                // can sit alongside the PV.Harvest join on CropId.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.VarietyId), "PV.Harvest", "Id", "HarvestVariety");
            }
            if (NeedVarietyJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.VarietyId), "PV.Variety", "VarietyId");
            }

            BuildCIPPlotJoin();

            if (NeedNextHarvestJoin)
            {
                // A third PV.Harvest join, aliased NextHarvest and keyed on NextCropId.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.NextCropId), "PV.Harvest", "Id", "NextHarvest");
            }

            if (NeedPlotPERJoin)
            {
                // Matches the plot id against PlotPERID. PV.OFAGCrop is then reached through
                // PV.PlotPER at level 2, so selecting an OFAGCrop column alone pulls in both
                // joins.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotPER", "PlotPERID");
                _impl.LeftOuterJoin(2, "PV.PlotPER", nameof(PlotPerFieldNames.OFAGCropId), "PV.OFAGCrop", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedCuadernoPlotJoin)
            {
                // These child tables are joined from PV.Plot.Id to their PlotId column. If a child
                // table holds several rows for one plot, the plot row is repeated once per match.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.CuadernoPlot", nameof(CuadernoPlotFieldNames.PlotId));
            }

            if (NeedPlotCropCycleJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotCropCycle", nameof(PlotCropCycleFieldNames.PlotId));
            }

            if (NeedPlotTKTracabilityValidationJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotTKTracabilityValidation", nameof(PlotTKTracabilityValidationFieldNames.PlotId));
            }
            if (NeedPlotPtAnalysisJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotPtAnalysis", nameof(PlotPtAnalysisFieldNames.PlotId));
            }

            // These groups come after PV.CuadernoPlot is joined. BuildSystemJoin joins three
            // PV_System tables from PV.CuadernoPlot columns, and NeedCuadernoPlotJoin is true
            // whenever any of those three is needed.
            BuildFertiJoin();
            BuildSystemJoin();
            // When OnlyWithGeometry is set, this join group uses inner joins, which can remove
            // plots.
            BuildMapObjectJoin();
            BuildPlotPacJoin();

            if (NeedPlotZNTKindJoin)
            {
                // ZNTKindVisibility is nested under Plot_ZNTKind. NeedPlotZNTKindJoin includes the
                // child's need, so the parent join is present whenever the child is.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.Plot_ZNTKind", nameof(PlotZNTKindFieldNames.PlotId));
                if (NeedZNTKindVisibilityJoin)
                {
                    _impl.LeftOuterJoin(2, "PV.Plot_ZNTKind", nameof(PlotZNTKindFieldNames.ZNTKindId), "PV.ZNTKindVisibility", nameof(ZNTKindVisibilityFieldNames.ZNTKindId));
                }
            }

            // The history joins chain PV.Plot to earlier plots through PreviousPlotId aliases, and
            // the plot description group then closes the FROM clause.
            BuildJoinHistory();
            BuildPlotDescriptionJoin();

        }

        /// <summary>
        /// Each yield unit column gets its own PV.Unit alias. As with SurfaceUnit, a unit from
        /// either the plot's domain or the shared domain id is accepted.
        /// </summary>
        private void BuildYieldUnitsJoin()
        {
            if (NeedObjectiveYieldUnitJoin)
            {
                _impl.AppendIndent(Indent + 1);
                _impl.AppendLine("LEFT OUTER JOIN PV.Unit ObjectiveYieldUnit ON ObjectiveYieldUnit.DomainId IN (PV.Plot.DomainId, {0}) AND PV.Plot.YieldUnitId = ObjectiveYieldUnit.Id", SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedRealizedYieldUnitJoin)
            {
                _impl.AppendIndent(Indent + 1);
                _impl.AppendLine("LEFT OUTER JOIN PV.Unit RealizedYieldUnit ON (RealizedYieldUnit.DomainId IN (PV.Plot.DomainId, {0})) AND PV.Plot.RealizedYieldUnitId = RealizedYieldUnit.Id", SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedResidueYieldUnitJoin)
            {
                _impl.AppendIndent(Indent + 1);
                _impl.AppendLine("LEFT OUTER JOIN PV.Unit ResidueYieldUnit ON ResidueYieldUnit.DomainId IN (PV.Plot.DomainId, {0}) AND PV.Plot.ResidueYieldUnitId = ResidueYieldUnit.Id", SqlQueryService.GetLanlavikDomainId());
            }

        }

        private void BuildPlotDescriptionJoin()
        {
            // PV.PlotDescription is joined when it is selected itself or when either of its two
            // child tables is, because both children are joined from PlotDescription columns.
            if (NeedPlotDescriptionJoin || NeedFarmingPracticeJoin || NeedOrganicAgricultureConductJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotDescription", nameof(SimplePlotDescriptionFieldNames.PlotId));
                if (NeedFarmingPracticeJoin)
                {
                    _impl.LeftOuterJoin(1, "PV.PlotDescription", nameof(PlotDescriptionFieldNames.FarmingPracticeId),
                        "PV_System.FarmingPractice", "Id",
                        domainId: SqlQueryService.GetLanlavikDomainId());
                }
                if (NeedOrganicAgricultureConductJoin)
                {
                    _impl.LeftOuterJoin(1, "PV.PlotDescription", nameof(PlotDescriptionFieldNames.OrganicAgricultureConductId),
                        "PV_System.OrganicAgricultureConduct", "Id",
                        domainId: SqlQueryService.GetLanlavikDomainId());
                }
            }
        }

        /// <summary>
        /// Adds a self-join on PV.Plot under the alias CIP_Plot. It matches rows of kind CIP whose
        /// MainPlotId is the current plot, and CIP_Crop and CIP_Harvest then hang off that alias at
        /// level 2. Returns early when none of the three aliases is referenced.
        /// </summary>
        private void BuildCIPPlotJoin()
        {
            if (!NeedCIPPlotJoin)
            {
                return;
            }

            _impl.AppendIndent(Indent + 1);
            // The kind is written into the SQL text as an integer literal, not passed as a
            // parameter.
            _impl.AppendLine("LEFT OUTER JOIN PV.PLOT CIP_Plot ON (PV.Plot.DomainId = CIP_Plot.DomainId AND PV.Plot.Id = CIP_Plot.MainPlotId AND CIP_Plot.PVPlotKindId = {0})",
                     (int)PVPlotKinds.CIP);
            if (NeedCIPCropJoin)
            {
                _impl.LeftOuterJoin(2, "CIP_Plot", nameof(PlotFieldNames.CropId), "PV.Crop", "CropId", "CIP_Crop");
            }

            if (NeedCIPHarvestJoin)
            {
                _impl.LeftOuterJoin(2, "CIP_Plot", nameof(PlotFieldNames.CropId), "PV.Harvest", "Id", "CIP_Harvest");
            }
        }


        /// <summary>
        /// Joins the PV_System lookup tables read from plot or CuadernoPlot columns, each with the
        /// shared domain id. PVPlotKind is the only inner join in this group, so selecting it drops
        /// plots whose kind id has no row.
        /// </summary>
        private void BuildSystemJoin()
        {
            if (NeedRegrowthJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.RegrowthId), "PV_System.Regrowth", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedResiduesJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.ResiduesId), "PV_System.Residues", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedDestructionModeJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.DestructionModeId), "PV_System.DestructionMode", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedPVPlotKindJoin)
            {
                _impl.InnerJoin(1, "PV.Plot", nameof(PlotFieldNames.PVPlotKindId), "PV_System.PVPlotKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedSensitiveAreaJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.SensitiveAreaId), "PV_System.SensitiveArea", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedSpecificAreaKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.SpecificAreaKindId), "PV_System.SpecificAreaKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedAdviceModeJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.AdviceModeId), "PV_System.AdviceMode", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedIrrigationKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.IrrigationKindId), "PV_System.IrrigationKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedProtectionKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.ProtectionKindId), "PV_System.ProtectionKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedProductionKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.ProductionKindId), "PV_System.ProductionKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedCropDestinationJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.CropDestinationId), "PV_System.CropDestination", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedZNTReductionAquaJoin)
            {
                // PV_System.ZNTReduction is joined twice, once for each plot column, under the
                // aliases ZNTReductionAqua and ZNTReductionResident.
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.ZNTReductionAqua), "PV_System.ZNTReduction", "Id", "ZNTReductionAqua", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedZNTReductionResidentJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.ZNTReductionResident), "PV_System.ZNTReduction", "Id", "ZNTReductionResident", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedAgriculturalActivityDetailJoin)
            {
                // These three joins read PV.CuadernoPlot. BuildFrom has already joined it, because
                // NeedCuadernoPlotJoin includes these three needs.
                _impl.LeftOuterJoin(1, "PV.CuadernoPlot", nameof(CuadernoPlotFieldNames.AgriculturalActivityDetailId), "PV_System.AgriculturalActivityDetail", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedCoverKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CuadernoPlot", nameof(CuadernoPlotFieldNames.CoverKindId), "PV_System.CoverKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedCuadernoCropKindJoin)
            {
                _impl.LeftOuterJoin(1, "PV.CuadernoPlot", nameof(CuadernoPlotFieldNames.CuadernoCropKindId), "PV_System.CuadernoCropKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
        }


        /// <summary>
        /// Joins PV.MapObject and its two child tables. The join is needed when a map object column
        /// is selected, when SheetId filters on it, or when GeometryBounding tests an intersection
        /// against it.
        /// </summary>
        private void BuildMapObjectJoin()
        {
            if (!NeedMapObjectJoin)
            {
                return;
            }

            // With OnlyWithGeometry, every join here becomes inner, so plots without a map object
            // are removed. The child joins use the same type, so a map object with no spatial
            // reference system row or no business kind row also removes its plot when that table
            // is joined.
            var joinType =
                OnlyWithGeometry
                    ? QueryBuilderJoinTypes.Inner
                    : QueryBuilderJoinTypes.LeftOuter;

            _impl.Join(1, joinType, "PV.Plot", nameof(PlotFieldNames.MapObjectId), "PV.MapObject", "Id");
            if (NeedSpatialReferenceSystemJoin)
            {
                _impl.Join(2, joinType, "PV.MapObject", nameof(MapObjectFieldNames.SpatialReferenceSystemId), "PV_System.SpatialReferenceSystem", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedObjectBusinessKindJoin)
            {
                _impl.Join(2, joinType, "PV.MapObject", nameof(MapObjectFieldNames.ObjectBusinessKindId), "PV.ObjectBusinessKind", "Id");
            }
        }

        /// <summary>
        /// Joins PV.PlotPAC, matching the plot id to PlotPACId, then its lookup tables at level 2.
        /// NeedPlotPACJoin is true for any of these tables, and also when PACCropIds or
        /// AssociatedSpecificationPlotPACIds is set, because WHERE filters on PV.PlotPAC columns.
        /// </summary>
        private void BuildPlotPacJoin()
        {
            if (!NeedPlotPACJoin)
            {
                return;
            }

            _impl.LeftOuterJoin(1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.PlotPAC", "PlotPACId");

            if (NeedPACCropJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.PACCropId), "PV.PACCrop", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedPACSpecificationJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.PACSpecificationId), "PV.PACSpecification", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedAgroforestryJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.AgroforestryId), "PV_System.Agroforestry", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedIAEKindJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.IAEKindId), "PV_System.IAEKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedOrganicFarmingInvolveJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.OrganicFarmingInvolveId), "PV_System.OrganicFarmingInvolve", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedSeedDestinationJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.SeedDestinationId), "PV_System.SeedDestination", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedInterplantingPACCropId1Join)
            {
                // PV.PACCrop can be joined up to five times: as the main crop, as three
                // interplanting crops and as the secondary crop. Each join after the first has its
                // own alias so the ON clauses stay distinct.
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.InterplantingPACCrop1Id), "PV.PACCrop", "Id", "InterplantingPACCrop1", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedInterplantingPACCropId2Join)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.InterplantingPACCrop2Id), "PV.PACCrop", "Id", "InterplantingPACCrop2", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedInterplantingPACCropId3Join)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.InterplantingPACCrop3Id), "PV.PACCrop", "Id", "InterplantingPACCrop3", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedAssociatedPlotPACJoin)
            {
                // A self-join on PV.Plot under the alias AssociatedPlotPAC, reached through the
                // PlotPAC column.
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.AssociatedSpecificationPlotPACId), "PV.Plot", "Id", "AssociatedPlotPAC");
            }

            if (NeedPACCropAspectJoin)
            {
                // The aspect table is joined from PlotPAC's PACCropId, independently of the
                // PV.PACCrop join on the same column.
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.PACCropId), "PV.PACCrop_Aspect", "PACCropId");
            }

            if (NeedPloughingPeriodJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.PloughingPeriodId), "PV_System.PloughingPeriod", "Id", "PloughingPeriod", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedInterplantingCoverJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.InterplantingCoverId), "PV_System.InterplantingCover", "Id", "InterplantingCover", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedOrchardPlantingDateJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.OrchardPlantingDateId), "PV_System.OrchardPlantingDate", "Id", "OrchardPlantingDate", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedHempCultivationDestinationJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.HempCultivationDestinationId), "PV_System.HempCultivationDestination", "Id", "HempCultivationDestination", domainId: SqlQueryService.GetLanlavikDomainId());
            }

            if (NeedSecondaryPACCropJoin)
            {
                _impl.LeftOuterJoin(2, "PV.PlotPAC", nameof(PlotPacFieldNames.SecondaryPACCropId), "PV.PACCrop", "Id", "SecondaryPACCrop", domainId: SqlQueryService.GetLanlavikDomainId());
            }
        }

        /// <summary>
        /// Builds the joins to earlier plots in the PreviousPlotId chain. An alias named Plot_n,
        /// Harvest_n, Crop_n or HarvestYear_n in Fields or SortingFields requests history depth n.
        /// The deepest n requested decides how many PV.Plot joins are chained.
        /// </summary>
        private void BuildJoinHistory()
        {
            var expressions = Fields.GetUsedTables().Concat(SortingFields.GetUsedTables());
            // The prefix match is ordinal and case-sensitive. Qualified names such as
            // PV.Plot_ZNTKind begin with PV., so they are not picked up.
            var expressionsHist = expressions.Where(item =>
                item.StartsWith("Harvest_", StringComparison.Ordinal)
                || item.StartsWith("Crop_", StringComparison.Ordinal)
                || item.StartsWith("Plot_", StringComparison.Ordinal)
                || item.StartsWith("HarvestYear_", StringComparison.Ordinal)).ToList();

            // The list is sorted before Unique, whose returned count becomes the new length once
            // RemoveRange trims the tail. BinarySearch below also requires the sorted order.
            expressionsHist.Sort();
            var newCount = expressionsHist.Unique();
            expressionsHist.RemoveRange(newCount, expressionsHist.Count - newCount);

            var historicDepth = -1;
            foreach (var item in expressionsHist)
            {
                // The depth is the integer after the last underscore. For Crop_2 and Plot_1 it
                // becomes 2. A suffix that is not an integer makes int.Parse throw a
                // FormatException. With no history alias, the depth stays -1 and the loop below
                // does not run.
                historicDepth = Math.Max(int.Parse(item.Substring(item.LastIndexOf('_') + 1), NumberStyles.Integer, CultureInfo.InvariantCulture), historicDepth);
            }
            var previousTable = "PV.Plot";
            // Step i joins Plot_i to the previous table through PreviousPlotId:
            // PV.Plot.PreviousPlotId = Plot_1.Id, then Plot_1.PreviousPlotId = Plot_2.Id, and so
            // on, one indentation level deeper each step. Where a plot has no previous plot, every
            // deeper alias yields NULL columns.
            for (var i = 1; i <= historicDepth; i++)
            {
                var indentLevel = 2 + (i - 1);
                var plotHistAlias = string.Format(CultureInfo.InvariantCulture, "Plot_{0}", i);
                _impl.AppendIndent(indentLevel);
                // The ON clause uses the @DomainId parameter, and a table hint names the index
                // IX_Plot_DomainId_Id_SupportId.
                _impl.Append("LEFT OUTER JOIN PV.Plot {0} WITH (INDEX(IX_Plot_DomainId_Id_SupportId)) ON ({0}.DomainId = @DomainId AND {1}.PreviousPlotId = {0}.Id)", plotHistAlias, previousTable);
                _impl.AppendLine();

                var harvestHistAlias = string.Format(CultureInfo.InvariantCulture, "Harvest_{0}", i);
                // Harvest_i, Crop_i and HarvestYear_i are joined from Plot_i only at the depths
                // actually referenced. For Crop_2 alone, Plot_1 and Plot_2 are chained but only
                // Crop_2 is added.
                if (expressionsHist.BinarySearch(harvestHistAlias) >= 0)
                {
                    _impl.LeftOuterJoin(indentLevel + 1, plotHistAlias, "CropId", "PV.Harvest", "Id", harvestHistAlias);
                }
                var cropHistAlias = string.Format(CultureInfo.InvariantCulture, "Crop_{0}", i);
                if (expressionsHist.BinarySearch(cropHistAlias) >= 0)
                {
                    _impl.LeftOuterJoin(indentLevel + 1, plotHistAlias, "CropId", "PV.Crop", "CropId", cropHistAlias);
                }
                var harvestYearHistAlias = string.Format(CultureInfo.InvariantCulture, "HarvestYear_{0}", i);
                if (expressionsHist.BinarySearch(harvestYearHistAlias) >= 0)
                {
                    _impl.LeftOuterJoin(indentLevel + 1, plotHistAlias, "HarvestYearId", "PV.HarvestYear", "Id", harvestYearHistAlias);
                }
                // The next step links to this alias, which extends the chain by one plot.
                previousTable = plotHistAlias;
            }
        }

        /// <summary>
        /// Joins PV.FertiPlot from the plot id, then result and method tables restricted to the
        /// NOrganicO element. NeedFertiPlotJoin includes all three child needs, so the parent is
        /// present whenever a child is.
        /// </summary>
        private void BuildFertiJoin()
        {
            if (!NeedFertiPlotJoin)
            {
                return;
            }

            _impl.LeftOuterJoin(Indent + 1, "PV.Plot", nameof(PlotFieldNames.Id), "PV.FertiPlot", nameof(FertiPlotFieldNames.PlotId));

            if (NeedFertiPlotResultJoin)
            {
                _impl.AppendIndent(Indent + 2);
                const int numeralElement = (int)FertiElements.NOrganicO;
                // The element filter is part of the ON clause, so a plot with no result for that
                // element keeps a row with NULL columns instead of being dropped.
                _impl.AppendLine("LEFT OUTER JOIN PV.FertiPlotResult ON (PV.FertiPlot.DomainId = PV.FertiPlotResult.DomainId AND PV.FertiPlot.Id = PV.FertiPlotResult.FertiPlotId AND PV.FertiPlotResult.FertiElementId = {0})", numeralElement);
            }

            if (NeedPlotResultJoin)
            {
                _impl.AppendIndent(Indent + 2);
                const int numeralElement = (int)FertiElements.NOrganicO;
                const int calculated = (int)PlotActionStatus.Calculated;
                // Besides the element filter, only results whose ActionStatusId is Calculated are
                // joined.
                _impl.AppendLine(
                    "LEFT OUTER JOIN PV.PlotResult ON (PV.Plot.DomainId = PV.PlotResult.DomainId AND PV.Plot.Id = PV.PlotResult.PlotId AND PV.PlotResult.FertiElementId = {0} AND PV.PlotResult.ActionStatusId = {1})",
                    numeralElement, calculated);
            }

            if (NeedFertiMethodJoin)
            {
                _impl.AppendIndent(Indent + 2);
                const int numeralElement = (int)FertiElements.NOrganicO;
                // Link rows are limited to methods of the NOrganicO element by a subquery on
                // PV.FertiMethod. PV.FertiMethod is then joined again under the alias FertiMethod
                // to expose its columns.
                _impl.AppendLine("LEFT OUTER JOIN PV.FertiPlot_FertiMethod ON (PV.FertiPlot_FertiMethod.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiMethod.DomainId = PV.FertiPlot.DomainId AND PV.FertiPlot_FertiMethod.FertiMethodId IN (SELECT PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = {0} ))", numeralElement);
                _impl.LeftOuterJoin(Indent + 3, "PV.FertiPlot_FertiMethod", nameof(FertiMethodFieldNames.FertiMethodId), "PV.FertiMethod", "Id", rightAlias: "FertiMethod", domainId: SqlQueryService.GetLanlavikDomainId());
            }
        }

        /// <summary>
        /// Decides whether the per-plot filters go into a MainPlotId subquery. Returns false
        /// whenever CropCycleComplete is off; otherwise returns true as soon as one of the filters
        /// below is set. HarvestYearIds, FarmIds, FarmGroupIds and SheetId are not tested, because
        /// BuildWhere applies them to the outer query either way.
        /// </summary>
        private bool HaveToFilterOnMainPlotIdInSubquery()
        {
            if (!CropCycleComplete)
            {
                return false;
            }

            // Tous ce qui pourrait matcher des intermédiaires
            if (Ids != null) return true;
            if (MainPlotIds != null) return true;
            if (BlockNumbers != null) return true;
            if (IsletIds != null) return true;
            if (CityIds != null) return true;
            if (OADFertilizingIds != null) return true;
            if (PACCropIds != null) return true;
            if (SpecificationIds != null) return true;
            // Kinds counts under the same rule the WHERE clause uses: it must be neither 0 nor
            // ActivePlot.
            if (NeedKindsWhere) return true;
            if (Date != null) return true;
            // An Area filter counts only when it is not empty, while the list filters count as
            // soon as they are non-null.
            if (Area != null && !Area.IsEmpty) return true;
            if (MapObjectIds != null) return true;
            if (CropIds != null) return true;
            if (VarietyIds != null) return true;
            if (AssociatedSpecificationPlotPACIds != null) return true;
            if (GeometryBounding != null) return true;
            if (OnlyWithGeometry) { return true; }
            return false;
        }

        private void BuildWhere()
        {
            // WHERE starts with the domain condition on PV.Plot, using DomainId when it is set and
            // the current domain otherwise.
            _impl.WhereClause("PV.Plot", DomainId ?? SqlQueryService.GetCurrentDomainId());

            // Strict greater-than conditions on the plot id and the map object id, under the names
            // @MinId and @MinMapObjectId. They stay on the outer query and are cleared on the
            // nested one.
            _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.Id), MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.MapObjectId), MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.HarvestYearId), HarvestYearIds, false);
            _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.FarmId), FarmIds);
            // Reads PV.Farm, which NeedFarmJoin joins whenever FarmGroupIds is set.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds);
            // Reads PV.MapObject, which NeedMapObjectJoin joins whenever SheetId is set.
            _impl.WhereCondition("PV.MapObject", nameof(MapObjectFieldNames.SheetId), SheetId);

            if (HaveToFilterOnMainPlotIdInSubquery())
            {
                // The nested builder starts two indentation levels deeper. ShallowCopyFiltering
                // leaves its CropCycleComplete false, so it takes the else branch below and
                // nesting stops after one level.
                var select = new PlotQueryBuilder { Indent = Indent + 2 };
                ShallowCopyFiltering(this, select);
                // The row limit and the minimum ids are cleared so the subquery returns every
                // matching main plot. They still apply to the outer rows.
                select.MaxRecord = -1;
                select.MinId = null;
                select.MinMapObjectId = null;
                // The nested builder selects only MainPlotId. Its own Need checks, together with
                // the copied filters, bring in the joins it needs, such as PV.PlotPAC for
                // PACCropIds or PV.MapObject for GeometryBounding.
                select.Fields.Add("PV.Plot.MainPlotId");
                select.Build();

                // Merges the nested parameters by name: one whose name is already in Params is
                // skipped, and the outer instance serves both query texts. Filters copied by
                // reference from this builder produce matching values for shared names.
                foreach (var param in select.Params.Where(param => !Params.Any(item => item.ParameterName == param.ParameterName)))
                {
                    Params.Add(param);
                }

                // An outer plot is kept when its MainPlotId is among the MainPlotId values of the
                // filtered plots. With CropCycleComplete, every plot sharing a main plot with a
                // match is therefore returned.
                _impl.AppendIndent(Indent + 1); _impl.AppendLine("AND PV.Plot.MainPlotId IN (");
                _impl.Append(select.Query);
                _impl.AppendIndent(Indent + 1); _impl.AppendLine(")");
            }
            else
            {
                // Direct per-plot filters, used when no subquery is needed, including inside the
                // nested builder itself.
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.MainPlotId), MainPlotIds);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.Id), Ids);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.SupportId), SupportIds);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.MapObjectId), MapObjectIds);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.BlockNumber), BlockNumbers);
                // Filters on PV.PlotPAC, which NeedPlotPACJoin joins whenever this list or
                // PACCropIds is set.
                _impl.WhereCondition("PV.PlotPAC", nameof(PlotPacFieldNames.AssociatedSpecificationPlotPACId), AssociatedSpecificationPlotPACIds, AssociatedSpecificationPlotPACNull);

                // Plots of kind Trace pass whatever their CropId. The ids go in as a GUID table
                // parameter and are read with SELECT Id.
                if (CropIds != null)
                {
                    _impl.AppendIndent(Indent + 1);
                    _impl.AppendLine(" AND (PV.Plot.PVPlotKindId = @Trace OR PV.Plot.CropId IN (SELECT Id FROM @CropIds ))");
                    _impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", CropIds));
                }

                if (VarietyIds != null)
                {
                    _impl.AppendIndent(Indent + 1);
                    _impl.AppendLine(" AND (PV.Plot.PVPlotKindId = @Trace OR PV.Plot.VarietyId IN (SELECT Id FROM @VarietyIds ))");
                    _impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", VarietyIds));
                }

                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.IsletId), IsletIds);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.CityId), CityIds);
                _impl.WhereCondition("PV.Plot", nameof(PlotFieldNames.OADFertilizingId), OADFertilizingIds);
                _impl.WhereCondition("PV.PlotPAC", nameof(PlotPacFieldNames.PACCropId), PACCropIds);

                if (SpecificationIds != null)
                {
                    _impl.AppendIndent(Indent + 1);
                    // Keeps plots linked in PV.Specification_Plot, within the @DomainId domain, to
                    // any of the given specifications.
                    _impl.AppendLine("AND PV.Plot.Id IN (SELECT SP.PlotId FROM @SpecificationIds Ids INNER JOIN PV.Specification_Plot SP ON SP.DomainId = @DomainId AND Ids.id = SP.SpecificationId)");
                    _impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", SpecificationIds));
                }

                // Kinds is a flag set: a plot passes when its PVPlotKindId shares at least one bit
                // with it. With Kinds = A | B, plots of kind A or of kind B pass and all others
                // are dropped.
                if (NeedKindsWhere)
                {
                    _impl.AppendIndent(Indent + 1);
                    _impl.AppendLine("AND (PV.Plot.PVPlotKindId & {0}) <> 0", (int)Kinds);
                }

                // Keeps plots in place on Date. The first group needs kind Trace, or a SowingDate
                // on or before the date, or, when SowingDate is NULL, an EstimatedSowingDate on or
                // before it. The second needs kind 16, or a real or estimated harvest or
                // destruction date on or after the date; an estimated harvest counts only while
                // DestructionDate is NULL. Example: sown on day 10, no real harvest or destruction
                // date, estimated harvest on day 200, filter on day 120: both groups pass.
                if (Date != null)
                {
                    _impl.AppendLine(@"
    AND (
            ( PV.Plot.PVPlotKindId = @Trace 
            OR PV.Plot.SowingDate IS NOT NULL AND PV.Plot.SowingDate <= @FilterDate)
            OR (PV.Plot.SowingDate IS NULL AND PV.Plot.EstimatedSowingDate IS NOT NULL AND PV.Plot.EstimatedSowingDate <= @FilterDate))
    AND (   PV.Plot.PVPlotKindId = 16 
            OR (PV.Plot.HarvestingDate IS NOT NULL AND PV.Plot.HarvestingDate >= @FilterDate) 
            OR (PV.Plot.HarvestingDate IS NULL AND PV.Plot.EstimatedHarvestDate IS NOT NULL AND PV.Plot.EstimatedHarvestDate >= @FilterDate AND PV.Plot.DestructionDate IS NULL) 
            OR (PV.Plot.DestructionDate IS NOT NULL AND PV.Plot.DestructionDate >= @FilterDate)
            OR (PV.Plot.DestructionDate IS NULL AND PV.Plot.EstimatedDestructionDate IS NOT NULL AND PV.Plot.EstimatedDestructionDate >= @FilterDate))");
                    // The date is passed once as @FilterDate and shared by every comparison in the
                    // block.
                    _impl.Params.Add(SqlQueryService.CreateDateParameter("@FilterDate", Date.Value));
                }

                // When the map object join is absent, OnlyWithGeometry is written as a null test
                // on MapObjectId. When the join is present, the inner join already removes plots
                // without geometry.
                if (!NeedMapObjectJoin && OnlyWithGeometry)
                {
                    _impl.AppendIndent(Indent + 1); _impl.AppendLine("AND PV.Plot.MapObjectId IS NOT NULL");
                }

                if (Area != null)
                {
                    // Each condition that AreaFilterQueryHelper produces for PV.Plot.Surface is
                    // prefixed with AND and written on its own line.
                    foreach (var line in AreaFilterQueryHelper.Conditions(Area, "PV.Plot.Surface").Select(str => " AND " + str))
                    {
                        _impl.AppendLine(line);
                    }
                }

                if (GeometryBounding.HasValue)
                {
                    _impl.AppendIndent(Indent + 1);
                    // Index 0 is passed to both the intersection SQL and the rectangle parameters,
                    // so their parameter names match. PV.MapObject is joined because
                    // NeedMapObjectJoin includes GeometryBounding.
                    _impl.Append("AND {0}\n", MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 0));
                    _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(GeometryBounding.Value, 0));
                }

                // @Trace is added once, after all three conditions that may use it, so its name
                // appears only once in Params.
                if (CropIds != null || VarietyIds != null || Date != null)
                {
                    _impl.Params.Add(SqlQueryService.CreateIntParameter("@Trace", (int)PVPlotKinds.Trace));
                }

            }
        }

        private void BuildOrderBy()
        {
            // SortingFields produce ORDER BY; BuildFrom has already joined the tables they use.
            _impl.OrderByClause(SortingFields);
        }

        #region Déclaration des joins

        /// <summary>
        /// A table or alias is needed when either expression collection uses it. Every join
        /// decision below comes down to this test, sometimes combined with a filter property or a
        /// child table's need.
        /// </summary>
        private bool NeedTable(string tableName) => Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);

        /// <summary>
        /// Also true when FarmGroupIds is set, because BuildWhere filters on PV.Farm.FarmGroupId.
        /// </summary>
        private bool NeedFarmJoin => FarmGroupIds != null || NeedTable("PV.Farm");

        private bool NeedThirdJoin => NeedTable("PV.Third");

        private bool NeedCityJoin => NeedTable("PV.City");

        private bool NeedIsletJoin => NeedTable("PV.Islet");

        private bool NeedSoilAnalysisJoin => NeedTable("PV.SoilAnalysis");
        /// <summary>
        /// Also true whenever the aspect table is needed, so selecting a PV.SoilKind_Aspect column
        /// also joins PV.SoilKind.
        /// </summary>
        private bool NeedSoilKindJoin => NeedTable("PV.SoilKind") || NeedSoilKindAspectJoin;

        private bool NeedSoilKindAspectJoin => NeedTable("PV.SoilKind_Aspect");
        private bool NeedOADFertilizingJoin => NeedTable("PV.OADFertilizing");
        private bool NeedOADFertilizingAspectJoin => NeedTable("PV.OADFertilizing_Aspect");

        private bool NeedInterplantingPACCropId1Join => NeedTable("InterplantingPACCrop1");

        private bool NeedInterplantingPACCropId2Join => NeedTable("InterplantingPACCrop2");

        private bool NeedInterplantingPACCropId3Join => NeedTable("InterplantingPACCrop3");

        private bool NeedAssociatedPlotPACJoin => NeedTable("AssociatedPlotPAC");

        private bool NeedSurfaceUnitJoin => NeedTable("SurfaceUnit");

        private bool NeedObjectiveYieldUnitJoin => NeedTable("ObjectiveYieldUnit");
        private bool NeedResidueYieldUnitJoin => NeedTable("ResidueYieldUnit");
        private bool NeedRealizedYieldUnitJoin => NeedTable("RealizedYieldUnit");

        private bool NeedHarvestVarietyJoin => NeedTable("HarvestVariety");

        private bool NeedVarietyJoin => NeedTable("PV.Variety");

        /// <summary>
        /// CIP_Plot is also joined whenever CIP_Crop or CIP_Harvest is referenced, because both are
        /// joined from it.
        /// </summary>
        private bool NeedCIPPlotJoin => NeedTable("CIP_Plot") || NeedCIPCropJoin || NeedCIPHarvestJoin;

        private bool NeedCIPCropJoin => NeedTable("CIP_Crop");

        private bool NeedCIPHarvestJoin => NeedTable("CIP_Harvest");

        private bool NeedHarvestYearJoin => NeedTable("PV.HarvestYear");

        /// <summary>
        /// True for filters on PlotPAC columns and for every table joined from PV.PlotPAC, because
        /// those joins read it.
        /// </summary>
        private bool NeedPlotPACJoin => PACCropIds != null || AssociatedSpecificationPlotPACIds != null ||
                                        NeedTable("PV.PlotPAC") || NeedPACCropJoin || NeedPACSpecificationJoin ||
                                        NeedAgroforestryJoin || NeedIAEKindJoin || NeedSeedDestinationJoin || NeedOrganicFarmingInvolveJoin ||
                                        NeedInterplantingPACCropId1Join || NeedInterplantingPACCropId2Join || NeedInterplantingPACCropId3Join || NeedAssociatedPlotPACJoin ||
                                        NeedPACCropAspectJoin || NeedPloughingPeriodJoin || NeedInterplantingCoverJoin || NeedOrchardPlantingDateJoin || NeedHempCultivationDestinationJoin ||
                                        NeedSecondaryPACCropJoin;

        private bool NeedPACCropAspectJoin => NeedTable("PV.PACCrop_Aspect");

        private bool NeedPACCropJoin => NeedTable("PV.PACCrop");

        private bool NeedPACSpecificationJoin => NeedTable("PV.PACSpecification");

        /// <summary>
        /// True for the SheetId and GeometryBounding filters, which read PV.MapObject, and for its
        /// two child tables.
        /// </summary>
        private bool NeedMapObjectJoin => SheetId != null || GeometryBounding != null || NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin;

        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");

        private bool NeedSpatialReferenceSystemJoin => NeedTable("PV_System.SpatialReferenceSystem");

        private bool NeedSensitiveAreaJoin => NeedTable("PV_System.SensitiveArea");
        private bool NeedSpecificAreaKindJoin => NeedTable("PV_System.SpecificAreaKind");
        private bool NeedAdviceModeJoin => NeedTable("PV_System.AdviceMode");
        private bool NeedIrrigationKindJoin => NeedTable("PV_System.IrrigationKind");
        private bool NeedRegrowthJoin => NeedTable("PV_System.Regrowth");
        private bool NeedResiduesJoin => NeedTable("PV_System.Residues");
        private bool NeedProtectionKindJoin => NeedTable("PV_System.ProtectionKind");
        private bool NeedProductionKindJoin => NeedTable("PV_System.ProductionKind");
        private bool NeedAgroforestryJoin => NeedTable("PV_System.Agroforestry");
        private bool NeedOrganicFarmingInvolveJoin => NeedTable("PV_System.OrganicFarmingInvolve");
        private bool NeedCropDestinationJoin => NeedTable("PV_System.CropDestination");
        private bool NeedDestructionModeJoin => NeedTable("PV_System.DestructionMode");
        private bool NeedPVPlotKindJoin => NeedTable("PV_System.PVPlotKind");
        private bool NeedIAEKindJoin => NeedTable("PV_System.IAEKind");
        private bool NeedSeedDestinationJoin => NeedTable("PV_System.SeedDestination");

        private bool NeedPlotZNTKindJoin => NeedTable("PV.Plot_ZNTKind") || NeedZNTKindVisibilityJoin;

        private bool NeedZNTKindVisibilityJoin => NeedTable("PV.ZNTKindVisibility");

        private bool NeedCropJoin => NeedTable("PV.Crop");
        private bool NeedHarvestJoin => NeedTable("PV.Harvest");
        
        /// <summary>
        /// PV.OFAGCrop is reached through PV.PlotPER, so needing either table joins PlotPER.
        /// </summary>
        private bool NeedPlotPERJoin => NeedTable("PV.PlotPER") || NeedTable("PV.OFAGCrop");
        /// <summary>
        /// Also true for each of the three child tables joined from PV.FertiPlot in BuildFertiJoin.
        /// </summary>
        private bool NeedFertiPlotJoin => NeedTable("PV.FertiPlot") || NeedFertiPlotResultJoin || NeedPlotResultJoin || NeedFertiMethodJoin;
        private bool NeedFertiPlotResultJoin => NeedTable("PV.FertiPlotResult");
        private bool NeedPlotResultJoin => NeedTable("PV.PlotResult");
        private bool NeedPlotDescriptionJoin => NeedTable("PV.PlotDescription");
        private bool NeedFertiMethodJoin => NeedTable("FertiMethod");

        /// <summary>
        /// Neither 0 nor ActivePlot adds a kind condition to WHERE.
        /// </summary>
        private bool NeedKindsWhere => Kinds != 0 && Kinds != PVPlotKinds.ActivePlot;
        private bool NeedNextHarvestJoin => NeedTable("NextHarvest");
        private bool NeedZNTReductionAquaJoin => NeedTable("ZNTReductionAqua");
        private bool NeedZNTReductionResidentJoin => NeedTable("ZNTReductionResident");
        private bool NeedPloughingPeriodJoin => NeedTable("PloughingPeriod");
        private bool NeedInterplantingCoverJoin => NeedTable("InterplantingCover");
        private bool NeedOrchardPlantingDateJoin => NeedTable("OrchardPlantingDate");
        private bool NeedHempCultivationDestinationJoin => NeedTable("HempCultivationDestination");
        private bool NeedOrganicAgricultureConductJoin => NeedTable("OrganicAgricultureConduct");
        private bool NeedSecondaryPACCropJoin => NeedTable("SecondaryPACCrop");
        private bool NeedAgriculturalActivityDetailJoin => NeedTable("PV_System.AgriculturalActivityDetail");
        private bool NeedCoverKindJoin => NeedTable("PV_System.CoverKind");
        private bool NeedCuadernoCropKindJoin => NeedTable("PV_System.CuadernoCropKind");
        private bool NeedFarmingPracticeJoin => NeedTable("PV_System.FarmingPractice");
        /// <summary>
        /// Also true when any of the three PV_System tables joined from PV.CuadernoPlot columns is
        /// needed.
        /// </summary>
        private bool NeedCuadernoPlotJoin => NeedTable("PV.CuadernoPlot") || NeedAgriculturalActivityDetailJoin || NeedCuadernoCropKindJoin || NeedCoverKindJoin;
        private bool NeedPlotCropCycleJoin => NeedTable("PV.PlotCropCycle");
        private bool NeedPlotTKTracabilityValidationJoin => NeedTable("PV.PlotTKTracabilityValidation");
        private bool NeedPlotPtAnalysisJoin => NeedTable("PV.PlotPtAnalysis");

        #endregion
    }
}
