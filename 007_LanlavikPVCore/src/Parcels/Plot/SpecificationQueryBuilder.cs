using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Microsoft.Data.SqlClient;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Classe pour la construction d'un requête pour récupérer les enregistrements de la table Specification
    /// </summary>
    public class SpecificationQueryBuilder
    {

        /// <summary>
        /// Shared helper that holds the SQL text buffer and the parameter list. Every clause is
        /// written into it in turn, and Build then captures and clears it.
        /// </summary>
        private readonly QueryBuilderHelper _impl;
        /// <summary>
        /// Liste des Ids de spécification à récupérer (null ou vide pour tous)
        /// </summary>
        public IList<Guid> SpecificationIds { get; set; }

        /// <summary>
        /// Liste des Ids des Companies à récupérer 
        /// (null pour toutes les companies sans filtre, vide pour spécialisations dont CompanyId est null)
        /// </summary>
        public List<Guid> CompanyIds { get; set; }

        /// <summary>
        /// For search to only load ferti specification link to specified farmFileId
        /// </summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>
        /// For search to only load ferti specification link to specified harvestYearId
        /// </summary>
        public Guid HarvestYearId { get; set; }


        /// <summary>
        /// Also load specifications without company
        /// </summary>
        public bool LoadSpecificationWithNoCompany { get; set; } = true;


        /// <summary>
        /// Name of specification
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Maximum number of record you want to load (default value : -1 = no max )
        /// </summary>
        public int MaxRecord { get; set; }

        /// <summary>
        /// Set true to add a filter on PV.Specification.IsVisible
        /// </summary>
        public bool DisplayOnlyVisibleInList { get; set; }

        /// <summary>
        /// Only specification used
        /// </summary>
        public bool OnlySpecificationUsed { get; set; }

        /// <summary>
        /// display if specification is used for specified farms and HarvestYear
        /// </summary>
        public bool FilterOnFarmPlot { get; set; }
        /// <summary>
        /// Columns to select. The joins in BuildFrom are only added when a column here or in
        /// SortingFields uses the joined table.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Columns to order by. They also count when deciding which joins BuildFrom needs.
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; }

        /// <summary>
        /// Passed straight through to the helper. The constructor sets it to an empty string.
        /// </summary>
        public string KeywordsPrefix
        {
            get => _impl.KeywordsPrefix;
            set => _impl.KeywordsPrefix = value;
        }

        // Les parties de la requête sql
        public string Select { get; private set; }
        /// <summary>
        /// Set only by Build. It stays null until Build has run.
        /// </summary>
        public string From { get; private set; }
        /// <summary>
        /// Starts with the helper's WHERE clause, so every later condition here begins with " AND
        /// ".
        /// </summary>
        public string Where { get; private set; }
        /// <summary>
        /// OrderBy retourne la partie de la clause order by de la requête
        /// </summary>
        public string OrderBy { get; private set; }

        /// <summary>
        /// Query retourne la requête complete, il faut appeler la methode Build pour construire la requête
        /// </summary>
        public string Query
        {
            // The parts are joined with no separator, so each one carries its own spacing or line
            // breaks. Before Build runs, all four parts are null and this returns an empty string.
            get
            {
                return Select + From + Where + OrderBy;
            }
        }

        /// <summary>
        /// The parameters used by the text in Query. Any list taken from here is only valid for the
        /// query from the same Build call.
        /// </summary>
        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        /// <summary>
        /// Construction de la requête sql
        /// </summary>
        public SpecificationQueryBuilder()
        {
            // The helper must exist before KeywordsPrefix is set below, because that property
            // writes into the helper.
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            KeywordsPrefix = string.Empty;
            // -1 is the value passed to SelectClause to mean no row limit.
            MaxRecord = -1; // Par defaut on prend tout
            SpecificationIds = null;
            CompanyIds = null;
        }

        /// <summary>
        /// The select list and the row limit both come from the helper, using Fields and MaxRecord.
        /// </summary>
        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord);
        }

        /// <summary>
        /// PV.Specification is always the base table. Any other table is joined only when Fields or
        /// SortingFields refers to it.
        /// </summary>
        private void BuildFrom()
        {
            // A-t-on besoin de faire des jointures?
            _impl.FromClause("PV.Specification");

            // The nested join inside this block is only considered when the outer table is needed.
            if (NeedRestrictionActiveSubstanceGroup)
            {

                _impl.LeftOuterJoin(1, "PV.Specification", "Id", "PV.RestrictionActiveSubstanceGroup", "SpecificationId");

                if (NeedRestrictionActiveSubstanceGroup_ActiveSubstance)
                {
                    _impl.LeftOuterJoin(1, "PV.RestrictionActiveSubstanceGroup", "Id", "PV.RestrictionActiveSubstanceGroup_ActiveSubstance", "RestrictionActiveSubstanceGroupId");
                }
            }
            // This join does not depend on the restriction joins, so it can be added on its own.
            if (NeedFertiCeilingJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Specification", "Id", "PV.FertiCeiling", "SpecificationId");
            }
        }

        /// <summary>
        /// The helper opens the WHERE clause, so each Append* method after this call adds its own
        /// condition prefixed with AND.
        /// </summary>
        private void BuildWhere()
        {
            // The false flag means a null or empty SpecificationIds list adds no filter on Id.
            _impl.WhereClause("PV.Specification");

            // Chargement d'une ou plusieurs spécifications
            _impl.WhereCondition("PV.Specification", 
                                 "Id", 
                                 SpecificationIds, 
                                 false);

            // Filtre sur les CompanyId
            _impl.WhereCondition("PV.Specification", 
                                 "CompanyId", 
                                 CompanyIds, 
                                 LoadSpecificationWithNoCompany);
            // Filtre sur spécification utilisé
            AppendOnlySpecificationUsed();
            // Filtre sur les FarmIds
            AppendFarmIdsCond();

            // The name filter is added after the farm filter. The order does not change the
            // result, because all the conditions are joined with AND.
            AppendNameCond();

            AppendVisibilityInListCond();
        }

        /// <summary>
        /// With this filter on, only rows whose IsVisible is 1 are returned.
        /// </summary>
        private void AppendVisibilityInListCond()
        {
            if (DisplayOnlyVisibleInList)
                _impl.Sb.AppendLine(" AND PV.Specification.IsVisible = 1 ");
        }

        /// <summary>
        /// Keeps only specifications linked to at least one plot. When HarvestYearId is set, the
        /// linked plot must also be in that harvest year.
        /// </summary>
        private void AppendOnlySpecificationUsed()
        {
            if (OnlySpecificationUsed)
            {
                // An empty Guid is treated the same as no harvest year, so neither the condition
                // nor @HarvestYearId is added.
                var needHarvestYear = !GuidHelper.IsNullOrEmpty(HarvestYearId);
                // The farm restriction is only used when FilterOnFarmPlot is on and at least one
                // farm id is given. Otherwise the plot link is checked for any farm.
                if (FilterOnFarmPlot && FarmIds != null && FarmIds.Count > 0)
                {
                    _impl.Sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                                                     " AND\r\n                                     (EXISTS (SELECT 1                                   \r\n                                     FROM PV.Specification_Plot SP                                        \r\n                                     INNER JOIN PV.Plot P on ( SP.DomainId = P.DomainId AND SP.PlotId = P.Id)\r\n                                     WHERE PV.Specification.Id =  SP.SpecificationId\r\n                                     AND PV.Specification.DomainId = SP.DomainId\r\n                                     {0}\r\n                                     AND P.FarmId IN (SELECT Id FROM @FarmIdsOnlySpecificationUsed) )) ",
                                                     needHarvestYear ? " AND P.HarvestYearId = @HarvestYearId " : string.Empty));
                    // This parameter name is separate from @FarmIds in AppendFarmIdsCond, so both
                    // filters can be active in the same query.
                    _impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@FarmIdsOnlySpecificationUsed", FarmIds));
                }
                else
                {
                    _impl.Sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                                                     " AND\r\n                                     (EXISTS (SELECT 1                                   \r\n                                     FROM PV.Specification_Plot SP                                        \r\n                                     INNER JOIN PV.Plot P on ( SP.DomainId = P.DomainId AND SP.PlotId = P.Id)\r\n                                     WHERE PV.Specification.Id =  SP.SpecificationId\r\n                                     AND PV.Specification.DomainId = SP.DomainId\r\n                                     {0} )) ",
                                                     needHarvestYear ? " AND P.HarvestYearId = @HarvestYearId " : string.Empty));
                }
                // Added once, outside both branches, because either text may refer to
                // @HarvestYearId.
                if (needHarvestYear)
                {
                    // Added in one place only, so @HarvestYearId never appears twice in the
                    // parameter list.
                    _impl.Params.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                }
            }
        }

        /// <summary>
        /// Matches names that start with Name, with the collation from SqlQueryService. A null or
        /// empty Name adds no filter.
        /// </summary>
        private void AppendNameCond()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                _impl.Sb.Append(" AND PV.Specification.Name LIKE @Name ");
                _impl.Sb.AppendLine(SqlQueryService.GetCollate());
                _impl.Params.Add(SqlQueryService.CreateStartsWithStringParameter("@Name", Name));
            }
        }


        /// <summary>
        /// A null FarmIds adds no filter. An empty list returns only specifications with no
        /// company. Otherwise a specification is kept when it has no company or belongs to the
        /// company of one of the listed farms.
        /// </summary>
        private void AppendFarmIdsCond()
        {
            if (FarmIds != null)
            {
                // no parcel affected for the specifications modification --> no specification available
                if (FarmIds.Count == 0)
                {
                    _impl.Sb.AppendLine(" AND PV.Specification.CompanyId IS NULL ");
                    return;
                }
                _impl.Sb.AppendLine(" AND (EXISTS (SELECT 1 " +
                                                       "FROM PV.FarmGroup FG " +
                                                       "INNER JOIN PV.Farm F ON FG.Id = F.FarmGroupId AND FG.DomainId = F.DomainId" +
                                                       " WHERE PV.Specification.CompanyId = FG.CompanyId " +
                                                       "AND PV.Specification.DomainId = FG.DomainId" +
                                                       " AND (F.FarmId IN (SELECT Id FROM @FarmIds)))" +
                                                      " OR PV.Specification.CompanyId IS NULL) ");
                _impl.Params.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));
            }
        }
        /// <summary>
        /// Construire la requete sql
        /// </summary>
        public void Build()
        {
            // Clears the helper state from any earlier Build, so the parameters from that build
            // are not carried over.
            _impl.Reset();
            // Construction des différentes parties de la requête sql
            BuildSelect();
            // Each part is captured and the buffer cleared before the next part is built, so the
            // parts never overlap.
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

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        /// <summary>
        /// SpecificationIds is always cleared first. CompanyIds and DisplayOnlyVisibleInList keep
        /// their current values unless the filter provides new ones.
        /// </summary>
        public void SetFilter(SpecificationFilter filter)
        {
            SpecificationIds = null;
            if (filter == null)
            {
                return;
            }
            // Ids are only used when the loading level is ById and the list is not empty. In every
            // other case, specifications are not filtered by id.
            if (filter.Ids != null &&
                filter.LoadingLevel == LoadingLevel.ById &&
                filter.Ids.Count > 0)
            {
                SpecificationIds = filter.Ids.ToList();
            }

            if (filter.DefaultFilterSettings?.CompanyIds != null)
            {
                CompanyIds = filter.DefaultFilterSettings.CompanyIds;
            }

            if (filter.DefaultFilterSettings != null)
            {
                DisplayOnlyVisibleInList = filter.DefaultFilterSettings.DisplayOnlyVisibleInList;
            }
        }

        /// <summary>
        /// Sync loads ignore visibility. Ids and companies are only replaced when the sync filter
        /// gives a non-empty list.
        /// </summary>
        public void SetFilterSync(FilterBase filter)
        {
            DisplayOnlyVisibleInList = false;
            if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Any())
            {
                SpecificationIds = filter.SyncFilter.IdsToLoad.ToList();
            }

            if (filter.SyncFilter.CompanyIds != null && 
                filter.SyncFilter.CompanyIds.Any())
            {
                CompanyIds = filter.SyncFilter.CompanyIds.ToList();
            }
        }

        /// <summary>
        /// A table is needed when either the selected columns or the sorting columns refer to it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return (Fields.IsTableUsed(tableName)||SortingFields.IsTableUsed(tableName));
        }


        private bool NeedFertiCeilingJoin
        {
            get { return NeedTable("PV.FertiCeiling"); }
        }

        

        private bool NeedRestrictionActiveSubstanceGroup
        {
            get { return NeedTable("PV.RestrictionActiveSubstanceGroup"); }
        }

        private bool NeedRestrictionActiveSubstanceGroup_ActiveSubstance
        {
            get { return NeedTable("PV.RestrictionActiveSubstanceGroup_ActiveSubstance"); }
        }

        /// <summary>
        ///     Copie les paramètres SQL dans une liste.
        /// </summary>
        /// <param name="dst">Liste à laquelle est ajoutée les paramètres.</param>  
        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }
    }
}
