using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    public sealed class BiomassOrchestrator
    {
        private ISpotifarmClient _spotifarmClient;
        private readonly IBiomassManagerService _biomassManager;
        private User _currentUser;

        private List<AuthorizedCropForBiomass> _authorizedCrops;
        private int _authorizedCropsDomainId;


        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="BiomassOrchestrator"/>.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="spotifarmClient">The spotifarm client.</param>
        /// <param name="biomassManager">The biomass manager.</param>
        public BiomassOrchestrator(User currentUser, ISpotifarmClient spotifarmClient, IBiomassManagerService biomassManager)
        {
            _currentUser = currentUser;
            _spotifarmClient = spotifarmClient;
            _biomassManager = biomassManager;
        }

        /// <summary>
        /// Sets the infos de l'utilisateur.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="spotifarmClient">The spotifarm client.</param>
        public void SetUserInfos(User currentUser, ISpotifarmClient spotifarmClient)
        {
            _currentUser = currentUser;
            // Replaces the user and client used by later Execute calls; the authorized crop cache
            // is cleared.
            _spotifarmClient = spotifarmClient;
            _authorizedCrops = null;
        }

        /// <summary>
        /// Sélectionne et valide par défaut des parcelles à analyser lors d'une synchronisation Biomasse Spotifarm.
        /// </summary>
        /// <param name="domainId">The domain id.</param>
        /// <param name="selectableItems">The selectable items.</param>
        /// <returns>Les items sélectionnés.</returns>
        public List<(Guid, FertiPlotDescription)> GetAutoSelectionFromAllItems(int domainId, IEnumerable<(Guid, FertiPlotDescription)> selectableItems)
        {
            LoadAuthorizedBiomassCrops(domainId);

            // Auto-selection is stricter than validation: only plots already set to Biomass are
            // kept, NotDefined plots are left out.
            return selectableItems.Where(fp => fp.Item2.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.Biomass)
                .Where(fp => IsAuthorizedCropWithCorrectMethod(fp))
                .Where(fp => _authorizedCrops.Any(ac => ac.CropId == fp.Item2.PlotCropId))
                .ToList();
        }

        /// <summary>
        /// Valide la sélection de parcelles à analyser avec Spotifarm pour le calcul d'un apport d'azote sur colza.
        /// </summary>
        /// <param name="domainId">The domain id.</param>
        /// <param name="selectedPlotsIds">The selected plots.</param>
        /// <returns>
        /// Une liste d'erreurs de validation.
        /// </returns>
        public IReadOnlyCollection<ValidationError> ValidateSelection(int domainId, List<(Guid ,FertiPlotDescription)> selectedPlotsIds)
        {
            LoadAuthorizedBiomassCrops(domainId);

            var results = new List<ValidationError>();
            // Plots are keyed by (id, name) in a HashSet, so a duplicated selection yields one
            // error entry per plot.
            var wrongCrops = selectedPlotsIds.Where(fp => !_authorizedCrops.Any(ac => ac.CropId == fp.Item2.PlotCropId))
                                             .Select(fp => (fp.Item1, fp.Item2.Name)).ToHashSet();
            // Excludes plots already listed in wrongCrops, so a plot is reported once under the
            // crop error even when both checks fail.
            var wrongResult = selectedPlotsIds.Where(fp => _authorizedCrops.Any(ac => ac.CropId == fp.Item2.PlotCropId) &&
                                                          !IsAuthorizedCropWithCorrectMethod(fp))
                                             .Select(fp => (fp.Item1, fp.Item2.Name)).ToHashSet();

            if (wrongCrops.Count > 0 || wrongResult.Count > 0)
            {
                // Unknown crops and wrong methods are merged into a single validation error; an
                // empty selection returns no errors.
                results.Add(new ValidationError("Core.Fertilizing.InputFertiForm.BiomassSpotifarmSelectedCropError", wrongCrops.Union(wrongResult)));
            }


            // NotDefined is accepted alongside Biomass, since the source has not been chosen yet;
            // any other explicit source is rejected.
            var wrongNSol = selectedPlotsIds.Where(fp => fp.Item2.CanolaNBalanceStartNAbsKind != FertiDataSourceKind.Biomass &&
                                                         fp.Item2.CanolaNBalanceStartNAbsKind != FertiDataSourceKind.NotDefined)
                                            .Select(fp => (fp.Item1, fp.Item2.Name)).ToHashSet();
            if (wrongNSol.Count > 0)
            {
                results.Add(new ValidationError("Core.Fertilizing.InputFertiForm.BiomassSpotifarmSelectedCanolaNBalanceStartNAbsKindError", wrongNSol));
            }

            return results;
        }

        private bool IsAuthorizedCropWithCorrectMethod((Guid, FertiPlotDescription) fp)
        {
            // Checks CropId, whereas callers match authorized crops on PlotCropId; a plot passes
            // the full selection only when both ids are authorized.
            return _authorizedCrops.Any(ac => ac.CropId == fp.Item2.CropId) &&
                   FertiMethodRule.IsCanolaSeedMethod(fp.Item2?.FertiPlotNResult?.MainFormulaCode);
        }


        /// <summary>
        /// Effectue la synchronisation des biomasses avec Spotifarm.
        /// </summary>
        /// <param name="domainId">The domain id.</param>
        /// <param name="farmGroupId">The farm group id.</param>
        /// <param name="selectedFertiPlots">The selected fertilizing plots.</param>
        public BusinessResult<BiomassDataSynthesis> Execute(int domainId, Guid farmGroupId, IReadOnlyCollection<(Guid, FertiPlotDescription)> selectedFertiPlots)
        {
            try
            {
                // Nous utilisons Task.Run en cas d'appel depuis un thread UI.
                return Task.Run(async () => await ExecuteAsync(domainId, farmGroupId, selectedFertiPlots)).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                //Il est important de connaitre l'exception origine qui a entrainé l'aggregate exception.
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Effectue la synchronisation des biomasses avec Spotifarm.
        /// </summary>
        /// <param name="domainId">The domain id.</param>
        /// <param name="farmGroupId">The farm group id.</param>
        /// <param name="selectedFertiPlots">The selected fertilizing plots.</param>
        public async Task<BusinessResult<BiomassDataSynthesis>> ExecuteAsync(int domainId, Guid farmGroupId, IReadOnlyCollection<(Guid, FertiPlotDescription)> selectedFertiPlots)
        {
            var brSynthesys = new BusinessResult<BiomassDataSynthesis>();

            var selection = PlotSelection.Create(domainId, farmGroupId, selectedFertiPlots);

            (IReadOnlyCollection<SpotifarmPlotData> spotifarmResult, BiomassError error) = await _spotifarmClient.LoadBiomassOfPlotsAsync(selection);

            // A client-side error stops the run before anything is saved; the synthesis value
            // stays unset.
            if (error != null)
            {
                brSynthesys.AddError(error.ErrorCode,MessageBuilder.MapErrorToRessource(error.Error));
                return brSynthesys;
            }

            var result = BiomassDataSynthesis.Create(selection, spotifarmResult);


            // Saving is skipped when nothing changed, so no empty batch reaches the biomass
            // manager.
            if (result.PlotsToUpdate.Any())
            {
                // Farm and harvest year are taken from the first distinct value; the selection is
                // assumed to share one farm and one year, otherwise later values are silently
                // ignored.
                var farmId = selectedFertiPlots.Select(c => c.Item2.FarmId).Distinct().FirstOrDefault();
                var harvestYearId = selectedFertiPlots.Select(c => c.Item2.HarvestYearId).Distinct().FirstOrDefault();
                var linesToSave = result.PlotsToUpdate.Select(p => new PlotBiomassUpdate {
                                                             PlotId = p.PlotId,
                                                             FertiPlotId = p.FertiPlotId,
                                                             CanolaFreshWeightBegWinter = p.NewWinterEntryWeight,
                                                             CanolaFreshWeightEndWinter = p.NewWinterExitWeight,
                                                             UserId = _currentUser.Id,
                                                             UserLogin = _currentUser.Login,
                                                             DomainId = domainId,
                                                             FarmId = farmId,
                                                             HarvestYearId = harvestYearId,
                                                             PlotName = p.PlotName
                                                         }).ToList();

                var saveResult = _biomassManager.SaveBiomass(linesToSave);
                // The save outcome is both recorded per plot in the synthesis and merged into the
                // returned errors.
                result.SetUpdateStatus(saveResult);
                brSynthesys.Merge(saveResult);

            }

            brSynthesys.Value = result;

            return brSynthesys;
        }

        // ---------------------------------------- INTERNES 

        private void LoadAuthorizedBiomassCrops(int domainId)
        {
            // Authorized crops are cached per domainId and reloaded when a later call passes a
            // different domainId.
            if (_authorizedCrops == null || _authorizedCropsDomainId != domainId)
            {
                _authorizedCrops = _biomassManager.LoadAuthorisedCrops(domainId);
                _authorizedCropsDomainId = domainId;
            }
        }
    }
}
