/*
 * Measures how long the supply stock price module takes to load its data. InitModule reads farms
 * through the farm data provider, starts the module's stock filter from the context's default
 * filter settings, keeps up to three farm Ids and selects every supply kind. LoadStockTest then
 * times LoadData with the shared stopwatch field and writes the resulting stock count and elapsed
 * time to the test trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Economic.Supply
{
    [TestClass]
    public class InputStockPriceSupplyModuleTest : UnitTestPVBase
    {
        /// <summary>
        /// Created and started by StartWatch and stopped by StopWatch, so the two must be called in
        /// that order or StopWatch meets a null field.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Test de la méthode "LoadData" du module "InputStockPriceSupplyModule"
        /// </summary>
        [TestMethod]
        public void LoadStockTest()
        {
            //Initialisation du module
            var module = InitModule();

            string trace = "[Debut] - LoadStockTest";
            Common.UITestUtils.UILoadTestHelper.WriteTraceInUnitTestCode(this, trace);
            StartWatch();

            //Appel de la méthode à tester
            module.LoadData();
            trace = $"[Fin] - InputStockPriceSupplyModule[LoadData] : {module.CurrentItems.Count} stocks d'appros, {StopWatch()} ms";
            Common.UITestUtils.UILoadTestHelper.WriteTraceInUnitTestCode(this, trace);

        }

        /// <summary>
        /// Méthode qui initialise le module
        /// </summary>
        private static InputStockPriceSupplyModule InitModule()
        {
            InputStockPriceSupplyModule module = new InputStockPriceSupplyModule();

            BusinessResult businessResult = new BusinessResult();
            List<LookupFarm> lFarm = module.InstanceFor(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter { LoadingLevel = LoadingLevel.GrandChild }, out businessResult).ToList();


            module.StockFilter = new StockPriceSupplyFilter();
            module.StockFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            module.StockFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            // The limit leaves counts of 0 to 3 unchanged and caps any larger count at 3; for
            // example 5 farms gives GetRange(0, 3), so the range never runs past the list.
            module.StockFilter.DefaultFilterSettings.FarmIds = lFarm.GetRange(0, lFarm.Count < 4 ? lFarm.Count : 3).Select(farm => farm.Id).ToList();

            // Every SupplyKinds value is turned into its data value string and parsed as an
            // invariant-culture int, so all kinds are requested, with IsOnlySupplyUsed set to
            // false; int.Parse throws a FormatException if any data value is not an integer.
            module.StockFilter.StockPriceSupplyFilterSettings = new StockPriceSupplyFilterSettings() { IsOnlySupplyUsed = false, SupplyKinds = Enum.GetValues(typeof(SupplyKinds)).Cast<SupplyKinds>().Select(item => int.Parse(EnumHelper.GetDataValue(item), System.Globalization.CultureInfo.InvariantCulture)).ToList() };
            return module;
        }

        /// <summary>
        /// Méthode de lancement du chrono
        /// </summary>
        private void StartWatch()
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }
        /// <summary>
        /// Méthode d'arrêt du chrono
        /// </summary>
        private string StopWatch()
        {
            stopwatch.Stop();
            return $@"({stopwatch.ElapsedMilliseconds}ms)";
        }
    }
}
