namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Répétition d'affichage des parcelles de main d'oeuvre pour chaque intervention de l'itération parente
    /// </summary>
    public class FarmLaborReportActionPlotIterationRequest : IterationRequestBase
    {
        #region Properties

        /// <summary>
        /// Gets identifiant de la main d'oeuvre courante
        /// </summary>
        public Guid FarmLaborId { get; set; }

        /// <summary>
        /// Identifiant de l'exploitation
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Gets identifiant de l'intervention en cours
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Gets Name
        /// </summary>
        public override string Name
        {
            get { return FarmLaborReportActionPlotIterationRequest.StaticName; }
        }

        /// <summary>
        /// Gets StaticName
        /// </summary>
        public static string StaticName
        {
            get { return "Bilan_mainDOeuvre_interventionParcelle"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initalise le cycle paramétré avec les bonnes informations provenant de l'itération parente "FarmLaborReportChronoIterationRequest",
        /// se lance si l'itération associée a un paramètre "Lui-même"
        /// </summary>
        /// <param name="iteration">una iteración recuperada del arbol de los informes</param>
        /// <param name="idForDataContext">Retourne l'Id utilisé pour récupérer le contexte de la base de donnée pour ce rapport</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // The action comes from the chronological labour report parent; the workforce and the
            // farm are read only when that parent exists.
            Iteration farmLaborReportActionParentIteration = GetParentIterationInTree(FarmLaborReportChronoIterationRequest.StaticName, iteration);

            if (farmLaborReportActionParentIteration != null)
            {
                this.ActionId = (Guid)farmLaborReportActionParentIteration.CurrentDataRecord["IDT_INTERV"];

                Iteration farmGroupFarmLaborIteration = GetIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);
                if (farmGroupFarmLaborIteration != null)
                {
                    // The workforce id is taken from the ID column of the farm-group workforce
                    // iteration.
                    this.FarmLaborId = (Guid)farmGroupFarmLaborIteration.CurrentDataRecord["ID"];
                }

                Iteration farmparentIteration = GetIterationInTree(FarmIterationRequest.StaticName, iteration);

                if (farmparentIteration != null)
                {
                    this.FarmId = (Guid)farmparentIteration.CurrentDataRecord["EXPLOIT_IDT"];
                }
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
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Stays null, so ordering comes only from the iteration's sort descriptions.
                    List<SortedColumn> sortedColumn = null;

                    // On execute la requête qui recupere les donnees
                    FarmLaborReportFilter filter = new FarmLaborReportFilter
                                                   {
                                                       FarmLaborConcept = Concept.Action,
                                                       FarmLaborIds = new List<Guid>
                                                                      {
                                                                          this.FarmLaborId
                                                                      },
                                                       PeriodKindId =
                                                           ((FarmLaborReportIterationParameters)this.IterationParameters)
                                                           .PeriodKindId,
                                                       StartingDate =
                                                           ((FarmLaborReportIterationParameters)this.IterationParameters)
                                                           .StartingDate,
                                                       EndingDate =
                                                           ((FarmLaborReportIterationParameters)this.IterationParameters)
                                                           .EndingDate,
                                                       HarvestYearId =
                                                           ((FarmLaborReportIterationParameters)this.IterationParameters)
                                                           .HarvestYearId,
                                                       SelectedFarmIds = !GuidHelper.IsNullOrEmpty(this.FarmId)
                                                                             ? new List<Guid>
                                                                               {
                                                                                   this.FarmId
                                                                               }
                                                                             : null,
                                                       CurrentActionId = this.ActionId
                                                   };
                    // The filter is restricted to the current action and a single workforce id; an
                    // empty FarmId yields a null farm list instead of a list holding Guid.Empty.
                    e.DataSource =
                        new FarmLaborReportChronoDal
                        {
                            Connect = this.Connect
                        }.LoadActionPlots(
                            filter,
                            GetOrderBy(
                                sortDescriptions: e.Iteration.SortDescriptions,
                                sortedColumns: sortedColumn,
                                callerIterationBase: this));
                }
                catch (Exception ex)
                {
                    // Exceptions are passed to the handler and true is still returned, leaving no
                    // data source.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
