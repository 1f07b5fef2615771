/*
 * Checks that the service framework can be loaded through the common load service. The static
 * constructor runs once before the class is first used: it deploys the client configuration and
 * hooks a certificate validation callback, and any exception there marks the test inconclusive.
 * LoadServiceFrameworkTest then makes a single call and passes if that call does not throw.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using System.Transactions;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.UnitTest.TestUtils
{
    /// <summary>
    ///Classe de test pour TestUtilsTest, destinée à contenir tous
    ///les tests unitaires TestUtilsTest
    ///</summary>
    [TestClass()]
    public class TestUtilsTest
    {
         static TestUtilsTest()
        {
            try
            {
                // Deployment comes first, so a deployment failure jumps to the catch and leaves
                // the callback unregistered.
                ConfigurationDeployment.Instance.DeployClientConfiguration("PV", @"\\203.0.113.10\PVSrc\%version%\BellatroPV\Sources\Service.Application.EnvDev\bin\Release_Beta");
                System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidationCertificat;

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
            // Returns true only when SslPolicyErrors is None, so any chain or name problem rejects
            // the certificate.
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Backing field for TestContext, which the test framework assigns.
        /// </summary>
        private TestContext testContextInstance;

        /// <summary>
        ///Obtient ou définit le contexte de test qui fournit
        ///des informations sur la série de tests active, ainsi que ses fonctionnalités.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        [TestMethod]
        public void LoadServiceFrameworkTest()
        {            
            // No assertion follows: the test fails only if the call throws.
            ServiceProviderHelper<ILoadCommonService>.Instance.LoadServiceFramework();
        } 
    }
}
