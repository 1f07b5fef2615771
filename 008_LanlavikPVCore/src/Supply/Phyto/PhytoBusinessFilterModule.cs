/*
 * Holds the phyto filter edited in the business filter form and keeps it as a user-level setting
 * through the settings service. LoadFilter builds the current entity from the stored settings and
 * the default filter settings module. ClearFilter reloads only the stored settings into that
 * entity, and SaveFilter writes the edited copy back. A handler initializes the supply kind lookup
 * used by the filter, limiting it to phyto kinds and restoring the saved selection.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Phyto.PhytoBusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Core.List.TreatmentKind;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class PhytoBusinessFilterModule : UIItemModule<PhytoFilter, PhytoFilterView>, IBusinessFilterModule
    {
        /// <summary>
        /// The module is created read-only and without editing notifications, and the handler is
        /// attached to the supply kind lookup events keyed by the PhytoKinds property.
        /// </summary>
        public PhytoBusinessFilterModule()
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            LookupSupplyKindModule.LookupEvents[PhytoFilterSettingsView.PhytoKindsProperty].Initialize += 
                PhytoBusinessFilterModule_Initialize;

            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            // Changes raised by the default filter settings module are forwarded to
            // DefaultFilterSettingsChanged.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;

        }

        #region Implementation IBusinessFilterModule

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        private void PhytoBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
        {
            // With filter parameters present, the lookup is filtered by the criteria text.
            // Otherwise, only while the format model is being restored, it initializes with the
            // saved PhytoKinds as selected keys, or none if nothing was saved.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ParameteredFilter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FormatModelRestored)
            {
                e.Params.LoadingLevel = LoadingLevel.Initialization;
                if (CurrentEntity.PhytoFilterSettings.PhytoKinds != null)
                {
                    e.Params.SelectedKeys = new HashSet<int>(CurrentEntity.PhytoFilterSettings.PhytoKinds);
                }
            }
            //On veut que les Type de fourniture soient minimum des Phytos et non des tous les types actifs.
            e.Params.SupplyCategories = SupplyCategories.Phyto;
            // These two restrictions are set on every trigger, whichever branch above ran.
            e.Params.OnlyUsedSupplyKindsInPhyto = true;
        }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
        }

        public void ClearFilter()
        {
            BusinessResult businessResult;
            // Only the settings part is replaced and the rest of CurrentEntity is kept, so
            // LoadFilter must have created that entity first.
            PhytoFilterSettings phytoFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadPhytoFilter(PVContextLevel.User, out businessResult);
            CurrentEntity.PhytoFilterSettings = phytoFilterSettings;
            // s'il y a une erreur (par ex, si l'utilisateur n'a plus les droits d'accès aux tanks) => sur l'UI on ne récupère pas les filtres. On veut que cela reste inchangée.
            ThrowBusinessResult(businessResult);
        }

        public void LoadFilter()
        {
            BusinessResult businessResult;
            PhytoFilterSettings phytoFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadPhytoFilter(PVContextLevel.User, out businessResult);
            // Each load creates a new entity linked to the default filter settings module's
            // current entity, and the stored settings are set after it.
            CurrentEntity = new PhytoFilter { DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity };
            CurrentEntity.PhytoFilterSettings = phytoFilterSettings;
            // s'il y a une erreur (par ex, si l'utilisateur n'a plus les droits d'accès aux exercices) => sur l'UI on ne récupère pas les filtres. On veut que cela reste inchangée.
            ThrowBusinessResult(businessResult);
        }

        public void SaveFilter()
        {
            BusinessResult businessResult;
            // The edited copy from CurrentItem.UpdatingEntity is saved rather than CurrentEntity,
            // and violations are raised to the UI.
            ServiceProviderHelper<ISettingsService>.Instance.SavePhytoFilter(
                CurrentItem.UpdatingEntity.PhytoFilterSettings, PVContextLevel.User, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        #endregion Implementation IBusinessFilterModule

        #region DefaultFilterSettings
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        #endregion

        public IPVModule HostModule { get; set; }

        public override bool IsAlive
        {
            // Liveness follows the host, which is read as an InputPhytoModule.
            get { return (HostModule as InputPhytoModule).IsAlive; }
        }
    }
}
