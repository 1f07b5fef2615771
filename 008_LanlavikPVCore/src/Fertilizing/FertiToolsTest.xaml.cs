/*
 * A test window that loads the fertilization plot plans for every harvest year and every farm in
 * the user's default filter, then reports how many loads succeeded. The button handler is attached
 * on the first Loaded event. Each click builds a fresh InputFertiModule, points its filter at one
 * year and one farm at a time, and calls LoadData for each pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fenetre d'outils de test de la fertilisation
    /// </summary>
    public partial class FertiToolsTest
    {
        /// <summary>
        /// A working copy of the context's default filter settings, replaced on each click; its
        /// FarmIds drive the inner loop.
        /// </summary>
        private DefaultFilterSettings _defaultFilterSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="FertiToolsTest"/> class.
        /// </summary>
        public FertiToolsTest()
        {
            InitializeComponent();
            Loaded += FertiToolsTest_Loaded;
        }

        private void FertiToolsTest_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching here means a later Loaded event cannot attach the click handler a second
            // time.
            Loaded -= FertiToolsTest_Loaded;
            xLoadAllFertiPlotButton.Click += XLoadAllFertiPlotButton_Click;
        }

        /// <summary>
        /// Charge les PPF de chaque campagne et de chaque exploitation
        /// </summary>
        private void XLoadAllFertiPlotButton_Click(object sender, RoutedEventArgs e)
        {
            int initializedCount = 0;
            _defaultFilterSettings = new DefaultFilterSettings();
            // Copying keeps the loops from changing PVContextManager.DefaultFilterSettings itself.
            _defaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            InputFertiModule module = new InputFertiModule(new FertiPlotBusinessFilterModule(new InputDefaultFilterSettingsModule(null)));
            module.FertiPlotFilter = new FertiPlotFilter();
            module.FertiPlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // The module gets its own copy of the settings, so the year and farm changes in the
            // loops touch only the module's filter.
            module.FertiPlotFilter.DefaultFilterSettings.Copy(_defaultFilterSettings);

            BusinessResult businessResult;
            HarvestYearCollection harvestYears = ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(PVContextManager.DefaultFilterSettings, out businessResult);
            module.IsFilterLoaded = true;

            foreach (HarvestYear harvestYear in harvestYears)
            {
                // Each harvest year is combined with each farm singly. For example, 2 years and 3
                // farms give 6 LoadData calls, so the counter can reach at most 6.
                module.FertiPlotFilter.DefaultFilterSettings.HarvestYearId = harvestYear.Id;
                foreach (Guid farmId in _defaultFilterSettings.FarmIds)
                {
                    module.FertiPlotFilter.DefaultFilterSettings.FarmIds = new List<Guid> { farmId };
                    if (module.LoadData(FertiPlotInfoLevels.Description))
                    {
                        initializedCount++;
                    }
                }
            }

            // The count is formatted with the invariant culture.
            MessageBox.Show(initializedCount.ToString(CultureInfo.InvariantCulture) + " PPF ont été initialisés");
        }
    }
}
