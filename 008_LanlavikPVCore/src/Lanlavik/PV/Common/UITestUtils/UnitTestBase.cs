using System;
using System.Collections.Generic;
using System.Diagnostics;

using Lanlavik.Diagnostics;
using System.Windows.Forms;

namespace Lanlavik.PV.Common.UITestUtils
{
    /// <summary>
    /// Représentation d'un test de charge.
    /// </summary>
    public abstract class UnitTestBase
    {
        #region Constructeur

        public UnitTestBase()
            : base()
        {
            // Building any test enables think time only for the constructing thread, because the
            // flag is thread-static.
            UILoadTestHelper.UseThinkTime = true;
        }
        #endregion

        #region Propriétes

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public Dictionary<string, String> Parameters { get; set; }

        /// <summary>
        /// Informations du test unitaire.
        /// </summary>
        public List<string> Informations
        {
            get { return _informations; }
            set { _informations = value; }
        }

        #endregion

        #region Attributs privés
        /// <summary>
        /// Chrono du test unitaire.
        /// </summary>
        private System.Diagnostics.Stopwatch _chrono;
        private ServiceDiagnosticsHelper _serviceDiagnosticsHelper;
        private Dictionary<string, Chrono> _chronos = new Dictionary<string, Chrono>();
        private List<string> _informations = new List<string>();

        /// <summary>
        /// Gets the service diagnostics support.
        /// </summary>
        /// <value>The service diagnostics support.</value>
        protected ServiceDiagnosticsHelper ServiceDiagnosticsHelper
        {
            get
            {
                if (_serviceDiagnosticsHelper == null)
                {
                    // The log file and line prefix use CurrentUserId when first created, so if the
                    // user is not yet logged in the helper stays bound to id 0 for this instance.
                    _serviceDiagnosticsHelper = new ServiceDiagnosticsHelper(UILoadTestHelper.ClientTraceFilePath + this.CurrentUserId.ToString() + UILoadTestHelper.ServiceLogExtension, this.CurrentUserId.ToString() + ";" + UILoadTestHelper.TestNumber, false);
                }
                return _serviceDiagnosticsHelper;
            }
        }

        #endregion

        #region Propriétés
        /// <summary>
        /// Chrono du test unitaire.
        /// </summary>
        protected System.Diagnostics.Stopwatch Chrono
        {
            get
            {
                if (_chrono == null)
                {
                    _chrono = new System.Diagnostics.Stopwatch();
                }

                return _chrono;
            }
        }

        /// <summary>
        /// Identifiant du testeur en cours.
        /// </summary>
        public int CurrentUserId
        {
            // Returns 0 when no user is authenticated; every access makes a rule call to look up
            // the id from the login.
            get
            {
                int id = 0;

                if (Lanlavik.Progiciel.ServiceModel.ClientContext.Current.AuthenticatedUser != null)
                {
                    id = new Lanlavik.PV.Common.CommonRule().GetUserIdByLogin(Lanlavik.Progiciel.ServiceModel.ClientContext.Current.AuthenticatedUser.Login);
                }

                return id;
            }
        }
        #endregion

        #region Méthodes internes

        internal void ApplyThinkTime(Int32 thinkTime)
        {
            UILoadTestHelper.ApplyThinkTime(thinkTime);
        }
        #endregion

        #region Méthodes abstraites and virtuals

        /// <summary>
        /// Specializes the parameters.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="classType">Type of the class.</param>
        /// <returns></returns>
        public virtual string SpecializeParameters(string methodName, string className, Type classType)
        {
            return "";
        }
        #endregion

        #region Methodes internes

        internal void StartServiceCallLog()
        {
            ServiceDiagnosticsHelper.ActivateDiagnostics();
        }

        internal void StopServiceCallLog()
        {
            ServiceDiagnosticsHelper.DesactivateDiagnostics();
        }

        #endregion

        #region Methodes publics

