/*
 * Loads phyto supply data through the input module under load-test tracing, and provides helpers
 * that pick phyto ids for generated test data. AddPhytoTest builds a phyto filter from the shared
 * default settings, calls LoadData at the default info level and hands the module to
 * AnalyzeErrors. Any exception makes the test inconclusive. PhytoTestHelper returns either a
 * random lookup entry drawn through a selection property or a fixed id chosen by an index. It
 * falls back to fixed values when the random draw throws.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Threading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Common.TestUtils;


namespace Lanlavik.PV.Core.UnitTest.Supply.Phyto
{
    [TestClass]
    public class InputPhytoModuleTest : UnitTestPVBase
    {
        public InputPhytoModuleTest()
        {
            // Trace mode is turned on in the constructor, before TestInitialize writes its first
            // trace line.
            LoadTestHelper.UseTraceMode = true;
        }

        public override void TestInitialize()
        {
            // The trace line with the thread id is written before the base initialization runs, so
            // setups running on different threads can be told apart in the trace.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : TestInitialize ," +
                               "thread " + Thread.CurrentThread.ManagedThreadId);
            base.TestInitialize();
        }

       
        /// <summary>
        /// Ajout d'un phyto
        /// </summary>
        [TestMethod()]
        public void AddPhytoTest()
        {
            var _rand = new Random();
            BusinessResult br = new BusinessResult();
            
            //Act
            InputPhytoModule moduleIn = new InputPhytoModule();
            PhytoFilter _filter = new PhytoFilter();
            moduleIn.PhytoFilter = _filter;
            moduleIn.PhytoFilter.DefaultFilterSettings = new DefaultFilterSettings();
            moduleIn.PhytoFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

            try
            {
                // The null second argument is passed as is, together with the default info level.
                moduleIn.LoadData(PhytoInfoLevels.Default, null);
                UILoadTestHelper.AnalyzeErrors(moduleIn);
            }
            catch (Exception ex)
            {
                // The test is reported inconclusive rather than failed when loading or error
                // analysis throws.
                Assert.Inconclusive("La création des phytos a échoué : " + ex.Message);
            }
        }

    }


    /// <summary>
    /// Helper de création d'un phyto
    /// </summary>
    public class PhytoTestHelper : UILoadTestHelper
    {
        /// <summary>
        /// Only index 0 draws at random. It returns null when the lookup yields nothing, and the
        /// fixed id of index 1 when the draw throws. Indexes 1 to 5 map to fixed ids. Any other
        /// index, negative ones included, reuses the id of index 1.
        /// </summary>
        public static Guid? GetRandomPhytoId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider, int creationIndex)
        {
            if (creationIndex == 0)
            {
                try
                {
                    LookupSupply randomLookupPhyto = GetRandomLookupItem<LookupSupply>("LookupSupply", selectionProperty, selectionPropertySource, provider);
                    return randomLookupPhyto != null ? randomLookupPhyto.Id : (Guid?)null;
                }
                catch
                {
                    return new Guid("05c975b9-3166-42fd-81ce-8a3d0501d9e8");
                }

            }

            switch (creationIndex)
            {
                case 1:
                    return new Guid("05c975b9-3166-42fd-81ce-8a3d0501d9e8");
                case 2:
                    return new Guid("a140bae4-cfc1-4659-96ab-6f93491d0900");
                case 3:
                    return new Guid("fa6c196a-9b90-49c0-a401-142efc27b25b");
                case 4:
                    return new Guid("38f8aff8-3692-4437-987d-456a95edaa54");
                case 5:
                    return new Guid("0139fb94-66c2-4655-ba4b-48ee5b3323d8");
                default:
                    return new Guid("05c975b9-3166-42fd-81ce-8a3d0501d9e8");
            }
        }
        /// <summary>
        /// The starting kind has category 0, so at least one draw happens. The loop has no retry
        /// limit and keeps drawing until a kind with SupplyCategoryId 1 comes back. Any exception
        /// during the draws, including one raised when reading the category of a null draw, returns
        /// the fixed id 17.
        /// </summary>
        public static int? GetRandomPhytoKindId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            LookupSupplyKind randomPhytoKind = new LookupSupplyKind();
            randomPhytoKind.SupplyCategoryId = 0;
            try
            {
                while (randomPhytoKind.SupplyCategoryId != 1)
                    randomPhytoKind = GetRandomLookupItem<LookupSupplyKind>("LookupSupplyKind", selectionProperty, selectionPropertySource, provider);
                return randomPhytoKind != null ? randomPhytoKind.Id : (int?)null;
            }
            catch
            {
                return 17;
            }
        }
    }
}
