using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Common.TestUtils;
using System.Threading;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.UnitTest.Right
{
    /// <summary>
    ///Test unitaire sur l'authentification utilisateur.
    ///
    ///Ce test n'en est pas véritablement un le but ppour l'instant étant de permettre de préparer le lancement d'un test de charge
    ///les fichiers de trace sont généré pour chaque utilisateur et contiennet la lsite des actions exécuté par l'utilisateur.
    ///
    ///Voir pour faire un test de charge exaustif sur l'application selon les pramètres transmis.
    ///</summary>
    [TestClass]
    [Serializable]
    public class AuthenticationModuleTest : UnitTestPVBase
    {

        /// <summary>
        /// Both constructors ignore their arguments; only the trace mode is set.
        /// </summary>
        public AuthenticationModuleTest()
            : this(CustomerKind.TestPaC, "1-1")
        {
            LoadTestHelper.UseTraceMode = true;
        }

        public AuthenticationModuleTest(CustomerKind customerKind, String userNumber)
        {
            LoadTestHelper.UseTraceMode = true;
        }

        [TestMethod]
        public void Authenticate()
        {
            String dataSetLabel = String.Empty;
            try
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Début AuthenticateInternal dans l'AppDomain " + AppDomain.CurrentDomain.FriendlyName + " ,thread " + Thread.CurrentThread.ManagedThreadId);


                // Empty login and password with domain 2 are sent as they stand.
                Int32 domainId = 2;
                string login = string.Empty;
                string password = string.Empty;

                // The password is traced as asterisks of the same length, never in clear text.
                UILoadTestHelper.WriteTraceInUnitTestCode(this, String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} : login : {1}, password : {2}, domainId : {3}, dataSetLabel {4}", DateTime.Now, login, new String('*', password.Length), domainId, dataSetLabel));


                //Authentification à l'application    
                UILoadTestHelperPV.Authenticate(login, password, domainId, dataSetLabel);



                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : Fin AuthenticateInternal dans l'AppDomain " + AppDomain.CurrentDomain.FriendlyName + " ,thread " + Thread.CurrentThread.ManagedThreadId);

                //le sleep suivant permet de laisser le temps au montage asynchrone des médias avant d'enchainer d'autres opérations.
                //cela peut être important si on a des timeout avec des messages d'erreur qui arrivent sur la montée en charge des médias.
                Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : AuthenticateInternal a levé l'exception " + ex.Message + " dans l'AppDomain " + AppDomain.CurrentDomain.FriendlyName + " ,thread " + Thread.CurrentThread.ManagedThreadId);
                // "throw ex" resets the stack trace to this line, so the original throw site is
                // lost.
                throw ex;
            }
        }
    }
}
