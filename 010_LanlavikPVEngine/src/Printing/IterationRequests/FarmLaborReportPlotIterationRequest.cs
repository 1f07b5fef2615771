/*
 * Supplies the plot variant of the farm-labor report, one labor at a time. InitCycleWithParameters
 * reads the labor id from the enclosing farm-group labor iteration, and InitCycleFromFarmLaborId
 * stores it as a single-id cycle. NeedIterationData combines those ids with the plot report
 * parameters, the parent farm when PageBreak is 2, and the document's default farms into a
 * FarmLaborReportFilter. It uses the PLOT concept and loads the report data as the data source.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using SqlCommand = Microsoft.Data.SqlClient.SqlCommand;
using SqlDataReader = Microsoft.Data.SqlClient.SqlDataReader;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using PV = Lanlavik.PV.Engine;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmLaborReportPlotIterationRequest : IterationRequestBase
    {
        #region Propriétés

        /// <summary>
        /// Récupérer ou écrire la main d'oeuvre souhaitée
        /// </summary>
        public Guid FarmLaborId
        {
            get
            {
                return this._farmLaborId;
            }
            set
            {
                this._farmLaborId = value;
            }
        }
        /// <summary>
        /// Set only to the last non-empty id handed to InitCycleFromFarmLaborId; otherwise it is
        /// Guid.Empty.
        /// </summary>
        private Guid _farmLaborId;
        public override string Name { get { return StaticName; } }
        /// <summary>
        /// Iteration name that this request serves itself in NeedIterationData.
        /// </summary>
        public static string StaticName { get { return "Bilan_mainDOeuvre_parcelle"; } }
        #endregion

        #region Méthodes

        /// <summary>
        /// Méthode nécessaire pour initialiser un cycle à partir des valeurs en paramètres qui dépendent du contexte de la requête
        /// </summary>
        /// <param name="iteration">Itération à mettre à jour avec les propriétés du cycle reconstruit</param>
        /// <param name="idForDataContext">Id de l'élément à utiliser pour le contexte de données</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null if no labor iteration encloses this one, and no cycle is then built.
            idForDataContext = null;

            Iteration farmLaborIteration = IterationRequestBase.GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);
            if (farmLaborIteration != null)
            {
                // The labor row's ID column must hold a Guid for this cast to succeed.
                idForDataContext = (Guid)farmLaborIteration.CurrentDataRecord["ID"];

                InitCycleFromFarmLaborId(idForDataContext);
            }
        }
        
        /// <summary>
        /// Méthode d'initialisation du cycle pour la main d'oeuvre
        /// </summary>
        public int InitCycleFromFarmLaborId(Guid? farmLaborId)
        {
            // With the selection cleared, NeedIterationData uses the cycle prepared here.
            SelectedIds = null;

            // Liste des id à initialiser
            List<Guid> ids = new List<Guid>();

            // Null or Guid.Empty returns 0 and keeps the previous CycleIds; any other id becomes a
            // one-id cycle and returns 1.
            if (farmLaborId != null && farmLaborId != Guid.Empty)
            {
                FarmLaborId = farmLaborId.Value;
                ids.Add(farmLaborId.Value);
            }

            // Initialisation du cycle
            if (ids.Count > 0)
                CycleIds = ids;

            // Retour là où tout est bon
            return ids.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    FarmLaborReportFilter dalFilter;
                    BusinessResult results = new BusinessResult();
                    List<Guid> FarmLaborIds = new List<Guid>();
                    Guid? ParentFarmId = Guid.Empty;
                    List<Guid> SelectedFarmIds = new List<Guid>();
                    List<SortedColumn> columns = null;

                    // Initialisation des filtres de l'itération
                    // Détermination des ids sur lesquels le cycle sera initialisé
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                        FarmLaborIds = this.SelectedIds;
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                        FarmLaborIds = this.CycleIds;

                    // A mismatched parameter type makes this cast throw, and the handler takes
                    // over. For PageBreak 2, the lookup goes from this iteration up to the labor
                    // iteration, then up to the farm iteration; other values keep ParentFarmId at
                    // Guid.Empty.
                    if (((FarmLaborPlotReportIterationParameters)this.IterationParameters).PageBreak == 2)
                    {
                        Iteration farmInfosIteration;
                        farmInfosIteration = IterationRequestBase.GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, e.Iteration);
                        farmInfosIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, farmInfosIteration);
                        // When no farm iteration comes back, reading its record throws and the
                        // error reaches the handler.
                        ParentFarmId = (Guid)farmInfosIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }
                    // Default farm ids are copied one by one into the list given to the filter.
                    if (ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)
                    {
                        foreach (Guid GuidElement in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds)
                        {
                            SelectedFarmIds.Add(GuidElement);
                        }
                    }

                    // A set EndingDate is pushed forward by 23:59:59, so midnight becomes the
                    // day's last second; a null EndingDate passes through unchanged. PLOT is the
                    // concept that sets this request apart from the crop and operation ones.
                    dalFilter = new FarmLaborReportFilter()
                    {
                        FarmLaborConcept = Common.Concept.PLOT,
                        FarmLaborIds = FarmLaborIds,
			            PeriodKindId = ((FarmLaborPlotReportIterationParameters)this.IterationParameters).PeriodKindId,
                        StartingDate = ((FarmLaborPlotReportIterationParameters)this.IterationParameters).StartingDate,
                        EndingDate = (((FarmLaborPlotReportIterationParameters)this.IterationParameters).EndingDate == null) ? ((FarmLaborPlotReportIterationParameters)this.IterationParameters).EndingDate : ((FarmLaborPlotReportIterationParameters)this.IterationParameters).EndingDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59),
                        HarvestYearId = ((FarmLaborPlotReportIterationParameters)this.IterationParameters).HarvestYearId,
                        PageBreak = ((FarmLaborPlotReportIterationParameters)this.IterationParameters).PageBreak,
                        ParentFarmId = ParentFarmId,
                        SelectedFarmIds = SelectedFarmIds
                    };

                    // Initialisation des données
		            e.DataSource = FarmLaborReportDalService.LoadFarmLaborReport(dalFilter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, results);
                }
                catch (Exception ex)
                {
                    // Any failure in the cast, tree walk or load is handed to the handler, and
                    // e.DataSource is not set by this call.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
                NeedOtherIteration(Name, sender, e);
            // True is returned in both branches.
            return true;
        }

        #endregion
    }
}
