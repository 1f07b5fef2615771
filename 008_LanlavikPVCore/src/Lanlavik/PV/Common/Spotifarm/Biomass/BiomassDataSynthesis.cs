namespace Lanlavik.PV.Common.Spotifarm.Biomass
{
    using System.Collections.Generic;
    using System.Linq;

    public class BiomassDataSynthesis
    {
        private readonly IReadOnlyCollection<Core.Spotifarm.Biomass.SpotifarmPlotData> _apiResults;
        private readonly Core.Spotifarm.Biomass.PlotSelection _initialSelection;

        /// <summary>
        /// Indique si la mise à jour des données a rencontrée une erreur.
        /// </summary>
        public bool HasUpdateError { get; private set; }

        /// <summary>
        /// Indique si y a des parcelles à mettre à jour.
        /// </summary>
        public bool HasPlotsToUpdate => !HasUpdateError && PlotsToUpdate.Any();

        /// <summary>
        /// Filled once by BuildSummary; every list and count below is recomputed from it on each
        /// read.
        /// </summary>
        private List<PlotDataResult> _results = new List<PlotDataResult>();

        private BiomassDataSynthesis(Core.Spotifarm.Biomass.PlotSelection initialSelection, IReadOnlyCollection<Core.Spotifarm.Biomass.SpotifarmPlotData> apiResults)
        {
            this._initialSelection = initialSelection;
            this._apiResults = apiResults;
        }

        /// <summary>
        /// The constructor is private so every instance has its results built before being handed
        /// out.
        /// </summary>
        public static BiomassDataSynthesis Create(Core.Spotifarm.Biomass.PlotSelection initialSelection, IReadOnlyCollection<Core.Spotifarm.Biomass.SpotifarmPlotData> apiResults)
        {
            var synth = new BiomassDataSynthesis(initialSelection, apiResults);
            synth.BuildSummary();
            return synth;
        }

        /// <summary>
        /// Counts every plot in the selection, including those the API did not return.
        /// </summary>
        public int PlotsSent => _initialSelection.PlotsToSend.Count;

        /// <summary>
        /// Liste des parcelles à mettre à jour. 
        /// C'est à dire parcelles modifiables dont les données sont complètes ou partielles
        /// </summary>
        public IEnumerable<PlotDataResult> PlotsToUpdate => _results.Where(r => r.CanUpdate)
                                                                .Where(r => r.Status == PlotBiomassStatus.FullData ||
                                                                            r.Status == PlotBiomassStatus.PartialData);

        /// <summary>
        /// Liste des parcelles identiques à celles de l'API
        /// C'est à dire parceles dont la biomasse ne change pas avec ce qui est déjà dans PV
        /// </summary>
        public IEnumerable<PlotDataResult> UnchangedPlots => _results.Where(r => r.Status == PlotBiomassStatus.Identical);

        /// <summary>
        /// Liste des parcelles avec erreurs.
        /// C'est à dire parceles dont l'API a retourné une erreur
        /// </summary>
        public IEnumerable<PlotDataResult> PlotsWithErrors => _results.Where(r => r.Status == PlotBiomassStatus.Error);

        /// <summary>
        /// Nombre de parcelles dont la biomasse d'entrée d'hiver a été modifié
        /// </summary>
        public int PlotsUpdatedWinterEntry => PlotsToUpdate.Count(p => p.NewWinterEntryWeight.HasValue &&
                                                                       p.NewWinterEntryWeight != p.CurrentWinterEntryWeight);

        /// <summary>
        /// Nombre de parcelles dont la biomasse de sortie d'hiver a été modifié
        /// </summary>
        public int PlotsUpdatedWinterExit => PlotsToUpdate.Count(p => p.NewWinterExitWeight.HasValue &&
                                                                      p.NewWinterExitWeight != p.CurrentWinterExitWeight);

        /// <summary>
        /// One result per plot sent, in selection order. A plot missing from the API results
        /// becomes an Error result; if the API returns a plot id twice, only the first entry is
        /// used.
        /// </summary>
        private void BuildSummary()
        {
            _results = this._initialSelection.PlotsToSend
                          .Select(plot =>
                           {
                               var apiPlot = this._apiResults.FirstOrDefault(r => r.PlotId == plot.PlotId);

                               return PlotDataResult.Create(plot, apiPlot);
                           }).ToList();
        }

        /// <summary>
        /// Run this after the update attempt. A failed plot turns to Error, so it drops out of
        /// PlotsToUpdate and out of both update counts.
        /// </summary>
        internal void SetUpdateStatus(Data.BusinessResult<(List<System.Guid> Succeeded, List<System.Guid> Failed)> results)
        {
            // Any single failure makes HasPlotsToUpdate false, even if other plots succeeded.
            HasUpdateError = results.Value.Failed.Count > 0;

            if (HasUpdateError)
            {
                // ToList takes a snapshot before the Status changes, because PlotsToUpdate is
                // re-evaluated lazily and filters on that same Status.
                PlotsToUpdate.Where(p => results.Value.Failed.Contains(p.FertiPlotId))
                              .ToList()
                              .ForEach(p => { p.SetUpdateError(); });
            }
        }
    }

    public class PlotDataResult
    {
        private PlotDataResult()
        {
        }

        private PlotDataResult(Core.Spotifarm.Biomass.PlotData plot, Core.Spotifarm.Biomass.SpotifarmPlotData apiData)
        {
            PlotId = plot.PlotId;
            FertiPlotId = plot.FertiPlotId;
            PlotName = plot.Name;
            CurrentWinterEntryWeight = plot.CanolaFreshWeightBegWinter;
            CurrentWinterExitWeight = plot.CanolaFreshWeightEndWinter;

            // The API may leave either weight empty; BuildStatus relies on these nulls to tell
            // partial from full data.
            NewWinterEntryWeight = apiData.WinterEntryWeight?.Value;
            NewWinterExitWeight = apiData.WinterExitWeight?.Value;
            ErrorCode = apiData.Error;
            CanUpdate = apiData.CanBeUpdated;
        }

        public static PlotDataResult Create(Core.Spotifarm.Biomass.PlotData plot, Core.Spotifarm.Biomass.SpotifarmPlotData apiData)
        {
            // Without API data the weights stay null and BuildStatus is skipped, so the plot is
            // always an Error and never updatable.
            if (apiData == null)
            {
                return new PlotDataResult()
                {
                    PlotId = plot.PlotId,
                    FertiPlotId = plot.FertiPlotId,
                    PlotName = plot.Name,
                    ErrorCode = Core.Spotifarm.Biomass.BiomassErrorCode.PlotNotFoundInResult,
                    Status = PlotBiomassStatus.Error,
                    CanUpdate = false,
                };
            }

            var vm = new PlotDataResult(plot, apiData);
            vm.BuildStatus();
            return vm;
        }

        #region Plot Properties

        /// <summary>
        /// Identifiant de la parcelle Spotifarm
        /// </summary>
        public System.Guid PlotId { get; private set; }
        
        public System.Guid FertiPlotId { get; private set; }

        public string PlotName { get; private set; }

        /// <summary>
        /// Biomass d'entrée d'apres PV
        /// </summary>
        public decimal? CurrentWinterEntryWeight { get; }
        
        /// <summary>
        /// Biomass de sortie d'apres PV
        /// </summary>
        public decimal? CurrentWinterExitWeight { get; }

        /// <summary>
        /// Biomass d'entrée d'apres l'API.
        /// </summary>
        public decimal? NewWinterEntryWeight { get; }

        /// <summary>
        /// Biomass de sortie d'apres l'API.
        /// </summary>
        public decimal? NewWinterExitWeight { get; }

        /// <summary>
        /// Status de la parcelle.
        /// </summary>
        public PlotBiomassStatus Status { get; private set; }

        /// <summary>
        /// Données d'erreur de la parcelle.
        /// </summary>
        public Core.Spotifarm.Biomass.BiomassError ErrorCode { get; private set; }

        /// <summary>
        /// Indique si la parcelle peut être mise à jour d'après l'API.
        /// </summary>
        public bool CanUpdate { get; private set; }

        #endregion Plot Properties

        private void BuildStatus()
        {
            // An API error takes precedence over any weights that came with it.
            if (ErrorCode != null)
            {
                Status = PlotBiomassStatus.Error;
                return;
            }

            var hasEntry = NewWinterEntryWeight.HasValue;
            var hasExit = NewWinterExitWeight.HasValue;

            // A tolerance of zero means any numeric difference counts as a change.
            bool isEntrySame = Common.CommonRule.AreDecimalsEqual(
                CurrentWinterEntryWeight,
                NewWinterEntryWeight,
                decimal.Zero);
            bool isExitSame = Common.CommonRule.AreDecimalsEqual(
                CurrentWinterExitWeight,
                NewWinterExitWeight,
                decimal.Zero);

            // Identical is tested before the partial and full cases, so unchanged weights never
            // reach PlotsToUpdate.
            if ((isEntrySame && isExitSame) || (!hasEntry && !hasExit))
            {
                Status = PlotBiomassStatus.Identical;
            }
            else if (hasEntry ^ hasExit)
            {
                // L'un est rempli et l'autre pas.
                Status = PlotBiomassStatus.PartialData;
            }
            else
            {
                Status = PlotBiomassStatus.FullData;
            }
        }

        /// <summary>
        /// Marks the plot as Error, setting a patch error code when no error code is present yet.
        /// </summary>
        internal void SetUpdateError()
        {
            // An error code already set by the API is kept; the patch code is used only when there
            // was none.
            if (ErrorCode == null)
            {
                ErrorCode = Core.Spotifarm.Biomass.BiomassErrorCode.DataErrorOnPatch;
            }
            Status = PlotBiomassStatus.Error;
        }
    }
}
