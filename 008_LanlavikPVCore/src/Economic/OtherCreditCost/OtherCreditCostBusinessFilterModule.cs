/*
 * Holds the read-only filter state used to list specific credits or costs: selected kind, third
 * and plot ids, period kind, number of last entries and an optional date range. LoadFilter must
 * run first, because it creates the filter entity that every other member reads. The three
 * lookups' Initialize events are hooked so that each lookup opens scoped by the current harvest
 * year, farms or category kind. When the default filter settings change, the dates move by the
 * harvest-year gap, the lookup providers are cleared and the selections are emptied. The labels
 * and title switch on the entity's category kind.
 */
namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BusinessFilter;
    using Common.BusinessFilter;
    using Common.Economic.OtherCreditCost;
    using Common.Lookup;
    using Common.Parcels.Plot;
    using Common.Settings;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.ServiceModel;
    using UIEntityForm;
    using Windows.Data.Internal;
    using Windows.Input;
    using Windows.Lookups;
    using OtherCreditCostFilterView = Lanlavik.PV.Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilter.OtherCreditCostFilterView;

    /// <summary>
    /// Module du filtre des recettes et dépenses spécifiques
    /// </summary>
    public class OtherCreditCostBusinessFilterModule : Windows.Data.UIItemModule<OtherCreditCostFilter,
        Economic.OtherCreditCost.OtherCreditCostBusinessFilter.OtherCreditCostFilterView>, IBusinessFilterModule
    {
        #region Accesseurs

        /// <summary>
        /// Gère les filtres.
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule
        {
            get;
            set;
        }

        /// <summary>
        /// Module principal. Permet de savoir si ce module est vivant ou pas.
        /// </summary>
        public IPVModule HostModule
        {
            // When set, this must be an InputOtherCreditCostModule, because IsAlive casts it to
            // that type.
            get;
            set;
        }

        /// <summary>
        /// Dupport pour le display data mode
        /// </summary>
        public Windows.Input.DisplayDataMode CurrentDisplayDataMode
        {
            get;
            set;
        }

        /// <summary>
        /// Obtient le libellé de la quantité.
        /// </summary>
        public string LastLabel
        {
            get
            {
                // Reads CurrentEntity, so it is only valid after LoadFilter. Any kind other than
                // Cost, including Credit, yields the credit label.
                if (this.CurrentEntity.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.Cost)
                {
                    return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilterForm.LastCost");
                }
                return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilterForm.LastCredit");
            }
        }

        /// <summary>
        /// Obtient le titre ...
        /// </summary>
        public string Title
        {
            get
            {
                // Uses the same Cost-versus-everything-else split as LastLabel and also requires a
                // loaded entity.
                if (this.CurrentEntity.OtherCreditCostCategoryKind == OtherCreditCostCategoryKind.Cost)
                {
                    return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilterForm.FormTitleCost");
                }
                return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilterForm.FormTitleCredit");
            }
        }
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur du module
        /// </summary>
        public OtherCreditCostBusinessFilterModule() : 
            base(Windows.Data.UIModuleBaseOptions.NotNotifyEditing, Windows.Data.UIModuleBaseOptions.ReadOnly)
        {
            // After this, each of the three lookups calls back into this module when it
            // initializes, so its parameters reflect this filter's current state.
            this.InitLookupEvents();
            
            // LoadFilter later copies this settings module's CurrentEntity into a new filter
            // entity. FilterChanged is routed to DefaultFilterSettingsChanged.
            this.DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            this.DefaultFilterSettingsModule.FilterChanged += this.DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Only the changed settings object is passed on. The sender is ignored.
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        private void InitLookupEvents()
        {
            // All three handlers share one name, and each += picks the overload whose event-args
            // filter type matches that lookup's filter type.
            LookupOtherCreditCostKindModule.LookupEvents[OtherCreditCostFilterView.OtherCreditCostKindIdsProperty].Initialize +=
                OtherCreditCostBusinessFilterModule_Initialize;

            LookupExternalThirdModule.LookupEvents[OtherCreditCostFilterView.ThirdIdsProperty].Initialize +=
                OtherCreditCostBusinessFilterModule_Initialize;

            LookupPlotModule.LookupEvents[OtherCreditCostFilterView.PlotIdsProperty].Initialize +=
                OtherCreditCostBusinessFilterModule_Initialize;
        }

        private void OtherCreditCostBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            // Plots are limited to the single harvest year of the default settings, which throws
            // if DefaultFilterSettings has not been set by LoadFilter.
            e.Params.HarvestYearIds = new List<Guid>() { this.CurrentEntity.DefaultFilterSettings.HarvestYearId };

            e.Params.LoadingLevel = LoadingLevel.HarvestYearLevel;
            e.Params.FarmIds = this.CurrentEntity.DefaultFilterSettings.FarmIds;

            // Colonnes d'affichage supplmentaire
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = true;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = true;
            e.Params.DisplayCropNameColumn = true;
            // Soil kind and variety columns are hidden explicitly, while the plot kind, islet and
            // crop columns above are shown.
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        private void OtherCreditCostBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.HarvestYearLevel;
            e.Params.ThirdKinds = Common.Third.ThirdKinds.None;

            // Farm groups are passed only when the settings hold at least one farm id. Otherwise
            // FarmGroupIds is left as the lookup set it. This handler reads CurrentItem, not
            // CurrentEntity.
            if (this.CurrentItem.DefaultFilterSettings.FarmIds.Any())
            {
                e.Params.FarmGroupIds = this.CurrentItem.DefaultFilterSettings.FarmGroupIds.ToList();
            }
        }

        private void OtherCreditCostBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOtherCreditCostKindFilter> e)
        {
            // The kind lookup only offers kinds of this filter's category. Because the provider's
            // cache compares this field, switching between credit and cost gives a distinct cached
            // query.
            e.Params.OtherCreditCostCategoryKind = this.CurrentEntity.OtherCreditCostCategoryKind;
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Méthode permettant d'initialiser les filtres pour le lancement de l'impression
        /// </summary>
        public void ClearFilter()
        {
            // Lists are emptied in place, and null or already empty lists are skipped. The date
            // range and DefaultFilterSettings are not touched.
            if (this.CurrentEntity.ThirdIds != null &&
                this.CurrentEntity.ThirdIds.Any())
            {
                this.CurrentEntity.ThirdIds.Clear();
            }

            if (this.CurrentEntity.PlotIds != null &&
                this.CurrentEntity.PlotIds.Any())
            {
                this.CurrentEntity.PlotIds.Clear();
            }

            if (this.CurrentEntity.OtherCreditCostKindIds != null &&
                this.CurrentEntity.OtherCreditCostKindIds.Any())
            {
                this.CurrentEntity.OtherCreditCostKindIds.Clear();
            }

            this.CurrentEntity.PeriodKind = OtherCreditCostPeriodKind.Month;

            // The number of last entries is 100 under the OnlineService configuration and 20 under
            // any other configuration, the same values that LoadFilter sets.
            if (ServiceProvider.Instance.CurrentConfigurationType == Lanlavik.ServiceModel.Configuration.ConfigurationType.OnlineService)
            {
                this.CurrentEntity.LastOtherCreditCost = 100;
            }
            else
            {
                this.CurrentEntity.LastOtherCreditCost = 20;
            }
        }

        /// <summary>
        /// Méthode permettant d'initialiser les valeurs de la vue à partir de l'entité métier du module.
        /// </summary>
        public void LoadFilter()
        {
            // The entity is created only on the first call, taking the settings module's current
            // entity. Later calls keep the existing entity and its DefaultFilterSettings.
            if (this.CurrentEntity == null)
            {
                this.CurrentEntity = new OtherCreditCostFilter
                {
                    DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity
                };
            }

            // New lists replace the old ones instead of clearing them, so collections referenced
            // elsewhere are left unchanged.
            this.CurrentEntity.ThirdIds = new List<Guid>();
            this.CurrentEntity.PlotIds = new List<Guid>();
            this.CurrentEntity.OtherCreditCostKindIds = new List<Guid>();
            this.CurrentEntity.PeriodKind = OtherCreditCostPeriodKind.Month;
            if (ServiceProvider.Instance.CurrentConfigurationType == Lanlavik.ServiceModel.Configuration.ConfigurationType.OnlineService)
            {
                this.CurrentEntity.LastOtherCreditCost = 100;
            }
            else
            {
                this.CurrentEntity.LastOtherCreditCost = 20;
            }
        }

        /// <summary>
        /// Méthode permettant de mapper les valeurs de la vue dans l'entité métier du module.
        /// </summary>
        public void SaveFilter()
        {
        }

        /// <summary>
        /// Méthode permettant de mettre  jour le filtre lorsque celui ci a chan.
        /// </summary>
        /// <param name="defaultFilterSettings">la nouvelle valeur du filtre.</param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // This must run before DefaultFilterSettings is replaced, since the old harvest year
            // id is read from it. In the reverse order, both ids would be the new one and the
            // dates would not move.
            this.UpdateDateWithHarvestYears(this.CurrentEntity.DefaultFilterSettings.HarvestYearId, defaultFilterSettings.HarvestYearId, this.CurrentItem);

            this.CurrentEntity.DefaultFilterSettings = defaultFilterSettings;

            // The three lookup providers used by this filter are cleared, because their loaded
            // entries were scoped by the previous settings.
            this.InstanceFor<LookupOtherCreditCostDataProvider>(LookupOtherCreditCostDataProvider.Description)
                .Clear();

            this.InstanceFor<LookupExternalThirdDataProvider>(
                    LookupExternalThirdDataProvider.Description)
                .Clear();

            this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description)
                .Clear();

            // Selected ids were picked from lookups scoped to the old settings, so they are
            // emptied. Null or empty lists are skipped.
            if (this.CurrentItem.OtherCreditCostKindIds != null &&
                this.CurrentItem.OtherCreditCostKindIds.Any())
            {
                this.CurrentItem.OtherCreditCostKindIds.Clear();
            }

            if (this.CurrentItem.ThirdIds != null &&
                this.CurrentItem.ThirdIds.Any())
            {
                this.CurrentItem.ThirdIds.Clear();
            }

            if (this.CurrentItem.PlotIds != null &&
                this.CurrentItem.PlotIds.Any())
            {
                this.CurrentItem.PlotIds.Clear();
            }
        }

        private void UpdateDateWithHarvestYears(Guid oldHarvestYearId, Guid newHarvestYearId, OtherCreditCostFilterView otherCreditCostFilterView)
        {
            // Nothing happens when neither bound of the date range is set.
            if (otherCreditCostFilterView.StartingFilterDate != null ||
                otherCreditCostFilterView.EndingFilterDate != null)
            {
                // If either harvest year id has no matching entity, the dates stay unchanged.
                LookupHarvestYear oldHarvestYearEntity = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(oldHarvestYearId);
                LookupHarvestYear newHarvestYearEntity = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(newHarvestYearId);

                if (oldHarvestYearEntity != null && newHarvestYearEntity != null)
                {
                    // For example, an old YearId of 10 and a new one of 12 give a difference of 2,
                    // so each set date moves forward two years with its month and day kept.
                    int difference = newHarvestYearEntity.YearId - oldHarvestYearEntity.YearId;

                    // An edit is opened on the view before its dates are assigned, but only if
                    // none is already in progress.
                    if (!otherCreditCostFilterView.IsEditing)
                    {
                        otherCreditCostFilterView.BeginEdit();
                    }

                    if (otherCreditCostFilterView.StartingFilterDate != null)
                    {
                        // Only the year changes. GetPossibleDate handles a 29 February that has no
                        // match in the target year.
                        otherCreditCostFilterView.StartingFilterDate =
                            this.GetPossibleDate(otherCreditCostFilterView.StartingFilterDate.Value.Year + difference, 
                                         otherCreditCostFilterView.StartingFilterDate.Value.Month, 
                                         otherCreditCostFilterView.StartingFilterDate.Value.Day);
                    }

                    // The end bound is shifted by the same year difference as the start,
                    // independently, and only when it is set.
                    if (otherCreditCostFilterView.EndingFilterDate != null)
                    {
                        otherCreditCostFilterView.EndingFilterDate =
                            this.GetPossibleDate(otherCreditCostFilterView.EndingFilterDate.Value.Year + difference,
                                         otherCreditCostFilterView.EndingFilterDate.Value.Month,
                                         otherCreditCostFilterView.EndingFilterDate.Value.Day);
                    }
                }
            }
        }

        /// <summary>
        /// Récupère une date optimisée entre le nouveau millesime.
        /// </summary>
        /// <param name="year">l'année.</param>
        /// <param name="month">the month.</param>
        /// <param name="day">le jours.</param>
        /// <returns>une date à jours entre le nouveau millesime.</returns>
        private DateTime GetPossibleDate(int year, int month, int day)
        {
            // Despite its name, this variable holds the day to use.
            int daysInMonth;

            // Verif is current date is not 29 February
            bool isNotLeapYear = month == 2 && day == 29 && DateTime.DaysInMonth(year, month) == 28;
            // When the year changes, only 29 February can stop existing, because other month
            // lengths do not vary. For example, month 2, day 29 moved into a year whose February
            // has 28 days becomes day 28. Any other day passes through unchanged.
            if (isNotLeapYear)
            {
                daysInMonth = 28;
            }
            else
            {
                daysInMonth = day;
            }

            // Years outside DateTime's range make this constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year, month, daysInMonth);
        }

        #endregion
 
        /// <summary>
        /// Retourne True s'il y a en cours d'édition d'un module ou d'un sous module de type UIItemModule
        /// </summary>
        /// <value>
        ///   <c>true</c> if [you editing status]; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAlive
        {
            get
            {
                // When a host is set, liveness comes from it. The cast throws if the host is not
                // an InputOtherCreditCostModule. Without a host, the base answer is used.
                if (this.HostModule != null)
                {
                    return ((InputOtherCreditCostModule)this.HostModule).IsAlive;
                }

                return base.IsAlive;
            }
        }
    }
}
