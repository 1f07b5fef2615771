namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region NameSpaces

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    #endregion

    /// <summary>
    /// La requête sur la parcelle culturale pour l'itération des types d'action sur l'exploitation
    /// </summary>
    public class SupplyPlotActionFarmIterationRequest : IterationRequestBase
    {
        #region Properties

        /// <summary>
        /// Gets the name of the iteration.
        /// </summary>
        public override string Name
        {
            get
            {
                // Returns the static name, so that a lookup by StaticName and a match on
                // e.Iteration.Name compare the same text.
                return SupplyPlotActionFarmIterationRequest.StaticName;
            }
        }

        /// <summary>
        /// Gets the name of the iteration (statically).
        /// </summary>
        public static string StaticName
        {
            get
            {
                // Other requests find this iteration in the tree by this exact text, so changing
                // it breaks those lookups.
                return "Appros_parcelle_culturale_exploitation";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Cette méthode permet à la requête de faire appel à l'itération qui lui fournit les identifiants des lignes de sa source de données.
        /// </summary>
        /// <param name="iteration">itération qui demande l'appel de l'itération requise.</param>
        /// <param name="idForDataContext">identifiant propre à cette itération, pour recharger ses données.</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when no parent supply iteration is found, and then CycleIds is left as it
            // was.
            idForDataContext = null;
            // The parent row supplies the single support id that this iteration is driven by.
            Iteration iterationAppelTypePlur = GetParentIterationInTree(SupplyPlotActionIterationRequest.StaticName, iteration);

            if (iterationAppelTypePlur != null)
            {
                // The direct cast throws if the parent record's "IDT" column is null or not a
                // Guid.
                idForDataContext = ((Guid)iterationAppelTypePlur.CurrentDataRecord["IDT"]);                
                this.InitCycleFromSupplyId(idForDataContext);
            }
        }

        /// <summary>
        /// Builds CycleIds from a single supply id and returns how many ids were kept (0 or 1). A
        /// null or empty id keeps the previous CycleIds untouched instead of clearing them.
        /// </summary>
        public int InitCycleFromSupplyId(Guid? supplyId)
        {
            List<Guid> supplyIds = new List<Guid>();

            if (!GuidHelper.IsNullOrEmpty(supplyId))
            {
                supplyIds.Add(supplyId.Value);
            }

            // CycleIds is only replaced when there is an id, so an empty call never wipes an
            // earlier cycle.
            if (supplyIds.Any())
            {
                this.CycleIds = supplyIds;
            }

           return supplyIds.Count;
        }

        /// <summary>
        /// Détermine si la requête doit renvoyer le dataSource.
        /// Cette méthode est appelée par l'itération dès que son DataSource est null.
        /// </summary>
        /// <param name="sender">L'itération</param>
        /// <param name="e">Les informations sur le besoin de données</param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // in iteration specified
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    SupplyPlotActionFarmPrintingFilter imputationPlotCriteria;
                    BusinessResult dalResult = new BusinessResult();

                    // les ids des supports à utiliser, soit les ids de la cascade
                    List<Guid> supplyIds = new List<Guid>();

                    // gerer les tri pour ce report
                    List<SortedColumn> sortColumnList = null;

                    // Gere es ActionStatus
                    List<int> tabStatusToSearch = new List<int>();

                    // ActionStatuses is used as a flag set, so several statuses can be combined
                    // and each one adds its own code.
                    ActionStatuses actionStatusToUse = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).ActionStatus;

                    if (actionStatusToUse != ActionStatuses.None)
                    {
                        if ((actionStatusToUse & ActionStatuses.Warning) == ActionStatuses.Warning)
                        {
                            tabStatusToSearch.Add(4);
                        }
                        if ((actionStatusToUse & ActionStatuses.ToDo) == ActionStatuses.ToDo)
                        {
                            tabStatusToSearch.Add(2);
                        }
                        if ((actionStatusToUse & ActionStatuses.Done) == ActionStatuses.Done)
                        {
                            tabStatusToSearch.Add(1);
                        }
                    }
                    else
                    {
                        // With no status chosen, the default is codes 2 and 1, so actions matching
                        // only code 4 are left out.
                        tabStatusToSearch.Add(2);
                        tabStatusToSearch.Add(1);
                    }

                    // Recuperer les ids de la cascade depuis la selection ou avec les filtres
                    if ((this.SelectedIds != null) && (this.SelectedIds.Count > 0))
                    {
                        // recup par parcelles sélectionnées directement
                        supplyIds = this.SelectedIds;
                    }
                    else if ((this.CycleIds != null) && (this.CycleIds.Count > 0))
                    {
                        // An explicit selection wins over the ids gathered by the cascade.
                        supplyIds = this.CycleIds;
                    }

                    // l'initialisation du filtre
                    imputationPlotCriteria = new SupplyPlotActionFarmPrintingFilter
                    {
                        HarvestId = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).HarvestYearId,
                        SupplyId = supplyIds.First(),
                        PlotIdsSelected = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).SelectedPlotIds,
                        ActionStatus = tabStatusToSearch,
                        PeriodKindId = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).PeriodKindId,
                        StartingDate = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).StartingDate,
                        EndingDate = ((SupplyPlotActionFarmIterationParameters)this.IterationParameters).EndingDate,
                    };

                    // First() in the filter needs at least one support id. With neither
                    // SelectedIds nor CycleIds set, it throws and the handler below takes the
                    // exception.
                    e.DataSource = DataAccessDalService.LoadSupplyPlotActionFarm(imputationPlotCriteria, GetOrderBy(e.Iteration.SortDescriptions, sortColumnList, this), null, dalResult);
                }
                catch (Exception ex)
                {
                    // Errors are reported through the handler and not rethrown, so e.DataSource
                    // can stay unset while true is still returned.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                // Requests for another iteration are passed on by name, not answered here.
                NeedOtherIteration(Name, sender, e);
            }
            // Always true, whether the data was loaded here, delegated, or failed.
            return true;
        }

        #endregion
    }
}
