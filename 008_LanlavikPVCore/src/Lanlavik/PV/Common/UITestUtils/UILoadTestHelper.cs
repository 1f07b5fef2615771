using System;
using System.Globalization;

using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Security.Principal;
using System.Runtime.Remoting;
using Lanlavik.PV.Common.TestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Common.UITestUtils
{
    /// <summary>
    /// Classe des outils permettant les tests de charge côté client.
    /// </summary>
    public class UILoadTestHelper : Lanlavik.PV.Common.TestUtils.LoadTestHelper
    {
        #region Constantes

        /// <summary>
        /// Extension du fichier des labels
        /// </summary>
        private static string _labelFileExtension = ".etk";

        /// <summary>
        /// Numéro du test
        /// </summary>
        private static string _testNumber = string.Empty;

        /// <summary>
        /// Extension du fichier de synchronisation
        /// </summary>
        private static string _syncFileExtension = ".sync";
        /// <summary>
        /// Extension des fichiers de log des appels de services.
        /// </summary>
        private static string _serviceLogExtension = ".slog";

        /// <summary>
        /// Racine des dossiers de test.
        /// </summary>
        private static string _clientTraceFilePath = @"C:\Applications\TestFiles\";

        #endregion
        #region Attributs

        /// <summary>
        /// Each test thread keeps its own flag, so a value set on one simulated user's thread does
        /// not reach the others; a new thread starts with false until a UnitTestBase is built on
        /// it.
        /// </summary>
        [ThreadStatic]
        private static bool _useThinkTime;
        #endregion

        /// <summary>
        /// Indique si les temps de réflexion sont appliqués.
        /// </summary>
        public static bool UseThinkTime
        {
            get { return _useThinkTime; }
            set { _useThinkTime = value; }
        }

        /// <summary>
        /// Gets or sets the client trace file path.
        /// </summary>
        /// <value>The client trace file path.</value>
        public static string ClientTraceFilePath
        {
            get { return _clientTraceFilePath; }
            set { _clientTraceFilePath = value; }
        }

        /// <summary>
        /// AppDomain en cours
        /// </summary>
        [ThreadStatic]
        private static AppDomain _appDomain = null;

        /// <summary>
        /// Caches one AppDomain per thread: the current domain when its friendly name matches,
        /// otherwise a new domain rooted at the current directory. A null or empty name returns
        /// whatever is already cached, possibly null.
        /// </summary>
        private static AppDomain GetAppDomain(string appDomainName)
        {
            if (_appDomain == null && !string.IsNullOrEmpty(appDomainName))
            {
                if (AppDomain.CurrentDomain.FriendlyName == appDomainName)
                {
                    _appDomain = AppDomain.CurrentDomain;
                }
                else
                {
                    // .NET has one application domain: CreateDomain throws PlatformNotSupportedException.
                    _appDomain = AppDomain.CreateDomain(appDomainName);
                    // Rethrows the child domain's unhandled exception object from this handler; a
                    // non-Exception object gives null to the throw.
                    _appDomain.UnhandledException += (sender, e) =>
                    {
                        throw e.ExceptionObject as Exception;
                    };
                }
            }

            return _appDomain;
        }

        /// <summary>
        /// Gets the service log extension.
        /// </summary>
        /// <value>The service log extension.</value>
        internal static string ServiceLogExtension
        {
            get { return _serviceLogExtension; }
        }

        /// <summary>
        /// Gets the test number.
        /// </summary>
        /// <value>The test number.</value>
        public static string TestNumber
        {
            // Reads config.txt from the working directory only while no test number is cached, so
            // after a match the file is read once. Example: the line "TestNumber=12" yields "12".
            get
            {
                string str = string.Empty;
                string fileName = ".\\config.txt";

                if (string.IsNullOrEmpty(_testNumber) && File.Exists(fileName))
                {
                    StreamReader sr = new StreamReader(fileName);

                    str = sr.ReadLine();

                    // Reading stops at the first empty line or end of file, so entries after a
                    // blank line are never seen.
                    while (!string.IsNullOrEmpty(str))
                    {
                        if (str.Split(new char[] { '=' })[0] == "TestNumber")
                        {
                            // Only the text between the first and second '=' is kept;
                            // "TestNumber=a=b" gives "a", and "TestNumber" with no '=' throws
                            // IndexOutOfRangeException.
                            _testNumber = str.Split(new char[] { '=' })[1];

                            break;
                        }

                        str = sr.ReadLine();
                    }
                    sr.Close();
                }

                return _testNumber;
            }
        }

        /// <summary>
        /// Applie un temps de reflexion aléatoire.
        /// </summary>
        /// <param name="thinkTime">Temps d'attente.</param>
        public static void ApplyThinkTime(Int32 thinkTime)
        {
            // The pause only applies while the per-thread UseThinkTime flag is set; zero or
            // negative durations are ignored.
            if (UseThinkTime && thinkTime > 0)
            {
                System.Threading.Thread.Sleep(thinkTime);
            }
        }

        /// <summary>
        /// Applies the think time.
        /// </summary>
        public static void ApplyThinkTime()
        {
            ApplyThinkTime(2000, 3000);
        }

        /// <summary>
        /// Applies the think time.
        /// </summary>
        /// <param name="minThinkTime">The min think time.</param>
        /// <param name="maxThinkTime">The max think time.</param>
        public static void ApplyThinkTime(Int32 minThinkTime, Int32 maxThinkTime)
        {
            try
            {
                // Random.Next excludes the upper bound, so the default 2000..3000 range sleeps
                // from 2000 to 2999 ms. Invalid bounds (min greater than max) throw, which is
                // caught and only traced, giving no pause.
                ApplyThinkTime(new Random().Next(minThinkTime, maxThinkTime));
            }
            catch (Exception ex)
            {
                // The trace text names AddActionInternalTest even though the failure comes from
                // this method.
                WriteTraceInClientCode("Exception dans AddActionInternalTest : " + ex.Message);
            }
        }

        /// <summary>
        /// Executes the unit test.
        /// </summary>
        /// <param name="currentUnitTest">The current unit test.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <exception cref="System.Exception">The exception.</exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static void ExecuteUnitTest(UnitTestBase currentUnitTest, string methodName)
        {
            // Runs one named method on a simulated user's test: initialise under a per-user setup
            // file, wait on sync files, time the call, log service calls, and always clean up.
            ParameterHelper.CheckNullParameter(currentUnitTest, "currentUnitTest");

            UnitTestBase unitTest = currentUnitTest;
            String chrono;

            string appDomainName = null;

            try
            {
                appDomainName = AppDomain.CurrentDomain.FriendlyName;

                WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Tentative de création du test unitaire " + unitTest.GetType()?.ToString() + " dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);

                Microsoft.VisualStudio.TestTools.UnitTesting.Assert.IsNotNull(unitTest);

                WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Création du test unitaire " + unitTest.GetType()?.ToString() + " réussie dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);
                WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Tentative d'initialisation du test unitaire " + unitTest.GetType()?.ToString() + " dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);

                try
                {
                    // The setup parameters file is chosen per user, for example user 42 reads
                    // Parameter.Setup.42.config, so parallel users can have different setup
                    // values.
                    QualityTools.Configuration.UnitTestSetupParametersHelper.ChangeSetupParametersConfigFileName(String.Format(CultureInfo.InvariantCulture, "Parameter.Setup.{0}.config", unitTest.CurrentUserId), () =>
                    {

                        unitTest.TestInitialize();

                        WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Initialisation du test unitaire " + unitTest.GetType().FullName + " réussie dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);

                        // Private and static methods are also found; an overloaded name makes
                        // GetMethod throw AmbiguousMatchException, and a method with parameters
                        // fails in Invoke, which passes no arguments.
                        System.Reflection.MethodInfo method = unitTest.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance
                                                                       | System.Reflection.BindingFlags.Static
                                                                       | System.Reflection.BindingFlags.Public
                                                                       | System.Reflection.BindingFlags.NonPublic);

                        if (method == null)
                        {
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Method '{0}' not found on type '{1}'.", methodName, unitTest.GetType().FullName));
                        }


                        try
                        {
                            // Removes this user's own sync file, then spins until no .sync file is
                            // left in the trace folder, so the call only starts once every other
                            // user has cleared theirs. This is a busy wait with no timeout, so a
                            // leftover file blocks the thread forever.
                            DeleteSyncFile(unitTest);
                            while (IsSyncFileExist()) { }

                            // A one-second pause, applied only when think time is enabled on this
                            // thread.
                            unitTest.ApplyThinkTime(1000);

                            WriteTraceInUnitTestCode(currentUnitTest, string.Format("{0} : Exécution de la méthode {1} du test unitaire {2} réussie dans l' AppDomain {3} ,thread {4}", DateTime.Now, methodName, unitTest.GetType().FullName, appDomainName, System.Threading.Thread.CurrentThread.ManagedThreadId), true);

                            unitTest.StartServiceCallLog();
                            try
                            {
                                // The "Debut" and "Fin" labels are written around the timed call,
                                // so their elapsed-time column brackets the method's duration.
                                WriteLabel(unitTest, "Debut");
                                WriteLabel(unitTest, "Exécution de la méthode " + methodName + " du test unitaire");

                                unitTest.StartChrono();

                                // An exception from the test method reaches the catch below
                                // wrapped in TargetInvocationException, so the traced message is
                                // that wrapper's message.
                                method.Invoke(unitTest, null);

                                chrono = unitTest.StopChrono();

                                WriteLabel(unitTest, "Fin d'exécution de la méthode " + methodName + " du test unitaire");
                                WriteLabel(unitTest, "Fin");

                                WriteTraceInUnitTestCode(currentUnitTest, string.Format("{0} : Exécution de la méthode {1} réussie du test unitaire {2} réussie dans l' AppDomain {3} ,thread {4}", DateTime.Now, methodName, unitTest.GetType().FullName, appDomainName, System.Threading.Thread.CurrentThread.ManagedThreadId), true);
                                WriteTraceInUnitTestCode(currentUnitTest, string.Format("Temps d'execution : {0}", chrono), true);
                            }
                            catch (Exception e)
                            {
                                WriteTraceInUnitTestCode(currentUnitTest, string.Format("{0} : Exception ({1}) lors de l'exécution de la méthode {2} du test unitaire {3} dans l' AppDomain {4} ,thread {5}", DateTime.Now, e.Message, methodName, unitTest.GetType().FullName, appDomainName, System.Threading.Thread.CurrentThread.ManagedThreadId), true);

                                // "throw e" resets the stack trace of the exception.
                                throw e;
                            }
                            finally
                            {
                                unitTest.StopServiceCallLog();
                            }
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            // This cleanup also runs in the outer finally, so StopChrono,
                            // DeleteSyncFile and TestCleanup each run twice for one execution, and
                            // TestCleanup must tolerate that.
                            unitTest.StopChrono();
                            DeleteSyncFile(unitTest);

                            unitTest.TestCleanup();
                        }
                    });
                }
                catch (Exception e)
                {
                    WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Exception (" + e.Message + ") lors de l'initialisation du test unitaire " + unitTest.GetType()?.ToString() + " dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);

                    throw e;
                }
                finally
                {
                    unitTest.StopChrono();
                    DeleteSyncFile(unitTest);

                    unitTest.TestCleanup();
                }
            }
            catch (Exception e)
            {
                WriteTraceInUnitTestCode(currentUnitTest, DateTime.Now.ToString() + " : Exception (" + e.Message + ") dans le test unitaire " + unitTest.GetType()?.ToString() + " dans l' AppDomain " + appDomainName + " ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);

                throw e;
            }
        }

        /// <summary>
        /// The sync file is written through the label writer, so it holds one label-format line:
        /// user;time;elapsed;test number;message.
        /// </summary>
        internal static void CreateSyncFile(UnitTestBase unitTest)
        {
            WriteLabel(unitTest, ClientTraceFilePath, _syncFileExtension, "Fichier de synchro de l'utilisateur" + unitTest.CurrentUserId.ToString());
        }

        internal static void DeleteSyncFile(UnitTestBase unitTest)
        {
            // File.Delete does not throw when the file is absent, so repeated cleanup calls are
            // harmless, but it throws if ClientTraceFilePath's folder does not exist.
            File.Delete(ClientTraceFilePath + unitTest.CurrentUserId.ToString() + _syncFileExtension);
        }

        /// <summary>
        /// True if any user's .sync file exists in the trace folder, including this user's own
        /// file.
        /// </summary>
        internal static bool IsSyncFileExist()
        {
            ArrayList files = new ArrayList();
            files.AddRange(Directory.GetFiles(ClientTraceFilePath, "*" + _syncFileExtension));

            return (files.Count > 0);
        }

        /// <summary>
        /// Writes the label.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="traceFilePath">The trace file path.</param>
        /// <param name="labelFileExtension">The label file extension.</param>
        /// <param name="message">The message.</param>
        internal static void WriteLabel(UnitTestBase unitTest, string traceFilePath, string labelFileExtension, string message)
        {
            if (unitTest == null)
            {
                throw new Exception("UnitTest can't be null");
            }

            // Trace mode is forced on so labels are always written, then the caller's setting is
            // restored even if writing throws.
            bool useTraceMode = UseTraceMode;

            try
            {
                UseTraceMode = true;

                // Label line format: user id;long time;elapsed ms of the unnamed chrono;test
                // number;message. For example, "42;10:15:03;1250;12;Debut".
                WriteTraceInUnitTestCode(unitTest, unitTest.CurrentUserId.ToString() + ";" + DateTime.Now.ToLongTimeString() + ";" + unitTest.GetEnlapedTime().ToString() + ";" + UILoadTestHelper.TestNumber + ";" + message, true, traceFilePath, labelFileExtension);
            }
            finally
            {
                UseTraceMode = useTraceMode;
            }
        }

        /// <summary>
        /// Writes the label.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        internal static void WriteLabel(UnitTestBase unitTest, string message)
        {
            WriteLabel(unitTest, ClientTraceFilePath, _labelFileExtension, message);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> log is appended.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message, bool append)
        {
            WriteTraceInUnitTestCode(unitTest, message, append, null);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <param name="e">The exception.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message, bool append, Exception e)
        {
            WriteTraceInUnitTestCode(unitTest, message, append, ClientTraceFilePath, TraceFileExtension, e);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test class.</param>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> hhis is appended.</param>
        /// <param name="traceFilePath">The trace file path.</param>
        /// <param name="traceFileExtension">The trace file extension.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message, bool append, string traceFilePath, string traceFileExtension)
        {
            WriteTraceInUnitTestCode(unitTest, message, append, traceFilePath, traceFileExtension, null);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <param name="traceFilePath">The trace file path.</param>
        /// <param name="traceFileExtension">The trace file extension.</param>
        /// <param name="e">The exception.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message, bool append, string traceFilePath, string traceFileExtension, Exception e)
        {
            // Nothing is written for an empty message, a null test, or while trace mode is off;
            // the per-user file name comes from CurrentUserId.
            if (!string.IsNullOrEmpty(message) && unitTest != null && UseTraceMode)
            {
                WriteTraceInProjectCode(message, unitTest.CurrentUserId.ToString(), append, traceFilePath, traceFileExtension, e);
            }
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message)
        {
            WriteTraceInUnitTestCode(unitTest, message, true);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="message">The message.</param>
        /// <param name="e">The exception.</param>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message, Exception e)
        {
            WriteTraceInUnitTestCode(unitTest, message, true, e);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteTraceInClientCode(string message)
        {
            // Client-side traces go to a file named after the AppDomain's friendly name rather
            // than after the user.
            WriteTraceInProjectCode(message, AppDomain.CurrentDomain.FriendlyName, true, ClientTraceFilePath, TraceFileExtension);
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void WriteTraceInClientCode(string message, string fileName)
        {
            WriteTraceInProjectCode(message, fileName, true, ClientTraceFilePath, TraceFileExtension);
        }

        /// <summary>
        /// Stops the chrono in client code.
        /// </summary>
        /// <param name="chronoId">The chrono id.</param>
        public static void StopChronoInClientCode(string chronoId)
        {
            StopChronoInClientCode(chronoId, null);
        }

        /// <summary>
        /// Stops the chrono in client code.
        /// </summary>
        /// <param name="chronoId">The chrono id.</param>
        /// <param name="message">The message.</param>
        public static void StopChronoInClientCode(string chronoId, string message)
        {
            WriteTraceInClientCode(LoadTestHelper.StopChrono(chronoId, message));
        }

        /// <summary>
        /// Stops the chrono in unit test code.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="chronoId">The chrono id.</param>
        public static void StopChronoInUnitTestCode(UnitTestBase unitTest, string chronoId)
        {
            StopChronoInUnitTestCode(unitTest, chronoId, null);
        }

        /// <summary>
        /// Stops the chrono in unit test code.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="chronoId">The chrono id.</param>
        /// <param name="message">The message.</param>
        public static void StopChronoInUnitTestCode(UnitTestBase unitTest, string chronoId, string message)
        {
            WriteTraceInUnitTestCode(unitTest, LoadTestHelper.StopChrono(chronoId, message));
        }

        /// <summary>
        /// Adds the information.
        /// </summary>
        /// <param name="unitTest">The unit test.</param>
        /// <param name="information">The information.</param>
        public static void AddInformation(UnitTestBase unitTest, string information)
        {
            // A null Informations list is replaced before adding, so callers may clear it by
            // setting it to null.
            if (unitTest.Informations == null)
            {
                unitTest.Informations = new List<string>();
            }

            unitTest.Informations.Add(information);
        }

        /// <summary>
        /// Gets the random item.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Renvoit un élement aléatoirement d'une liste passée en parmamètre.
        /// </para>
        /// </remarks>
        /// <typeparam name="TItem">The type of item of the list.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns>
        /// Random element.
        /// </returns>
        public static TItem GetRandomItem<TItem>(List<TItem> items) where TItem : class
        {
            if (items != null && items.Count > 0)
            {
                // A new Random per call is seeded from the clock, so calls close together can
                // return the same index.
                int index = new Random().Next(0, items.Count);

                return items[index];
            }

            // Null for a null or empty list, never an exception.
            return null;
        }

        /// <summary>
        /// Gets the random value of an Enum type passed on parameter.
        /// </summary>
        /// <typeparam name="TEnum">The type of the enum.</typeparam>
        /// <returns></returns>
        public static TEnum GetRandomEnumValue<TEnum>()
        {
            // Names are used rather than values, so enum members that share a value can each be
            // picked.
            String[] strings = Enum.GetNames(typeof(TEnum));

            if (!strings.Any())
            {
                throw new Exception("An Enum must have values");
            }

            string enumValue = GetRandomItem(strings.ToList());

            // GetRandomItem only returns null for an empty list, which is ruled out above, so this
            // fallback never applies in practice.
            if (enumValue == null)
            {
                enumValue = strings[0];
            }

            return (TEnum)Enum.Parse(typeof(TEnum), enumValue);
        }

        /// <summary>
        /// Opens the lookup.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="lookupKind">Kind of the lookup.</param>
        /// <param name="selectionProperty">The selection property.</param>
        /// <param name="selectionPropertySource">The selection property source.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>
        /// Liste des éléments de la lookup
        /// </returns>
        public static IList<TEntity> OpenLookup<TEntity>(string lookupKind, Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, Object selectionPropertySource, Lanlavik.ComponentModel.IObjectProvider provider) 
        {
            Lanlavik.Windows.Controls.LookupHelper lookuphelper = null;

            IList _items = null;
            if (provider != null)
            {
                lookuphelper = Lanlavik.Windows.Controls.LookupHelper.CreateHelper(provider);
            }
            else
            {
                lookuphelper = Lanlavik.Windows.Controls.LookupHelper.CreateHelper();
            }

            lookuphelper.KindId = lookupKind;
            // Multi-selection is set so that the manager exposes the full item list.
            lookuphelper.IsMultiSelection = true;

            Lanlavik.Windows.Lookups.LookupManagerBase manager = ((Lanlavik.Windows.Lookups.Managers.ILookupManagerProvider)lookuphelper).Manager;
            manager.SelectionProperty = selectionProperty;

            // Any lookup manager asking for a selection source always receives the given source
            // object.
            manager.ForceSelectionPropertySourceChooser((lookupManager) => { return selectionPropertySource; });

            _items = manager.Items;

            if (_items != null)
            {
                return _items.Cast<TEntity>().ToList();
            }

            // OpenLookup never returns null: a missing item list gives an empty list, and a wrong
            // TEntity throws InvalidCastException.
            return new List<TEntity>();
        }

        /// <summary>
        /// Gets the random lookup item.
        /// </summary>
        /// <typeparam name="TLookupEntity">The type of the entity.</typeparam>
        /// <param name="lookupKind">Kind of the lookup.</param>
        /// <param name="selectionProperty">The selection property.</param>
        /// <param name="selectionPropertySource">The selection property source.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>
        /// Un élément aléatoirement d'une liste d'éléments de lookup passée en paramètre.
        /// </returns>
        public static TLookupEntity GetRandomLookupItem<TLookupEntity>(string lookupKind, Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, Object selectionPropertySource, Lanlavik.ComponentModel.IObjectProvider provider) where TLookupEntity : class
        {
            ParameterHelper.CheckNullParameter(selectionProperty, "selectionProperty");
            ParameterHelper.CheckNullParameter(selectionPropertySource, "selectionPropertySource");

            TLookupEntity item = null;
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            IList<TLookupEntity> items;

            items = OpenLookup<TLookupEntity>(lookupKind, selectionProperty, selectionPropertySource, provider);

            // With the OpenLookup above this branch never runs; an empty lookup instead returns
            // null through GetRandomItem without failing the assertion.
            if (items == null)
            {
                result.Violations.Add(Lanlavik.Data.BusinessErrorKinds.ApplicationBase, Lanlavik.Data.BusinessViolationLevel.Error, "Erreur d'ouverture de la lookup {0}", lookupKind);
            }
            else
            {
                item = GetRandomItem(items.ToList());
            }

            AssertTest(result.Violations.Errors());

            return item;
        }

        /// <summary>
        /// Gets the random lookup items.
        /// </summary>
        /// <typeparam name="TLookupEntity">The type of the lookup entity.</typeparam>
        /// <param name="lookupKind">Kind of the lookup.</param>
        /// <param name="selectionProperty">The selection property.</param>
        /// <param name="selectionPropertySource">The selection property source.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="itemsCount">The items count.</param>
        /// <returns>
        /// Tous les éléments de la lookup si le nombre de lookups est infrieur au nombre d'elements demandé sinon les avec random.
        /// </returns>
        public static IList<TLookupEntity> GetRandomLookupItems<TLookupEntity>(string lookupKind, Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, Object selectionPropertySource, Lanlavik.ComponentModel.IObjectProvider provider, int itemsCount) where TLookupEntity : class, new()
        {
            ParameterHelper.CheckNullParameter(selectionProperty, "selectionProperty");
            ParameterHelper.CheckNullParameter(selectionPropertySource, "selectionPropertySource");

            IList<TLookupEntity> ret = null;
            TLookupEntity item = null;
            List<TLookupEntity> itemCopies = null;
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            IList<TLookupEntity> items;

            items = OpenLookup<TLookupEntity>(lookupKind, selectionProperty, selectionPropertySource, provider);

            if (items == null)
            {
                result.Violations.Add(Lanlavik.Data.BusinessErrorKinds.ApplicationBase, Lanlavik.Data.BusinessViolationLevel.Error, "Erreur d'ouverture de la lookup {0}", lookupKind);
            }
            else if (items.Count <= itemsCount)
            {
                return items;
            }
            else
            {
                ret = new List<TLookupEntity>();
                itemCopies = items.ToList();
                for (int i = 0; i < itemsCount; i++)
                {
                    // Each pick removes the item from the copy, so the retry only happens if the
                    // list holds duplicate or null entries; a list of only nulls would loop
                    // forever.
                    do
                    {
                        item = GetRandomItem(itemCopies);
                    }
                    while (item == null || ret.Contains(item));

                    if (item != null)
                    {
                        ret.Add(item);
                        itemCopies.Remove(item);
                    }
                }
            }

            AssertTest(result.Violations.Errors());

            return ret;
        }

        /// <summary>
        /// Gets the random lookup id.
        /// </summary>
        /// <typeparam name="TLookupEntity">The type of the entity.</typeparam>
        /// <param name="lookupKind">Kind of the lookup.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="selectionProperty">The selection property.</param>
        /// <param name="selectionPropertySource">The selection property source.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>
        /// l'identifiant du lookup.
        /// </returns>
        public static TType GetRandomLookupId<TType, TLookupEntity>(string lookupKind, Func<TLookupEntity, TType> selector, Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, Object selectionPropertySource, Lanlavik.ComponentModel.IObjectProvider provider) where TType : struct where TLookupEntity : class
        {
            TLookupEntity lookup = GetRandomLookupItem<TLookupEntity>(lookupKind, selectionProperty, selectionPropertySource, provider);

            if (lookup != null)
            {
                return selector(lookup);
            }

            // No lookup entry gives default(TType), for example 0 for an int id, which cannot be
            // told apart from a real id of 0.
            return default(TType);
        }

        /// <summary>
        /// Asserts the test.
        /// </summary>
        /// <param name="errors">The errors.</param>
        public static void AssertTest(Lanlavik.Data.Internal.BusinessViolationCollectionBase errors)
        {
            if (errors != null)
            {
                String errorMessage = string.Empty;

                foreach (var error in errors)
                {
                    if (error.Arguments != null)
                    {
                        errorMessage += String.Format(CultureInfo.CurrentCulture, error.Message, error.Arguments) + "\n";
                    }
                    else
                    {
                        errorMessage += error.Message + "\n";
                    }
                }
                // The assertion fails with every message joined by newlines. Messages with
                // arguments are formatted as composite format strings, so a stray brace in a
                // message throws FormatException.
                Assert.AreEqual(0, errors.Count, errorMessage);
            }
        }

        /// <summary>
        /// Analyzes the errors.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="view">The view.</param>
        public static void AnalyzeErrors<TEntity>(Lanlavik.Windows.Data.Internal.ViewBase<TEntity> view) where TEntity : class
        {
            ParameterHelper.CheckNullParameter(view, "view");

            AssertTest(GetViewErrors<TEntity>(view));
        }

        private static Lanlavik.Data.Internal.BusinessViolationCollectionBase GetViewErrors<TEntity>(Lanlavik.Windows.Data.Internal.ViewBase<TEntity> view) where TEntity : class
        {
            ParameterHelper.CheckNullParameter(view, "view");

            // Only Error-level violations are gathered, from the view and from each property's
            // violation collection.
            Lanlavik.Data.Internal.BusinessViolationCollectionBase ret = GetErrors(view.Violations);

            foreach (var viewError in view.PropertiesViolations)
            {
                foreach (var err in GetErrors(viewError.Value?.Violations))
                {
                    ret.Add(err);
                }
            }

            return ret; 
        }

        private static Lanlavik.Data.Internal.BusinessViolationCollectionBase GetErrors(Lanlavik.Data.Internal.BusinessViolationCollectionBase violations)
        {
            Lanlavik.Data.Internal.BusinessViolationCollectionBase ret = new Lanlavik.Data.Internal.BusinessViolationCollectionBase();

            if (violations != null)
            {
                foreach (var viol in violations)
                {
                    if (viol.Level == Lanlavik.Data.BusinessViolationLevel.Error)
                    {
                        ret.Add(viol);
                    }
                }
            }

            return ret;
        }
    }
}
