using System;
using System.Collections.Generic;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using IterationRequestsBase = Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Supplies the report's seed treatment and supply rows for one plot and one action, both taken
    /// from the enclosing iterations of the report tree.
    /// </summary>
    public class PlotSeedTreatmentsSupplyIterationRequest : IterationRequestBase
    {
        #region Proprietes

        /// <summary>
        /// Guid.Empty until InitCycleWithParameters finds a plot iteration; it is read only after
        /// an action iteration was found.
        /// </summary>
        public Guid PlotId { get; set; }
        public Guid ActionId { get; set; }
        /// <summary>
        /// Rebuilt on each data request from the fields the report iteration declares, so the
        /// select clause matches what the report prints.
        /// </summary>
        public List<string> UsedFields { get; set; }

        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get
            {
                // This name is matched against e.Iteration.Name in NeedIterationData; renaming it
                // here alone stops this request from loading its data.
                return "Parcelle_Traitements_Semences_Appros";
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Methode executée pour initialiser des éléments du cycle avec les parametres passées
        /// </summary>
        /// <param name="iteration">Iteration ayant appellée le cycle</param>
        /// <param name="idForDataContext">Identifiant pour le contexte d'iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // This request never sets a data context id, so callers always receive null here.
            idForDataContext = null;
            // Dans le cas d'une impression de popup, on récupère la première ligne de l'itération Intervention avec laquelle la popup est liée
            Iteration actionIteration = GetIterationInTree(PlotActionIterationRequest.StaticName, iteration);
            // Without an enclosing action iteration neither id is set, and the filter is later
            // built with Guid.Empty for both.
            if (actionIteration != null)
            {
                // The cast throws if the current record holds DBNull or a non-Guid value for this
                // column.
                ActionId = (Guid)actionIteration.CurrentDataRecord["PINTERV_IDINTERV"];

                Iteration plotIteration = GetIterationInTree(PlotIterationRequest.StaticName, iteration);
                if (plotIteration != null)
                {
                    // The plot is looked up only inside the action branch, so a plot iteration
                    // alone leaves PlotId unset.
                    PlotId = (Guid)plotIteration.CurrentDataRecord["PARC_IDT"];
                }
            }
        }

        /// <summary>
        /// Methode executée lors du NeedIterationData si l'itération ciblée par le cycle est l'itération attendue c'est à dire l'itération principale du cycle
        /// </summary>
        /// <param name="sender">Objet ayant déclenché l'evenement</param>
        /// <param name="e">Argument de l'evenement</param>
        /// <returns>True si l'evenement a été traité, false sinon</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Requests for other iteration names are handed to NeedOtherIteration rather than
            // answered here.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Création du businessResult
                    BusinessResult result = new BusinessResult();

                    // Ajout des champs utilisés par le rapport pour alimenter la clause select de la requete
                    UsedFields = new List<string>();
                    // Each field name is added as it appears, so a field declared twice is listed
                    // twice.
                    foreach (Field f in e.Iteration.Fields)
                    {
                        UsedFields.Add(f.Name);
                    }

                    // Donnees à passer à l'itération
                    PlotSeedTreatmentsSupplyPrintingFilter plotSeedTreatmentsSupplyFilter = new PlotSeedTreatmentsSupplyPrintingFilter() { PlotId = this.PlotId, ActionId = this.ActionId, UsedFields = this.UsedFields };

                    // Chargement des donnees
                    e.DataSource = new Lanlavik.PV.Engine.DataAccess.PhytoDiary.PhytoDiaryDal(result, this.Connect).Load(plotSeedTreatmentsSupplyFilter);
                }
                catch (Exception ex)
                {
                    // A load failure is passed to the handler and e.DataSource stays as it was;
                    // the method still returns true.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this, null);
                }
            }
            // Cas des itérations suplémentaires qui peuvent faire également partie du cyle ou non  
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            // True is returned on every path, including after a failure.
            return true;
        }
        #endregion Public Methods


    }
}
