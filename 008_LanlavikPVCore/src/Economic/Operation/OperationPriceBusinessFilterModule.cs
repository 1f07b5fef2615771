/*
 * Holds the OperationPriceFilter edited in the operation price filter form, combining default
 * filter settings from an InputDefaultFilterSettingsModule with OperationPriceSettings loaded from
 * ISettingsService at the Technical level. LoadFilter builds the filter and must run before
 * DefaultFilterSettingsChanged, ClearFilter or SaveFilter, since all three use the current entity.
 * Changes to the default settings arrive through the FilterChanged event, and both LoadFilter and
 * DefaultFilterSettingsChanged refresh the YearId behind the checkbox label.
 */
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Xml.Serialization;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class OperationPriceBusinessFilterModule : UIItemModule<OperationPriceFilter, OperationPriceBusinessFilter.OperationPriceFilterView>, IBusinessFilterModule
    {
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        /// <summary>
        /// Formulaire contenant le filtre
        /// </summary>
        /// <value>
        /// The host screen.
        /// </value>
        public Lanlavik.PV.Core.UIEntityForm.IPVModule HostModule { get; set; }

        public override bool IsAlive
        {
            // Takes liveness from the host; HostModule must be a non-null
            // InputOperationPriceModule, which that module's constructor ensures, or this throws
            // NullReferenceException.
            get { return (HostModule as InputOperationPriceModule).IsAlive; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OperationPriceBusinessFilterModule()
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule();
            // Subscribing here routes every default filter change to DefaultFilterSettingsChanged
            // for the life of this module.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        /// Permet de modifier les parmètres en fonction du filtre par défaut
        /// </summary>
        /// <param name="defaultFilterSettings"></param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // The settings are stored on the entity, then the harvest year is read back through
            // CurrentItem, the view of that entity.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            ModifiedHarvestYear(CurrentItem.DefaultFilterSettings.HarvestYearId);
        }

        /// <summary>
        /// Permet de vider les filtres sur la liste des critères métiers
        /// </summary>
        public void ClearFilter()
        {
            BusinessResult<OperationPriceSettings> businessResultOperationPriceSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadOperationPriceSettings(PVContextLevel.Technical);
            // On failure the previous OperationPriceSettings are kept; the default filter settings
            // are not touched.
            if (CheckBusinessResult(businessResultOperationPriceSettings))
            {
                CurrentEntity.OperationPriceSettings = businessResultOperationPriceSettings.Value;
            }
        }

        /// <summary>
        /// Permet de lancer le chargement des critères métiers
        /// </summary>
        public void LoadFilter()
        {
            // The settings are requested before the filter object exists; if the check fails, the
            // new filter keeps whatever OperationPriceSettings its constructor gives it.
            BusinessResult<OperationPriceSettings> businessResultOperationPriceSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadOperationPriceSettings(PVContextLevel.Technical);

            CurrentEntity = new OperationPriceFilter()
            {
                DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
            };

            if (CheckBusinessResult(businessResultOperationPriceSettings))
            {
                CurrentEntity.OperationPriceSettings = businessResultOperationPriceSettings.Value; ;
            }

            ModifiedHarvestYear(CurrentItem.DefaultFilterSettings.HarvestYearId);
        }

        /// <summary>
        /// Permet de lancer l'enregistrement du filtre
        /// </summary>
        public void SaveFilter()
        {
            // Only OperationPriceSettings from the edited copy are saved, at Technical level; the
            // default filter settings are not part of this call.
            BusinessResult businessResult = ServiceProviderHelper<ISettingsService>.Instance.SaveOperationPriceFilter(CurrentItem.UpdatingEntity.OperationPriceSettings, PVContextLevel.Technical);
            bool businessResultCheck = CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// YearId of the filter's harvest year; 0 until ModifiedHarvestYear first runs.
        /// </summary>
        private int _changeCurrentHarvestYearLabel;

        public string CheckBoxLabelHarvestYear
        {
            get
            {
                // Formats the resource with the year and the year before it in the current
                // culture; a YearId of 5 gives "5" and "4".
                return ApplicationResources.Instance.GetString("Core.Economic.Operation.OperationPriceBusinessFilterForm.CheckBoxLabelHarvestYear", _changeCurrentHarvestYearLabel.ToString(CultureInfo.CurrentCulture), (_changeCurrentHarvestYearLabel - 1).ToString(CultureInfo.CurrentCulture));
            }
        }

        public int ChangeCurrentHarvestYearLabel
        {
            get { return _changeCurrentHarvestYearLabel; }
            set
            {
                _changeCurrentHarvestYearLabel = value;
                // The setter raises a change only for CheckBoxLabelHarvestYear, the text derived
                // from this value.
                RaisePropertyChanged("CheckBoxLabelHarvestYear");
            }
        }

        private void ModifiedHarvestYear(Guid harvestYearId)
        {
            var currentHarvestYear = InstanceFor<List.HarvestYear.LookupHarvestYearDataProvider>(List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
            // Assigning only when the year differs avoids a redundant property-changed
            // notification.
            if (ChangeCurrentHarvestYearLabel != currentHarvestYear.YearId)
            {
                ChangeCurrentHarvestYearLabel = currentHarvestYear.YearId;
            }
        }
    }
}
