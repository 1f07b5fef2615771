/*
 * Measures how long the harvest stock price module takes to load its data. LoadStockTest builds
 * the module through InitModule, which reads farms from the farm data provider and fills the
 * module's filter. It then times LoadData between StartWatch and StopWatch and writes the item
 * count and elapsed time to the test trace. StartWatch must run before StopWatch, since both use
 * the stopwatch field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.Data;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    [TestClass]
    public class InputStockPriceHarvestModuleTest : UnitTestPVBase
    {
        /// <summary>
        /// Set and started by StartWatch and stopped by StopWatch; calling StopWatch first throws a
        /// NullReferenceException because the field is still null.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Test de la méthode "LoadData" du module "InputStockPriceHarvestModule"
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
            // CurrentItems is read only after LoadData returns, so the count reflects the stocks
            // found for the farms chosen in InitModule.
            trace = $"[Fin] - InputStockPriceHarvestModule[LoadData] : {module.CurrentItems.Count} stocks de produits récoltés, {StopWatch()} ms";
            Common.UITestUtils.UILoadTestHelper.WriteTraceInUnitTestCode(this, trace);

        }

        /// <summary>
        /// Méthode qui initialise le module
        /// </summary>
        private static InputStockPriceHarvestModule InitModule()
        {
            InputStockPriceHarvestModule module = new InputStockPriceHarvestModule();

            BusinessResult businessResult = new BusinessResult();
            // Farms are requested at the GrandChild loading level; only their Id values are used
            // below.
            List<LookupFarm> lFarm = module.InstanceFor(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter { LoadingLevel = LoadingLevel.GrandChild }, out businessResult).ToList();


            module.StockPriceHarvestFilter = new StockPriceHarvestFilter();
            module.StockPriceHarvestFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            module.StockPriceHarvestFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            // Keeps at most three farms: with 2 farms the range is (0, 2) and both are kept, with
            // 10 farms it is (0, 3) and the first three are kept, and with none the list is empty.
            module.StockPriceHarvestFilter.DefaultFilterSettings.FarmIds = lFarm.GetRange(0, lFarm.Count < 4 ? lFarm.Count : 3).Select(farm => farm.Id).ToList();

            // The harvest-specific settings are replaced as a whole, with IsOnlyHarvestUsed
            // switched on for this run.
            module.StockPriceHarvestFilter.StockPriceHarvestFilterSettings = new StockPriceHarvestFilterSettings() { IsOnlyHarvestUsed = true };
            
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
            // Returns whole elapsed milliseconds wrapped in parentheses, for example "(42ms)".
            return $@"({stopwatch.ElapsedMilliseconds}ms)";
        }
    }
}
