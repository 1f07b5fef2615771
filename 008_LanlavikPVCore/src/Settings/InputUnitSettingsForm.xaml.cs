/*
 * Edits the unit settings that give each plot kind its surface unit. The form builds its module
 * and calls LoadData at once. LoadData keeps the stored UnitSettings in _unitSettings and exposes
 * a clone whose surface-unit list holds only the plot kinds the user has rights on. Each time the
 * UnitId lookup initializes, it gets a fixed unit filter with the current row's unit preselected.
 * On save, _unitSettings goes to the settings service at farm level and into SettingsManager, and
 * listeners are notified only when the service reports no violations.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Settings.InputUnitSettings;
using System;
using System.Linq;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Interaction logic for InputUnitSettingsForm.xaml
    /// </summary>
    public partial class InputUnitSettingsForm : Lanlavik.Progiciel.Windows.UIForm
    {
        public InputUnitSettingsForm()
        {
            InitializeComponent();
            // The module must exist before LoadData, since the Module property reads it back from
            // InternalModule.
            InitializeModule();
            Module.LoadData();
        }

        private void InitializeModule()
        {
            Module = new InputUnitSettingsModule();
        }

        public InputUnitSettingsModule Module
        {
            get { return (InputUnitSettingsModule)InternalModule; }
            set { InternalModule = value; }
        }
 
    }

    /// <summary>
    /// Unit settings module
    /// </summary>
    public class InputUnitSettingsModule : UIItemModule<UnitSettings, UnitSettingsView>
    {

        private UnitSettings _unitSettings;

        public InputUnitSettingsModule()
        {
            Manager.SaveExecuted += Manager_SaveExecuted;
            // The handler is registered in the static LookupEvents table, keyed by the
            // PlotKindSurfaceUnitView UnitId descriptor rather than by a control.
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[(InputPropertyDescriptor)PlotKindSurfaceUnitView.UnitIdProperty].Initialize += InitializeLookupUnit;
        }

        private void InitializeLookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Each initialization resets the filter to enabled utility station units of parameter
            // data, whatever the caller set before.
            e.Params.UnitKinds = UnitKinds.Station;
            e.Params.UnitUsageKinds = UnitUsageKinds.Utility;
            e.Params.UnitVisibility = UnitVisibilityKind.Enabled;
            e.Params.HasFooterNotifier = true;
            e.Params.DataKinds = DataKinds.Parameter;

            // Preselects the current row's unit only when a row is selected and its UnitId is set.
            if (CurrentItem.PlotKindSurfaceUnitCollection.CurrentItem != null &&
                !CurrentItem.PlotKindSurfaceUnitCollection.CurrentItem.UnitId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid>(){CurrentItem.PlotKindSurfaceUnitCollection.CurrentItem.UnitId};
            }

            // With filter params, the load is light and the criteria text becomes FilterValue;
            // without them, full loading is requested only on the Instantiate trigger, and other
            // triggers keep the existing level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light; 
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.Instantiate)
                {
                    e.Params.LoadingLevel = LoadingLevel.Full;
                }
            }
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
			BusinessResult savedResult;
			// The object sent is _unitSettings as loaded in LoadData, not the filtered clone held
			// in CurrentEntity.
			ServiceProviderHelper<ISettingsService>.Instance.SaveUnit(_unitSettings, PVContextLevel.Farm, out savedResult);
			// SettingsManager is updated before the result is checked, so it receives
			// _unitSettings even when the service reports violations.
			SettingsManager.UpdateSettings(_unitSettings);
            if (savedResult.HasViolations())
            {
				e.Success = false;
            }
            else
            {
                UnitSettingsNotifierEventArgs unitSettingsArgs = new UnitSettingsNotifierEventArgs() {Settings = CurrentEntity };
                // Only a successful save notifies listeners, passing the current entity as the
                // settings.
                InstanceFor<UINotifier<UnitSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.UnitSettingsNotifierDescription).Notify(unitSettingsArgs);
            }
        }

        public void LoadData()
        {
            _unitSettings = SettingsManager.GetSettings<UnitSettings>();
            // On récupère les listes
            LookupUnitDataProvider unitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            LookupUnitFilter unitLookupParams = new LookupUnitFilter()
                                               {
                                                   UnitUsageKinds = UnitUsageKinds.None,
                                                   UnitVisibility = UnitVisibilityKind.Disabled,
                                                   UnitKinds = UnitKinds.None,
                                               };
            unitLookupParams.LoadingLevel = LoadingLevel.Full;
            unitLookupParams.DataKinds = DataKinds.Parameter;
            BusinessResult result;
            // The unit query's violations decide between building the entity and throwing through
            // ThrowBusinessResult.
            unitDataProvider.GetEntities(unitLookupParams, out result);
            if (!result.HasViolations())
            {
                // A null list becomes empty so that the Where below has a source to enumerate.
                if (_unitSettings.PlotKindSurfaceUnitCollection == null)
                    _unitSettings.PlotKindSurfaceUnitCollection = new List<PlotKindSurfaceUnit>();
                // The filtered list is assigned to the clone, so _unitSettings keeps every plot
                // kind, including those hidden from this user.
                UnitSettings usut = (UnitSettings)_unitSettings.Clone();
                usut.PlotKindSurfaceUnitCollection =
                    _unitSettings.PlotKindSurfaceUnitCollection.Where(item => HaveRight((PlotKindSurfaceUnitType)item.PlotKindId)).ToList();
                CurrentEntity = usut;
            }
            else
            {
                ThrowBusinessResult(result);
            }

        }

        /// <summary>
        /// Maps each plot kind to a function id and grants the right when that function's type is
        /// not System; e.g. a Yield row checks function 181. Any other value throws
        /// ArgumentOutOfRangeException, which surfaces from the ToList in LoadData.
        /// </summary>
        private static Boolean HaveRight(PlotKindSurfaceUnitType unitType)
        {
            switch (unitType)
            {
                case PlotKindSurfaceUnitType.Parcel:
                    return (FunctionManager.Instance.GetFunction("4").RightType != RightType.System);
                case PlotKindSurfaceUnitType.Input:
                    return (FunctionManager.Instance.GetFunction("24").RightType != RightType.System);
                case PlotKindSurfaceUnitType.Yield:
                    return (FunctionManager.Instance.GetFunction("181").RightType != RightType.System);
                case PlotKindSurfaceUnitType.SalesAndPurchase:
                    return (FunctionManager.Instance.GetFunction("261").RightType != RightType.System);
                default:
                    throw new ArgumentOutOfRangeException("unitType");
            }
        }  

    }
}
