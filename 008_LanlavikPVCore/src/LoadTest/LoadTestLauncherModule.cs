/*
 * Finds the load-test classes by reflection, shows the parameters of a chosen test as text, and
 * runs one test method while timing it and building a text report. The form fills its class list
 * from TestClassTypes, calls ShowUnitTestParameters when the selection changes, gets method names
 * through GetTestClassMethodes, and calls Execute on click. TestClassTypes is built once and
 * shared by ShowUnitTestParameters and Execute, which both look classes up by simple Name.
 * UnitTestParameters is both shown and edited: Execute parses it again, so any changes the user
 * types reach the test.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Lanlavik.PV.Core.LoadTest
{
    /// <summary>
    /// Représente le module de L'ecran de lancement des test de charge
    /// </summary>
    public class LoadTestLauncherModule : UIItemModule<LoadTestLauncher>
    {
        /// <summary>
        /// Valeur assurée par la propriété <see cref="UnitTestParametersProperty"/>
        /// </summary>
        public static readonly ViewValueProperty<LoadTestLauncherModule, string> UnitTestParametersProperty = new ViewValueProperty<LoadTestLauncherModule, string>("UnitTestParameters"); 
        /// <summary>
        /// Backs InformationResult, the report text that Execute clears and then appends to.
        /// </summary>
        public static readonly ViewValueProperty<LoadTestLauncherModule, string> InformationResultProperty = new ViewValueProperty<LoadTestLauncherModule, string>("InformationResult");

        /// <summary>
        /// Types des classes de test de charge
        /// </summary>
        private List<Type> _testClassTypes;

        /// <summary>
        /// Obtient les types des classes de test de charge
        /// </summary>
        public List<Type> TestClassTypes
        {
            get
            {
                // Loaded lazily, so reflection runs only on the first read for each module
                // instance.
                if (this._testClassTypes == null)
                {
                    this._testClassTypes = ReflectionHelper.GetTestClassTypes();
                    // Sorting by simple name sets the order of the class list, and it decides
                    // which type First picks when two classes share a name.
                    this._testClassTypes = this._testClassTypes.OrderBy(item => item.Name).ToList();
                }

                return this._testClassTypes;
            }
        }

        
        /// <summary>
        /// La liste des parametres
        /// </summary>
        public string UnitTestParameters
        {
            get { return GetValue(UnitTestParametersProperty); }
            set { SetValue(UnitTestParametersProperty, value); }
        }
        

        /// <summary>
        /// Affiche les informations de l'utilisateur courant
        /// </summary>
        public string UserInformation
        {
            get
            {
                // A new CommonRule is created and the user id is queried again on every read of
                // this property.
                var inCoreRuleV2 = new CommonRule();
                return String.Format(
                    CultureInfo.CurrentCulture,
                    "Utilisateur n° {0} : {1} (Domaine {2})",
                    inCoreRuleV2.GetUserIdByLogin(ClientContext.Current.AuthenticatedUser.Login),
                    ClientContext.Current.AuthenticatedUser.Login,
                    ClientContext.Current.DomainId);
            }
        }

        /// <summary>
        /// Affiche les informations des resultat de test
        /// </summary>
        public string InformationResult
        {
            get { return GetValue(InformationResultProperty); }
            set { SetValue(InformationResultProperty, value); }
        }

        /// <summary>
        /// Affiche les valeurs des parametres utilisés par la methode en parametre
        /// </summary>
        /// <param name="className">Nom de la class</param>
        /// <param name="methodName">Nom de la methode</param>
        internal void ShowUnitTestParameters(string className, string methodName)
        {
            Type testClass;
            UnitTestBase testClassInstance;
            var result = string.Empty;
            var resultSpecialize = string.Empty;

            // The form passes null when the class changes, so nothing is computed and
            // UnitTestParameters is cleared.
            if (className != null)
            {
                // First throws InvalidOperationException if no loaded type has this name.
                testClass = this.TestClassTypes.First(item => item.Name == className);
                testClassInstance = (UnitTestBase)Activator.CreateInstance(testClass);

                if(testClassInstance != null)
                {
                    // Specialized text wins: the default Parameters are listed only when
                    // SpecializeParameters returns empty, so for Parameters {a:1, b:2} with no
                    // specialization the result is "a=1;b=2;".
                    resultSpecialize = testClassInstance.SpecializeParameters(methodName, className, testClass);
                    if (testClassInstance.Parameters.IsNotNullOrEmpty() && resultSpecialize.IsNullOrEmpty())
                    {
                        foreach (var parameter in testClassInstance.Parameters)
                        {
                            result += String.Format(CultureInfo.CurrentCulture, "{0}={1};", parameter.Key, parameter.Value);
                        }
                    }
                }
            }

            // At most one of the two strings is non-empty, so the text is either the default list
            // or the specialized text.
            this.UnitTestParameters = result + resultSpecialize;
        }

        /// <summary>
        /// Execute les tests sur la methode
        /// </summary>
        /// <param name="className">Nom de la class</param>
        /// <param name="methodName">Nom de la methode</param>
        internal void Execute(string className, string methodName)
        {
            // Changer le mode de trace
            var chrono = new Chrono("1");
            var common = new CommonRule();
            // These helper flags are set on the types and are not reset after the run.
            UILoadTestHelper.UseThinkTime = false;
            LoadTestHelper.UseTraceMode = true;

            var testClass = this.TestClassTypes.First(item => item.Name == className);
            var method = ReflectionHelper.GetTestClassMethodes(new List<Type> { testClass })
                .First(item => item.Name == methodName);

            var testClassInstance = (UnitTestBase)Activator.CreateInstance(testClass);

            // An empty parameter text leaves the instance with its default Parameters. Otherwise
            // they are replaced with the entries parsed from the text.
            if (!String.IsNullOrEmpty(this.UnitTestParameters))
            {
                testClassInstance.Parameters = new Dictionary<string, string>();
                var parameters = this.UnitTestParameters.Split(';');

                foreach (var parameter in parameters)
                {
                    // Segments without '=' are skipped, such as the empty piece after a trailing
                    // ';'. "a=1;b=2;" gives two entries. Only the first two pieces of each split
                    // are used, and a repeated key makes Add throw before the test runs.
                    if (parameter.Contains('='))
                    {
                        var elements = parameter.Split('=');
                        testClassInstance.Parameters.Add(elements[0], elements[1]);
                    }
                }
            }

            chrono.Start();

            // The start time shown in the report is wall-clock time. The reported duration comes
            // from the chrono.
            var debut = DateTime.Now;
            this.InformationResult = string.Empty;

            Exception exeption = null;
            // The test's exception is caught so the report is still built. The finally block stops
            // the chrono and the hourglass whether or not the test failed.
            try
            {
                Hourglass.StartWait();
                UILoadTestHelper.ExecuteUnitTest(testClassInstance, method.Name);
            }
            catch (Exception error)
            {
                exeption = error;
            }
            finally
            {
                chrono.Stop();
                Hourglass.StopWait();
            }


            // The result is true only when no exception was caught. The test's Informations are
            // joined one per line.
            this.InformationResult += String.Format(
                CultureInfo.CurrentCulture,
                "\r\n[{0}.{1}()]\r\n___________________________________\r\n\r\nRésultat : {2}\r\n\r\nLogin : {3}\r\nUserId : {4}\r\nDomainId : {5}\r\n\r\nDébut : {6}\r\nFin   : {7}\r\nTemps : {8}\r\nAutres informations : \r\n{9}\r\n",
                className,
                methodName,
                exeption == null,
                ClientContext.Current.AuthenticatedUser.Login,
                testClassInstance.CurrentUserId,
                ClientContext.Current.DomainId,
                debut,
                DateTime.Now,
                common.GetTimeSpanChrono(chrono),
                string.Join("\r\n", testClassInstance.Informations.ToArray()));

            if (exeption != null)
            {
                // On failure, the message, stack trace and inner exception are appended below the
                // main report.
                this.InformationResult += String.Format(
                    CultureInfo.CurrentCulture,
                    "\r\n___________________________________\r\n\r\n[Exception.Message]\r\n{0}\r\n\r\n[Exception.StackTrace]\r\n{1}\r\n\r\n[Exception.InnerException]\r\n{2}",
                    exeption.Message,
                    exeption.StackTrace,
                    exeption.InnerException);
            }
        }

        /// <summary>
        /// Permet de recupere les methodes de test de la class
        /// </summary>
        /// <param name="list">Liste des noms des classe de test</param>
        internal List<MethodInfo> GetTestClassMethodes(List<string> list)
        {
            // Takes class names here, while Execute passes Type objects to the same helper.
            return ReflectionHelper.GetTestClassMethodes(list);
        }
    }
}
