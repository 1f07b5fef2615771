/*
 * Builds a one-row data source of calculated values (active substance composition and quantities,
 * lot numbers, lot date, lot supplier) for the supply row currently printed by the parent
 * "Intervention_total_par_appros" iteration. InitCycleWithParameters must run first: it reads the
 * supply, national supply, action and farm ids from the current records of iterations in the
 * report tree and keeps them in fields. NeedIterationData then builds one filter from those
 * fields, the iteration parameters and the names of the fields the report actually lays out. It
 * runs one query for each of the five known fields that is used, and always returns all five
 * columns.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Répétition permettant d'obtenir les propriétés calculées pour un intrant d'une intervention (valeur agrégées et formatées éventuellement)
    /// </summary>
    public class ActionTotalSupplyCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Attributes

        /// <summary>
        /// Read from the Action iteration's INTERV_IDT; these fields are not reset at the start of
        /// InitCycleWithParameters, so a value from an earlier call stays when the matching
        /// iteration is not found.
        /// </summary>
        private Guid _actionId;
        private Guid _supplyId;
        /// <summary>
        /// Null when the parent record holds DBNull in IDAPPRO_REF.
        /// </summary>
        private Guid? _nationalSupplyId;
        private Guid? _farmId;

        #endregion

        #region Properties

        /// <summary>
        /// Gets Name
        /// </summary>
        public override string Name 
        { 
            // NeedIterationData compares the requested iteration's name with this value to decide
            // whether to answer or forward the request.
            get { return StaticName; } 
        }

        /// <summary>
        /// Gets StaticName
        /// </summary>
        public static string StaticName 
        { 
            get { return "Intervention_total_par_appros_champs_calcules"; } 
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initalise le cycle paramétré avec les bonnes informations provenant de l'itération parente "ActionTotalSupplyIterationRequest" (liste des ids d'interventions passés en paramètres),
        /// se lance si l'itération associée a un paramètre "Lui-même"
        /// </summary>
        /// <param name="iteration">Itérarion récupérée de l'arborescence des rapports</param>
        /// <param name="idForDataContext">Retourne l'Id utilisé pour récupérer le contexte de la base de donnée pour ce rapport</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Always null here, so this iteration never supplies an id for the data context.
            idForDataContext = null;

            Iteration parentIteration = GetParentIterationInTree(ActionTotalSupplyIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                _supplyId = (Guid)parentIteration.CurrentDataRecord["IDAPPRO"];
                _nationalSupplyId = parentIteration.CurrentDataRecord["IDAPPRO_REF"] == DBNull.Value ? (Guid?)null : (Guid?)parentIteration.CurrentDataRecord["IDAPPRO_REF"];

                // The Action iteration is searched from the supply parent rather than from this
                // iteration, so the action id is only found when the supply parent exists.
                Iteration actionCropIteration = GetIterationInTree(ActionIterationRequest.StaticName, parentIteration);

                if (actionCropIteration != null)
                {
                    _actionId = (Guid)actionCropIteration.CurrentDataRecord["INTERV_IDT"];
                }
            }

            // Searched independently of the supply parent, so the farm id can be set even when no
            // supply row is found.
            Iteration farmparentIteration = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            
            if (farmparentIteration != null)
            {
                _farmId = (Guid?)farmparentIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }
        }

        /// <summary>
        /// Retourne le dataReader de cette repetition si c'est cette itération qui est demandée, sinon redirige vers l'itération demandée
        /// </summary>
        /// <param name="sender">L'objet générant la demande de donnée</param>
        /// <param name="e">Les informations relatives à l'itération demandée</param>
        /// <returns>Flag précisant si la demande a été traité ou non</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Requests for other iterations are forwarded, and true is still returned.
            if (e.Iteration.Name != this.Name)
            {
                this.NeedOtherIteration(this.Name, sender, e);
                return true;
            }

            try
            {
                // The field names the report uses decide which queries run below, and they are
                // also passed to the data layer through the filter.
                var usedFields = e.Iteration.Fields.Select(f => f.Name).ToList();
                // This cast throws if the parameters are of another type; the exception is caught
                // below and no data source is set.
                ActionTotalSupplyCalculatedPropertiesIterationParameters parameters = (ActionTotalSupplyCalculatedPropertiesIterationParameters)this.IterationParameters;
                // IsUndersownActionIncluded is stored as a number: only 1 gives true, any other
                // value gives false. SupportId is left empty.
                PlotActionSupportSupplyCalculatedPropertiesPrintingFilter filter = new PlotActionSupportSupplyCalculatedPropertiesPrintingFilter
                {
                    ActionId = this._actionId,
                    SupplyId = this._supplyId,
                    NationalSupplyId = this._nationalSupplyId,
                    HarvestYearId = parameters.HarvestYearId,
                    IsUndersownActionIncluded = parameters.IsUndersownActionIncluded == 1,
                    SupportId = Guid.Empty,
                    UsedFields = usedFields,
                    FarmId = this._farmId
                };

                var errors = new BusinessResult();
                // Defaults that are kept when a field is not used or its query gives no single
                // value, so the column then prints as empty text.
                string compositionBusinessValue = string.Empty;
                string quantityBusinessValue = string.Empty;
                string lotNumbersBusinessValue = string.Empty;
                DateTime? lotNumbersDatesValue = null;
                string lotNumbersSupplierValue = string.Empty;

                // Each block runs its query only when the report uses that field. For example, a
                // report that shows only INTERV_APPRO_LISTE_NUMEROS_LOT runs a single query, at
                // the ListOfLots level.
                if (usedFields.Contains("INTERV_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION"))
                {
                    using (DataView substancesNamesDataView =
                        new DataView(DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(filter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.Substances, errors)))
                    {
                        // The value is taken only when there is exactly one row and its first cell
                        // is not DBNull; zero or several rows keep the empty default.
                        if (substancesNamesDataView.Count == 1 && substancesNamesDataView[0][0] != DBNull.Value)
                        {
                            compositionBusinessValue = (string)substancesNamesDataView[0][0];
                        }
                    }
                }

                if (usedFields.Contains("INTERV_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE"))
                {
                    using (DataView quantitiesDataView =
                        new DataView(DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(filter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.SubstancesNameAndQuantity, errors)))
                    {
                        if (quantitiesDataView.Count == 1 && quantitiesDataView[0][0] != DBNull.Value)
                        {
                            quantityBusinessValue = (string)quantitiesDataView[0][0];
                        }
                    }
                }

                if (usedFields.Contains("INTERV_APPRO_LISTE_NUMEROS_LOT"))
                {
                    using (DataView lotNumbersDataView =
                        new DataView(DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(filter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.ListOfLots, errors)))
                    {
                        if (lotNumbersDataView.Count == 1 && lotNumbersDataView[0][0] != DBNull.Value)
                        {
                            lotNumbersBusinessValue = (string)lotNumbersDataView[0][0];
                        }
                    }
                }

                if (usedFields.Contains("INTERV_APPRO_DATE_LISTE_NUMEROS_LOT"))
                {
                    using (DataView lotNumbersDataView =
                        new DataView(DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(filter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.FirstOperationDateLotsList, errors)))
                    {
                        if (lotNumbersDataView.Count == 1 && lotNumbersDataView[0][0] != DBNull.Value)
                        {
                            // This is the only value that is not text; it stays null when no
                            // single date is returned.
                            lotNumbersDatesValue = (DateTime?)lotNumbersDataView[0][0];
                        }
                    }
                }

                if (usedFields.Contains("INTERV_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT"))
                {
                    using (DataView lotNumbersDataView =
                        new DataView(DataAccessDalService.LoadPlotActionSupportSupplyCalculatedProperties(filter, this.Connect, PlotActionSupportSupplyCalculatedPlotInfoLevel.SupplierLotNumbers, errors)))
                    {
                        if (lotNumbersDataView.Count == 1 && lotNumbersDataView[0][0] != DBNull.Value)
                        {
                            lotNumbersSupplierValue = (string)lotNumbersDataView[0][0];
                        }
                    }
                }
                
                // All five columns are always declared, even unused ones, so every field the
                // report may bind resolves against the reader.
                var table = new DataTable { Locale = CultureInfo.CurrentCulture };
                table.Columns.Add("INTERV_APPRO_LISTE_SUBSTANCES_ACTIVES_COMPOSITION", typeof(string));
                table.Columns.Add("INTERV_APPRO_LISTE_SUBSTANCES_ACTIVES_QUANTITE", typeof(string));
                table.Columns.Add("INTERV_APPRO_LISTE_NUMEROS_LOT", typeof(string));
                table.Columns.Add("INTERV_APPRO_DATE_LISTE_NUMEROS_LOT", typeof(DateTime));
                table.Columns.Add("INTERV_APPRO_FOURNISSEUR_LISTE_NUMEROS_LOT", typeof(string));
                // Values are given in the same order as the columns were added; a null date is
                // stored as DBNull.
                table.Rows.Add(compositionBusinessValue, quantityBusinessValue, lotNumbersBusinessValue, lotNumbersDatesValue, lotNumbersSupplierValue);

                e.DataSource = table.CreateDataReader();
            }
            catch (Exception ex)
            {
                // When an exception occurs before the reader is created, e.DataSource stays unset.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            return true;
        }

        #endregion
    }
}
