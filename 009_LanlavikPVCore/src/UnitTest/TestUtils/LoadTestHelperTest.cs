/*
 * Runs client start-up in a separate application domain and holds loading scenarios for load
 * tests. ToolTest creates a fresh AppDomain, gets a proxy to a new instance of this class there,
 * passes the user number across and invokes ToolTestInternal by reflection. The client
 * initialization therefore runs inside the new domain instead of the test domain. The static
 * constructor hooks a certificate validation callback. The remaining public methods open a farm
 * group lookup or load farm labor data, using filters copied from the shared default settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.UnitTest;
using Lanlavik.PV.Core.UnitTest.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.ServiceModel;
using System.Reflection;
using Lanlavik.Runtime;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;

namespace Lanlavik.PV.Core.UnitTest.TestUtils
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets CreateInstanceAndUnwrap return a proxy, so calls made
    /// on methodCall in ToolTest execute in the other domain.
    /// </summary>
    [TestClass]
    public class LoadTestHelperTest : MarshalByRefObject
    {
        static LoadTestHelperTest()
        {
            try
            {
                // Static constructors run once per AppDomain. Creating the instance in the new
                // domain in ToolTest therefore registers the callback there as well.
                ServicePointManager.ServerCertificateValidationCallback += ValidationCertificat;
            }
            catch (Exception ex)
            {
                Assert.Inconclusive(ex.Message);
            }
        }

        private static Boolean ValidationCertificat(Object sender,
                                                      System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                      System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                      System.Net.Security.SslPolicyErrors error)
        {
            // Accepts a server certificate only when no SSL policy error was reported, meaning
            // both the chain and the name checks passed.
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Copied across the domain boundary in ToolTest; set to 1 when no load test user context
        /// is present.
        /// </summary>
        public int UserNumber;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext { get; set; }

        #region Methodes MyTest... 

        #region MyTestInitialize

        public void MyTestInitialize()
        {
            // Sets UserNumber to 1 when there is no test context, no property bag, or no
            // $LoadTestUserContext entry. Otherwise the field keeps whatever value it already
            // holds.
            if (this.TestContext == null || this.TestContext.Properties == null || !this.TestContext.Properties.Contains("$LoadTestUserContext"))
            {
                this.UserNumber = 1;
            }
        }

        #endregion

        #endregion

        [TestMethod]
        public void AppDomainTest()
        {
        }

        public void AppDomainTestInternal()
        {
            System.Threading.Thread.Sleep(30000);
        }

        #region ToolTest
        [TestMethod]
        public void ToolTest()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Environment.CurrentDirectory;
            // The Guid name keeps every created domain distinct. ApplicationBase is the current
            // directory so the test assembly can be loaded in the new domain.
            AppDomain dom = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            dom.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                throw e.ExceptionObject as Exception;
            };
            LoadTestHelperTest methodCall = dom.CreateInstanceAndUnwrap(typeof(LoadTestHelperTest).Assembly.GetName().Name, typeof(LoadTestHelperTest).FullName) as LoadTestHelperTest;
            // Must run before the next line, because it sets the value that is passed across.
            this.MyTestInitialize();
            // This assignment goes through the proxy and sets the field on the remote instance.
            methodCall.UserNumber = this.UserNumber;
            // All four binding flags are given so the method is found whatever its visibility. A
            // missing method becomes an InvalidOperationException instead of a null reference on
            // Invoke.
            MethodInfo method = methodCall.GetType().GetMethod("ToolTestInternal", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (method == null)
            {
                throw new InvalidOperationException(String.Format("Method '{0}' not found on type '{1}'.", "ToolTestInternal", methodCall.GetType().FullName));
            }
            method.Invoke(methodCall, null);
        }

        public void ToolTestInternal()
        {
            Initialize();
            Authenticate();
        }

        private void Initialize()
        {
            // The non-visual flag is set before the application object is created. The MainWindow
            // check then reads Application.Current, so it depends on that construction having set
            // a current application.
            PVContextManager.IsVisualMode = false;
            new PVApplication();
            if (System.Windows.Application.Current.MainWindow == null)
            {
                // A bare Window is supplied only when the application has none.
                System.Windows.Application.Current.MainWindow = new System.Windows.Window();
            }
            InitializerManager.Initialize();
            LocationHelper.RegisterLocationDataProvider(LocationDataProvider.AppDescription);
            // Blocks for 30 seconds after the location data provider is registered, before
            // ToolTestInternal continues.
            System.Threading.Thread.Sleep(30000);
        }

        private void Authenticate()
        {
        }

        #endregion

        #region Pour les tests de chargement

        public void OpenFarmGroupLookup()
        {
            InputExternalThirdModule module = new InputExternalThirdModule();
            module.Mode = Lanlavik.PV.Common.Third.ExternalThird.ExternalThirdMode.FarmGroup;
            module.Filter = new DefaultFilterSettings();
            module.Filter.Copy(PVContextManager.DefaultFilterSettings);
            // Add creates a new current item, whose Description becomes the source object for the
            // farm group lookup.
            module.CurrentItems.Add();
            InputExternalThird.ExternalThirdView item = module.CurrentItems.CurrentItem;
            // Passes only when the draw yields a farm group id other than Guid.Empty.
            Assert.IsTrue(FarmTestHelper.GetRandomFarmGroupId(module, InputExternalThird.ExternalThirdDescriptionView.FarmGroupIdProperty, item.Description) != Guid.Empty);
        }

        public void LoadFarmLabor()
        {
            InputFarmLaborModule module = new InputFarmLaborModule();
            module.Filter = new DefaultFilterSettings();
            module.Filter.Copy(PVContextManager.DefaultFilterSettings);
            // Loads at the Isolated info level, checks the module for errors, then blocks for 30
            // seconds.
            module.LoadDataExecutedDefault(FarmLaborInfoLevels.Isolated);
            UILoadTestHelper.AnalyzeErrors(module);
            Thread.Sleep(30000);
        }
        #endregion
    }
}
