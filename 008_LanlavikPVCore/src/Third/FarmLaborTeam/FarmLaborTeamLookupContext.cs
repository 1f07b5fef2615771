/*
 * Keeps farm labor teams loaded for one harvest year and set of farm groups. They are used to
 * decide whether team-based lookup input is allowed and to narrow a third-party filter to the
 * members of the chosen team. Teams load at most once, through a lazily created provider, until
 * Clear resets the state. GetOverrideRightType requires data-entry right on the function and Input
 * mode, and it tries a load when nothing is loaded yet. ApplyFiltering writes the team's labor ids
 * into the filter's FarmLaborIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    internal class FarmLaborTeamLookupContext
    {
        #region ATTRIBUTES

        /// <summary>
        /// Set after any load attempt, even a failed or empty one, and reset only by Clear. Until
        /// then, RefreshIfFilterChanged returns an empty result without reloading, whatever the
        /// filter.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Starts empty rather than null, so NoTeamLoaded is true before the first load.
        /// </summary>
        private IEnumerable<LookupFarmLaborTeam> _farmLaborTeams = Array.Empty<LookupFarmLaborTeam>();
        private const string FunctionId = "327";
        private readonly FunctionManager _functionManager;
        /// <summary>
        /// The provider is built on first access to DataProvider, which can be Clear or a load.
        /// </summary>
        private readonly Lazy<LookupFarmLaborTeamDataProvider> _lazyDataProvider;
        private readonly DefaultFilterSettings _defaultFilterSettings;

        #endregion

        #region PROPERTIES

        public Guid HarvestYearId { get; private set; }

        public List<Guid> FarmGroupIds { get; private set; }

        /// <summary>
        /// Evaluated on every access, so a change of rights is seen at once.
        /// </summary>
        public bool HasRight => FunctionManagerClientHelper.HasRight(_functionManager, FunctionId, RightKind.DataEntry);

        public bool NoTeamLoaded => !(_farmLaborTeams?.Any() ?? false);

        #endregion

        #region CONSTRUCTORS

        private FarmLaborTeamLookupContext(Func<LookupFarmLaborTeamDataProvider> dataProviderFactory,
                                          FunctionManager functionManager,
                                          DefaultFilterSettings defaultFilterSettings)
        {
            _functionManager = functionManager;
            _lazyDataProvider = new Lazy<LookupFarmLaborTeamDataProvider>(dataProviderFactory);
            _defaultFilterSettings = defaultFilterSettings;
        }

        #region FACTORY METHODS

        /// <summary>
        /// Null arguments fall back to FunctionManager.Instance and
        /// PVContextManager.DefaultFilterSettings.
        /// </summary>
        public static FarmLaborTeamLookupContext Create(Func<LookupFarmLaborTeamDataProvider> dataProviderFactory, FunctionManager functionManager = null, DefaultFilterSettings defaultFilterSettings = null)
        {
            return new FarmLaborTeamLookupContext(dataProviderFactory, functionManager ?? FunctionManager.Instance, defaultFilterSettings ?? PVContextManager.DefaultFilterSettings);
        }

        #endregion

        #endregion

        #region PUBLIC METHODS

        public BusinessResult<RightType> GetOverrideRightType(LookupThirdFilterView filterParams)
        {
            var result = new BusinessResult<RightType>();
            // Access is denied before any loading when the right is missing or the filter is not
            // in Input mode.
            if (!HasRight || filterParams.InputKind != InputKinds.Input)
            {
                result.Value = RightType.DenyAction;
                return result;
            }

            //Si l'initialisation a échoué on force le droit à DenyAction
            if (NoTeamLoaded)
            {
                // If an earlier load already set _isInitialized, this does not reload, so an empty
                // earlier result leads to the denial below.
                BusinessResult initBusinessResult = RefreshIfFilterChanged(filterParams);
                if (!initBusinessResult.IsSuccess)
                {
                    result.Merge(initBusinessResult);
                    result.Value = RightType.DenyAction;
                    return result;
                }

                if (NoTeamLoaded)
                {
                    result.Value = RightType.DenyAction;
                    return result;
                }
            }

            result.Value = HasRight ? RightType.AllowAction : RightType.DenyAction;
            return result;
        }

        public BusinessResult Initialize(LookupThirdFilterView filterParams, LookupFarmLaborTeamFilter filter = null)
        {
            // Without the right, or once initialized, nothing is loaded and a new BusinessResult
            // is returned.
            if (HasRight && !_isInitialized)
            {
                return RefreshIfFilterChanged(filterParams, filter);
            }

            return new BusinessResult();
        }

        LookupFarmLaborTeamDataProvider DataProvider => _lazyDataProvider.Value;

        public void Clear()
        {
            // Resetting the flag and the list lets the next Initialize or RefreshIfFilterChanged
            // load again.
            _isInitialized = false;
            _farmLaborTeams = Array.Empty<LookupFarmLaborTeam>();
            DataProvider.Clear();
        }

        public void ApplyFiltering(LookupThirdFilterView filterParams)
        {
            // With no team chosen and none loaded, the filter is left as is. With no team chosen
            // but teams loaded, FarmLaborIds becomes an empty set, so no labor matches.
            if (filterParams.FarmLaborTeamId.IsNullOrEmpty() && NoTeamLoaded)
                return;
            //Si pas d'équipe, la liste doit être vide
            if (filterParams.FarmLaborTeamId.IsNullOrEmpty())
            {
                filterParams.FarmLaborIds = new HashSet<Guid>();
                return;
            }

            // An Id that is not among the loaded teams leaves currentTeam null, and the null chain
            // below then sets FarmLaborIds to null.
            var currentTeam = _farmLaborTeams.FirstOrDefault(c => c.Id.IsEqual(filterParams.FarmLaborTeamId.Value));
            IEnumerable<FarmLaborTeamComposition> teamCompositions = currentTeam?.Compositions.AsEnumerable();
            // The filter's harvest year is used if set, otherwise the default settings' year. For
            // a team with compositions for years A and B and year A resolved, only year A's labors
            // are kept.
            var harvestYearId = GetHarvestYearIdFromFilterOrDefault(filterParams);
            //Si la campagne est connue, filtré uniquement les participations pour cette campagne
            if (!harvestYearId.IsNullOrEmpty())
            {
                teamCompositions = teamCompositions?.Where(c => c.HarvestYearId.IsEqual(harvestYearId));
            }

            // The HashSet merges a labor that appears in several compositions into one id.
            filterParams.FarmLaborIds = teamCompositions?.SelectMany(c => c.FarmLabors.Select(l => l.Id)).ToHashSet();
        }

        public BusinessResult RefreshIfFilterChanged(LookupThirdFilterView filterParams, LookupFarmLaborTeamFilter filter = null)
        {
            filter ??= new LookupFarmLaborTeamFilter();
            // HarvestYearId is updated on every call, even when no load follows.
            HarvestYearId = GetHarvestYearIdFromFilterOrDefault(filterParams);
            // A null FarmGroupIds does not count as empty. Only an explicitly empty list skips the
            // load, which leaves _isInitialized false so that a later call can still load.
            var hasEmptyFarmGroupIds = filterParams.FarmGroupIds?.Count == 0;
            BusinessResult result = new BusinessResult();
            if (DataProvider is not null && !_isInitialized && !hasEmptyFarmGroupIds)
            {
                FarmGroupIds = filterParams.FarmGroupIds?.ToList();
                filter.HarvestYearId = HarvestYearId;
                filter.FarmGroupIds = FarmGroupIds;
                filter.LoadingLevel = LoadingLevel.Company;
                _farmLaborTeams = DataProvider.GetEntities(filter, out result);
                _isInitialized = true;
            }

            return result;
        }

        private Guid GetHarvestYearIdFromFilterOrDefault(LookupThirdFilterView filterParams)
        {
            // When the filter's harvest year is empty, the year from the default filter settings
            // is used.
            return !filterParams.HarvestYearId.IsNullOrEmpty()
                ? filterParams.HarvestYearId
                : _defaultFilterSettings.HarvestYearId;
        }

        #endregion
    }
}
