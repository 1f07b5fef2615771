/*
 * Assembles the SQL text and parameters for reading label descriptions, adding joins only for the
 * tables that the selected fields or the filters need. The FROM part always starts from
 * PV.LabelDescription; one left-join chain reaches the label variable tables and a separate
 * inner-join chain reaches the map sheet settings and category tables. Formatting, parameter
 * collection and clause writing are delegated to a QueryBuilderHelper, so Fields and the filter
 * properties must be set before Build is called, after which Query and Params hold the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Labels
{
    public class LabelSettingsQueryBuilder
    {
        #region Variables locales
        /// <summary>
        /// Helper that owns the string builder, the parameter list and the formatting settings; the
        /// public formatting properties read and write it directly.
        /// </summary>
        private readonly QueryBuilderHelper _impl;
        #endregion

        #region Propriétés
        /// <summary>
        /// Comment concatener les paramètres de filtre
        /// </summary>
        public QueryBuilderParamsHandling ParamsHandling
        {
            get { return _impl.ParamsHandling; }
            set { _impl.ParamsHandling = value; }
        }

        /// <summary>
        /// Nombre de caractères du décalage à gauche pour chaque phrase keyword de SQL ("SELECT", "FROM" etc.)
        /// </summary>
        public int Indent
        {
            get { return _impl.Indent; }
            set { _impl.Indent = value; }
        }

        /// <summary>
        /// Préfixe des keywords SQL
        /// </summary>
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        /// <summary>
        /// Domaine
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Champs à sélectionner
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Thèmes du filtre
        /// </summary>
        public IList<Guid> ThemeIds { get; set; }

        /// <summary>
        /// Canevas du filtre
        /// </summary>
        public IList<Guid> MapSheetSettingsIds { get; set; }

        /// <summary>
        /// Feuilles de catégorie du filtre
        /// </summary>
        public IList<Guid> MapCategorySheetIds { get; set; }

        /// <summary>
        /// Third filter applied to PV.MapSheetSettings.ThirdId; a non-null list forces the join on
        /// that table.
        /// </summary>
        public IList<Guid> ThirdIds { get; set; }
        /// <summary>
        /// Passed with ThirdIds to the helper's condition on PV.MapSheetSettings.ThirdId.
        /// </summary>
        public bool ThirdNull { get; set; }
       
        /// <summary>
        /// Sélectionne des valeurs distinctes
        /// </summary>
        public bool Distinct { get; set; }

        /// <summary>
        /// Requête SQL
        /// </summary>
        public string Query { get; private set; }

        /// <summary>
        /// Liste des paramètres
        /// </summary>
        public List<Microsoft.Data.SqlClient.SqlParameter> Params
        {
            get { return _impl.Params; }
        }

        /// <summary>
        /// Copie les paramètres dans dst
        /// </summary>
        /// <param name="dst">Cible de copie</param>
        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }
        #endregion

        #region Construction et initialisation
        public LabelSettingsQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            this.Fields = new QueriedExpressionCollection();
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Construit la requête SQL des paramètres d'étiquette courants
        /// </summary>
        public void Build()
        {
            // Reset clears the previous text and parameters, so Build can be called again after
            // the filters change; SELECT, FROM and WHERE must be written in this order.
            _impl.Reset();
            this.BuildSelect();
            this.BuildFrom();
            this.BuildWhere();

            // Rows are ordered by description then VarOrder only when the label variable tables
            // are joined, keeping each description's variables together and in order.
            if (NeedLabelVariableDescriptionJoin)
            {
                _impl.AppendIndent(Indent);

                _impl.OrderByClause(new[] 
                { 
                    "PV.LabelDescription.Id",
                    "PV.LabelVariableDescription.VarOrder"                    
                });                
            }
            
            // Query is only refreshed here, so changing a property afterwards has no effect until
            // Build runs again.
            this.Query = _impl.Sb.ToString();
        }

        /// <summary>
        /// Construit la partie SELECT de la requête
        /// </summary>
        private void BuildSelect()
        {
            _impl.SelectClause(Fields, -1, this.Distinct);
        }

        /// <summary>
        /// Construit la partie FROM de la requête
        /// </summary>
        private void BuildFrom()
        {         
            // Every join below hangs off PV.LabelDescription, so it is always the root table.
            _impl.FromClause("PV.LabelDescription");

            if (NeedLabelVariableDescriptionJoin)
            {
                // Left outer joins keep descriptions that have no variables; their variable
                // columns come back as NULL.
                _impl.LeftOuterJoin(1, "PV.LabelDescription", "Id", "PV.LabelVariableDescription", "LabelDescriptionId");

                if (NeedLabelVariableJoin)
                {
                    // PV.LabelVariable is joined with both the Lanlavik domain id and the current
                    // domain id, so variables of either domain can match.
                    _impl.LeftOuterJoin(2, "PV.LabelVariableDescription", "LabelVariableId", "PV.LabelVariable", "LabelVariableId", null, SqlQueryService.GetLanlavikDomainId(), SqlQueryService.GetCurrentDomainId());
                    if (NeedVariableJoin)
                    {
                        _impl.LeftOuterJoin(3, "PV.LabelVariable", "LabelVariableId", "PV.Variable", "Id");
                    }
                }
            }

            // Unlike the variable chain, these are inner joins, so a description without matching
            // settings, sheet or category rows is removed from the result once the join is needed.
            if (NeedMapSheetSettingsJoin)
            {
                _impl.InnerJoin(1, "PV.LabelDescription", "MapSheetSettingsId", "PV.MapSheetSettings", "Id");

                if (NeedMapCategorySheetJoin)
                {
                    _impl.InnerJoin(2, "PV.MapSheetSettings", "MapCategorySheetId", "PV.MapCategorySheet", "Id");
                    if (NeedMapCategoryJoin)
                    {
                        _impl.InnerJoin(3, "PV.MapCategorySheet", "MapCategoryId", "PV.MapCategory", "Id");
                    }
                }
            }
        }

        private void BuildWhere()
        {
            // The domain condition on PV.LabelDescription is written first; the following filter
            // conditions are handed to the helper with each list.
            _impl.WhereClause("PV.LabelDescription", DomainId);
            _impl.WhereCondition("PV.LabelDescription", "LegendVariableId", this.ThemeIds, false);
            _impl.WhereCondition("PV.LabelDescription", "MapSheetSettingsId", this.MapSheetSettingsIds, false);

            // These two conditions target PV.MapSheetSettings, which NeedMapSheetSettingsJoin
            // joins whenever MapCategorySheetIds or ThirdIds is non-null.
            _impl.WhereCondition("PV.MapSheetSettings", "MapCategorySheetId", this.MapCategorySheetIds, false);
            _impl.WhereCondition("PV.MapSheetSettings", "ThirdId", this.ThirdIds, this.ThirdNull);

        }

        /// <summary>
        /// A table is needed when any selected field refers to it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }

        /// <summary>
        /// Each Need property also returns true when a table further down its chain is needed; for
        /// example a field on PV.MapCategory makes NeedMapCategoryJoin, NeedMapCategorySheetJoin
        /// and this property true, so all three inner joins are written.
        /// </summary>
        private bool NeedMapSheetSettingsJoin
        {
            get
            {
                return NeedTable("PV.MapSheetSettings") || this.ThirdIds != null || this.MapCategorySheetIds != null || NeedMapCategorySheetJoin;
            }
        }

        private bool NeedMapCategorySheetJoin
        {
            get
            {
                return NeedTable("PV.MapCategorySheet") || NeedMapCategoryJoin;
            }
        }

        private bool NeedMapCategoryJoin
        {
            get { return NeedTable("PV.MapCategory"); }
        }

        /// <summary>
        /// A field on PV.Variable alone turns on the whole left-join chain through PV.LabelVariable
        /// and PV.LabelVariableDescription, and with it the ORDER BY in Build.
        /// </summary>
        private bool NeedLabelVariableDescriptionJoin
        {
            get { return NeedTable("PV.LabelVariableDescription") || NeedLabelVariableJoin; }
        }

        private bool NeedLabelVariableJoin
        {
            get { return NeedTable("PV.LabelVariable") || NeedVariableJoin; }
        }

        private bool NeedVariableJoin
        {
            get { return NeedTable("PV.Variable"); }
        }
        #endregion
    }

}
