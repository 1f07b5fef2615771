namespace Lanlavik.PV.Core.Action
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Classe en charge de la construction de la requête SQL en fonction du filtre fourni
    /// </summary>
    public class HarvestMovementQueryBuilder
    {
        /// <summary>
        /// Holds the shared StringBuilder, the indentation state and the SQL parameters used by all
        /// three clauses.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        /// <summary>
        /// Initialise une nouvelle instance de la classe HarvestMovementQueryBuilder
        /// </summary>
        public HarvestMovementQueryBuilder()
        {
            this._impl = new QueryBuilderHelper();
            this.Fields = new QueriedExpressionCollection();
            this.KeywordsPrefix = string.Empty;
        }

        /// <summary>
        /// Gets or sets liste des ids de récoltes à charger
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// Gets or sets liste des ids de actions dont on souhaite récupérer les récoltes
        /// si nulle ou vide, pas de filtre sur le champ Id
        /// </summary>
        public IList<Guid> ActionIds { get; set; }

        /// <summary>
        /// Gets or sets liste des ids des sol/cuvée à filtrer
        /// </summary>
        public IList<Guid> SupportIds { get; set; }

        /// <summary>
        /// Gets or sets liste des ids des récoltes à filtrer
        /// </summary>
        public IList<Guid> HarvestIds { get; set; }

        /// <summary>
        /// Gets or sets liste des ids des espèces afin de filtrer le résultat en conséqence
        /// </summary>
        public IList<int> BotanicalSpeciesIds { get; set; }

        /// <summary>
        /// Gets or sets liste des farmIds antenne
        /// </summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>
        /// Gets or sets identifiant campagne
        /// Utilisé comme filtre dans le cas des consultations selection antenne dont la liste est issue
        /// du service farmList
        /// L'utilisation de cet attribut est exclusif avec HarvestYearFarmIds
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Gets or sets une liste de campagne/antenne à filtrer
        /// </summary>
        public IList<Tuple<Guid, Guid>> HarvestYearFarmIds { get; set; }

        /// <summary>
        /// Gets or sets liste des ids des tiers pour lesquels il faut ramener uniquement les récoltes faites en prestation
        /// </summary>
        public IList<Guid> ThirdIds { get; set; }

        /// <summary>
        /// Gets or sets liste des destinations des mouvements de récolte
        /// </summary>
        public IList<HarvestDestinationKind> Destinations { get; set; }

        /// <summary>
        /// Gets or sets indique le statut de l'action (renseignés, non renseignés)
        /// </summary>
        public int? ActionStatusId { get; set; }

        /// <summary>
        /// Gets or sets un value indiquant si on doit activer le Distinct dans la requête
        /// </summary>
        public bool Distinct { get; set; }

        /// <summary>
        /// Gets le conteneur des champs pour la requête SQL
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Gets or sets a value indiquant le prefix à appliquer sur les mots clefs de l'API SQL
        /// </summary>
        public string KeywordsPrefix
        {
            get { return this._impl.KeywordsPrefix; }
            set { this._impl.KeywordsPrefix = value; }
        }

        /// <summary>
        /// Gets texte de la clause SELECT de la requête
        /// </summary>
        public string Select { get; private set; }

        /// <summary>
        /// Gets texte de la clause FROM de la requête
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// Gets texte de la clause WHERE de la requête
        /// </summary>
        public string Where { get; private set; }

        /// <summary>
        /// Gets texte de la requête
        /// </summary>
        public string Query
        {
            get
            {
                // Empty or stale until Build has run. Each clause carries its own leading keyword.
                return this.Select + this.From + this.Where;
            }
        }

        /// <summary>
        /// Gets liste des paramètres de la requête
        /// </summary>
        public List<SqlParameter> Params
        {
            get
            {
                return this._impl.Params;
            }
        }

        /// <summary>
        /// Copy les paramètres dans une autre collection
        /// </summary>
        public void CopyParams(IList dst)
        {
            this._impl.CopyParams(dst);
        }

        /// <summary>
        /// Construction de la requête SQL en fonction du filtre fourni
        /// </summary>
        public void Build()
        {
            // Every clause is built into the same StringBuilder. It is captured and then cleared
            // before the next clause so the texts do not accumulate.
            this._impl.Reset();
            this.BuildSelect();
            this.Select = this._impl.Sb.ToString();

            this._impl.Sb.Clear();
            this.BuildFrom();
            this.From = this._impl.Sb.ToString();

            this._impl.Sb.Clear();
            this.BuildWhere();
            this.Where = this._impl.Sb.ToString();

            this._impl.Sb.Clear();
        }

        /// <summary>
        /// Construction de la clause SELECT de la requête
        /// </summary>
        private void BuildSelect()
        {
            this._impl.SelectClause(this.Fields, -1, this.Distinct);
        }

        /// <summary>
        /// Construction de la clause FROM de la requête
        /// </summary>
        private void BuildFrom()
        {
            this._impl.FromClause("PV.ActionSupport_HarvestMovement");

            // The plot join must precede the HarvestYearFarmIds join and the FarmId WHERE
            // condition, since both reference PV.Plot.
            if (this.NeedPlot)
            {
                this._impl.InnerJoin(1, "PV.ActionSupport_HarvestMovement", "SupportId", "PV.Plot", "SupportId");
            }

            // Joining on the table-valued parameter filters to the exact (year, farm) pairs. For
            // example, (Y1, F1) and (Y2, F2) do not match (Y1, F2).
            if (this.HarvestYearFarmIds != null)
            {
                this._impl.AppendIndent(2);
                this._impl.AppendLine("INNER JOIN @HarvestYearFarmIds HarvestYearFarmIds ON PV.Plot.HarvestYearId = HarvestYearFarmIds.Value1 AND PV.Plot.FarmId = HarvestYearFarmIds.Value2");
                this.Params.Add(SqlQueryService.CreateNListParameter("@HarvestYearFarmIds", this.HarvestYearFarmIds));
            }

            // Also triggered by the status and harvest year filters, since both are WHERE
            // conditions on PV.Action.
            if (this.NeedActionJoin)
            {
                this._impl.InnerJoin(1, "PV.ActionSupport_HarvestMovement", "ActionId", "PV.Action", "Id");
            }

            if (this.NeedActionSupportHarvest)
            {
                // Matched on all three key columns together, so each movement joins only its own
                // harvest, action and support row.
                this._impl.Join(1, QueryBuilderJoinTypes.EquijoinInner, "PV.ActionSupport_HarvestMovement", new List<string> { "HarvestId", "ActionId", "SupportId" }, "PV.ActionSupport_Harvest", new List<string> { "HarvestId", "ActionId", "SupportId" });

                // PV.Harvest is reachable only through ActionSupport_Harvest, so its join is
                // nested here. NeedActionSupportHarvest is true whenever NeedHarvest is.
                if (this.NeedHarvest)
                {
                    this._impl.InnerJoin(2, "PV.ActionSupport_Harvest", "HarvestId", "PV.Harvest", "Id");
                }
            }
        }

        /// <summary>
        /// Construction de la clause WHERE de la requête
        /// </summary>
        private void BuildWhere()
        {
            this._impl.WhereClause("PV.ActionSupport_HarvestMovement");
            this._impl.WhereCondition("PV.ActionSupport_HarvestMovement", "Id", this.Ids, false);
            this._impl.WhereCondition("PV.ActionSupport_HarvestMovement", "ActionId", this.ActionIds, false);
            this._impl.WhereCondition("PV.ActionSupport_HarvestMovement", "SupportId", this.SupportIds, false);
            this._impl.WhereCondition("PV.ActionSupport_HarvestMovement", "HarvestId", this.HarvestIds, false);
            this._impl.WhereCondition("PV.Plot", "FarmId", this.FarmIds, false);
            this._impl.WhereCondition("PV.ActionSupport_HarvestMovement", "ThirdId", this.ThirdIds, false);

            // Only a single destination filters. Both destinations, or none, leave ThirdId
            // unrestricted.
            if (this.Destinations != null && this.Destinations.Count == 1)
            {
                if (this.Destinations.Contains(HarvestDestinationKind.Cellar))
                {
                    this._impl.AppendLine(" AND PV.ActionSupport_HarvestMovement.ThirdId IS NULL ");
                }
                else if (this.Destinations.Contains(HarvestDestinationKind.Third))
                {
                    this._impl.AppendLine(" AND PV.ActionSupport_HarvestMovement.ThirdId IS NOT NULL ");
                }
            }

            if (this.ActionStatusId != null)
            {
                this._impl.WhereCondition("PV.Action", "ActionStatusId", this.ActionStatusId);
            }

            // Guid.Empty means no harvest year filter.
            if (this.HarvestYearId != Guid.Empty)
            {
                this._impl.WhereCondition("PV.Action", "HarvestYearId", this.HarvestYearId);
            }

            // A non-null BotanicalSpeciesIds also forces the PV.Harvest join through NeedHarvest.
            this._impl.WhereCondition("PV.Harvest", "BotanicalSpeciesId", this.BotanicalSpeciesIds, false);
        }

        private bool NeedActionJoin
        {
            // Whenever the SELECT fields or the filters reference a table, the join for that table
            // must be emitted, or the query refers to an unjoined table.
            get { return this.NeedTable("PV.Action") || this.ActionStatusId != null || this.HarvestYearId != Guid.Empty; }
        }

        private bool NeedActionSupportHarvest
        {
            get
            {
                return this.NeedTable("PV.ActionSupport_Harvest") || this.NeedHarvest;
            }
        }

        private bool NeedHarvest
        {
            get { return this.NeedTable("PV.Harvest") || this.BotanicalSpeciesIds != null; }
        }

        private bool NeedPlot
        {
            // Both FarmIds and HarvestYearFarmIds reference PV.Plot columns, so either one
            // requires the plot join.
            get { return this.NeedTable("PV.Plot") || this.FarmIds != null || this.HarvestYearFarmIds != null; }
        }

        /// <summary>
        /// Vérifie l'utilisation d'une asbtraction particuliere de la base de données (table/vue/requête)
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return this.Fields.IsTableUsed(tableName);
        }
    }
}
