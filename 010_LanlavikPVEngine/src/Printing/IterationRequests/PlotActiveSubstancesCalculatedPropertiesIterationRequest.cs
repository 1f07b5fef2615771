namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Classe redéfinissant l'itération 'Parcelle_culturale_substances_actives_champs_calcules'
    /// </summary>
    public class PlotActiveSubstancesCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the used fields.
        /// </summary>
        /// <value>The used fields.</value>
        public List<string> UsedFields { get; set; }

        /// <summary>
        ///  Surcharge de Name
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Parcelle_culturale_substances_actives_champs_calcules";
            }
        }

        /// <summary>
        /// Initialisation du cycle “result_request_id” à partir des données parentes
        /// </summary>
        /// <param name="iteration">Iteration courante</param>
        /// <param name="idForDataContext">Id pour le DataContext</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // IdForDataContext retourné.
            idForDataContext = default(Guid?);

            // ITERATION parente Substance Active de l'itération courante
            Iteration iterationPlotActiveSubstances = IterationRequestBase.GetParentIterationInTree(PlotActiveSubstancesIterationRequest.StaticName, iteration);
            // The substance id becomes the data context of the calculated-properties iteration,
            // which lets each parent substance row get its own context.
            if (iterationPlotActiveSubstances != default(Iteration))
            {
                // On passe l'ID de la substance active de l'itération parente au data context de l'itération des champs calculés
                idForDataContext = (Guid)iterationPlotActiveSubstances.CurrentDataRecord["IDT_SUBSTANCE"];
            }
        }

        /// <summary>
        /// Initialisation du cycle “result_request_id” à partir du Cycle de l'itération parente
        /// </summary>
        /// <param name="activeSubstanceId">ide de la substance active</param>
        /// <returns>Retourne le nombre d'Ids du cycle courant</returns>
        public int InitCycleFromActiveSubstance(Guid activeSubstanceId)
        {
            // TJRS définir les IDS de sélection à null
            this.SelectedIds = null;

            // Création de la liste d'Ids à partir de l'iteration parente
            var cycleIds = new List<Guid>();

            // Le cycle comportera l'Id transmis
            cycleIds.Add(activeSubstanceId);

            // On copie l'Id dans le cycle
            if (cycleIds.Count > 0)
            {
                this.CycleIds = cycleIds;
            }

            return cycleIds.Count;
        }

        /// <summary>
        /// Initialise une iteration à partir de données Piloté en fonction de sa requête et déclenche le Get du Lanlavik.Reporting Data
        /// </summary>
        /// <param name="sender">L'objet appelant l'évènement (l'iteration Parent en cours de traitement)</param>
        /// <param name="e">Arguments de l'évènement</param>
        /// <returns>Retourne True si la donnée a été demandée</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    this.UsedFields = new List<string>();

                    foreach (Field field in e.Iteration.Fields)
                    {
                        this.UsedFields.Add(field.Name);
                    }

                    // The filter uses only the selected plots and the used fields. The cycle's
                    // substance id is not part of it.
                    var filter = new PlotActiveSubstancesFilter
                    {
                        PlotIds = ((PlotActiveSubstancesIterationParameters)IterationParameters).SelectedPlotIds,
                        UsedFields = this.UsedFields,
                    };

                    var BR = new BusinessResult();

                    e.DataSource = DataAccessDalService.LoadPlotActiveSubstancesCalculatedProperties(filter, Connect, BR);
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    IterationExceptionHandler exep = new IterationExceptionHandler();
                    exep.Analyze(ex, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
