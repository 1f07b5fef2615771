/*
 * Lets the user edit whether SNAs are taken into account for ZNT computation, a flag stored in the
 * farm's SPE plot-amendment settings. Load fetches those settings, builds a label from the plot
 * count and farm name, and exposes the flag as a new ZntToolSettings entity. When the manager
 * saves, the handler writes the edited flag back into the loaded settings and saves them, so Load
 * must run before any save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class ZntToolSettingsModule : UIItemModule<ZntToolSettings, ZntToolSettingsView>
    {
        #region Fields
        /// <summary>
        /// Set by Load and reused by the save handler, which writes into this same object.
        /// </summary>
        private SpeSettings _speSettings;
        #endregion

        #region DependencyProperty
        public static readonly ViewValueProperty<ZntToolSettingsModule, string> PlotSelectionLabelProperty =
            new ViewValueProperty<ZntToolSettingsModule, string>("PlotSelectionLabel");
        #endregion

        public string PlotSelectionLabel
        {
            get { return GetValue(PlotSelectionLabelProperty); }
            private set { SetValue(PlotSelectionLabelProperty, value); }
        }

        #region Constructor

        public ZntToolSettingsModule()
            : base(UIModuleBaseOptions.ReadOnly)
        {
            // Subscribed once here; every save the manager executes writes the settings back.
            Manager.SaveExecuted += Manager_SaveExecuted;
        }
        #endregion

        public void Load(Guid farmId, IList<Guid> plotIds)
        {
            // Settings are requested for this one farm only; Value[0] is read after the result has
            // been checked.
            var resSpeSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(farmId.Yield().ToList(), SPESettingsKind.PlotAmendment);
            CheckBusinessResult(resSpeSettings);
            _speSettings = resSpeSettings.Value[0];

            LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);

            // The localized label is formatted with the number of selected plots and the farm's
            // name.
            PlotSelectionLabel = ApplicationResources.Instance.GetString(
                "Core.Map.Znt.ZntTool.PlotSelection",
                plotIds.Count,
                farm.Name);

            ZntToolSettings settings = new ZntToolSettings();
            settings.HandleSna = _speSettings.IsSNATakenAccount;
            CurrentEntity = settings;
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Copies the edited flag into the settings loaded by Load before saving them.
            _speSettings.IsSNATakenAccount = CurrentItem.HandleSna;
            var res = ServiceProviderHelper<ISettingsService>.Instance.SaveSpeSettings(_speSettings);
            CheckBusinessResult(res);
        }
    }
}