        /// <summary>
        /// Starts the chrono.
        /// </summary>
        public void StartChrono()
        {
            StartChrono(string.Empty);
        }

        /// <summary>
        /// Starts the chrono.
        /// </summary>
        /// <param name="chronoId">The chrono id.</param>
        public void StartChrono(string chronoId)
        {
            // Starting an id that is already running keeps the first start time. The unnamed id
            // (empty string) is the one read by GetEnlapedTime for labels.
            Chrono chrono = null;

            _chronos.TryGetValue(chronoId, out chrono);

            if (chrono == null)
            {
                chrono = new CommonRule().StartChrono(chronoId);

                _chronos.Add(chronoId, chrono);
            }
        }

        /// <summary>
        /// Stops the chrono.
        /// </summary>
        /// <returns></returns>
        public string StopChrono()
        {
            return StopChrono(string.Empty);
        }

        /// <summary>
        /// Stops the chrono.
        /// </summary>
        /// <param name="chronoId">The chrono id.</param>
        /// <returns></returns>
        public string StopChrono(string chronoId)
        {
            Chrono chrono = null;
            _chronos.TryGetValue(chronoId, out chrono);

            String ret = null;

            if (chrono != null)
            {
                // Stopping does not remove the entry, so a later StartChrono with the same id
                // reuses the stopped chrono instead of creating a new one.
                ret = new Lanlavik.PV.Common.CommonRule().StopChrono(chrono);
            }
            else
            {
                ret = "Chrono [" + chronoId + "] non lancé";
            }
            return ret;
        }

        /// <summary>
        /// Removes the chrono.
        /// </summary>
        /// <param name="chronoId">The chrono id.</param>
        public void RemoveChrono(string chronoId)
        {
            Chrono chrono = null;

            _chronos.TryGetValue(chronoId, out chrono);

            if (chrono != null)
            {
                _chronos.Remove(chronoId);
            }
        }

        /// <summary>
        /// TestInitialize : first method that is executed in the tasklist when there is a Test.
        /// </summary>
        public virtual void TestInitialize()
        {
        }

        /// <summary>
        /// TestCleanup : last method executed in the tasklist when there is a Test.
        /// </summary>
        public virtual void TestCleanup()
        {
        }

        /// <summary>
        /// Writes the message in this test's trace (UILoadTestHelper.WriteTraceInUnitTestCode).
        /// </summary>
        public void WriteTraceInUnitTestCode(string message)
        {
            UILoadTestHelper.WriteTraceInUnitTestCode(this, message);
        }

        /// <summary>
        /// Writes the message in the test's trace (UILoadTestHelper.WriteTraceInUnitTestCode).
        /// </summary>
        public static void WriteTraceInUnitTestCode(UnitTestBase unitTest, string message)
        {
            UILoadTestHelper.WriteTraceInUnitTestCode(unitTest, message);
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Gets the EnlapedTime on
        /// </summary>
        /// <returns></returns>
        internal long GetEnlapedTime()
        {
            Chrono chrono = null;

            _chronos.TryGetValue(string.Empty, out chrono);

            if (chrono != null)
                return chrono.MilliSeconds;

            return 0;
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public string GetParameter(string parameterName)
        {
            string parameter = null;

            // Throws NullReferenceException while Parameters is unset; a missing key returns null.
            if (Parameters.ContainsKey(parameterName))
            {
                parameter = Parameters[parameterName];
            }

            return parameter;
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <typeparam name="TType">The type of parameter.</typeparam>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public TType GetParameter<TType>(string parameterName) where TType : struct
        {
            string parameter = GetParameter(parameterName);
            TType retVal;

            if (parameter != null)
            {
                retVal = new Lanlavik.PV.Common.CommonRule().ConvertStringTo<TType>(parameter);
            }
            else
            {
                // A missing parameter gives default(TType), so 0 is returned when not set.
                retVal = default(TType);
            }

            return retVal;
        }

        #endregion
    }
}
