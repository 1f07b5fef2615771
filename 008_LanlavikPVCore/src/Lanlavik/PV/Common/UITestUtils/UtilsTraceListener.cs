using System.Diagnostics;
using System.Security.Permissions;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Common.UITestUtils
{
    /// <summary>
    /// Classe permettant de traiter les traces Lanlavik et écrire dans le fichier de log
    /// </summary>
	public class UtilsTraceListener : TraceListener
	{
        /// <summary>
        /// TestUnitaire
        /// </summary>
		private static UnitTestBase _unitTestBase;

		#region Construction

        /// <summary>
        /// Constructeur par défaut de la classe
        /// </summary>
		private UtilsTraceListener()
        {
        }

		private static UtilsTraceListener _instance;

		/// <summary>
		/// Reading Instance turns tracing on as a side effect, so it never returns null.
		/// </summary>
		public static UtilsTraceListener Instance
		{
			get
			{
				Active = true;
				return _instance;
			}
		}

		public static bool Active
		{
			get
			{
				return (_instance != null);
			}

			set
			{
				// Only changes of state act, so repeated activation never registers a second
				// listener with Trace.Listeners.
				if (value != Active)
				{
					if (value == true)
					{
                        _instance = new UtilsTraceListener();

						System.Diagnostics.Trace.Listeners.Add(_instance);

                        Lanlavik.Data.Internal.TraceData.IsActive = true;
                        Lanlavik.Data.Internal.TraceData.Options |= TraceDataOptions.TraceProcessName;

                    }
					else
					{
                        Lanlavik.Data.Internal.TraceData.IsActive = false;

						System.Diagnostics.Trace.Listeners.Remove(_instance);
						_instance = null;
					}
				}
			}
		}

        /// <summary>
        /// Récupérer le test unitaire en cours.
        /// </summary>
        /// <param name="unitTestBase">Test unitaire</param>
        public static void Start(UnitTestBase unitTestBase)
        {
            // The test is held in a static field, so the last Start wins for every thread that
            // traces.
            _unitTestBase = unitTestBase;

            Active = true;
        }

        /// <summary>
        /// Stopper le "debug".
        /// </summary>
        public static void Stop()
        {
            Active = false;
        }

		#endregion

		public override void Write(string message) 
		{
			// With no test started, _unitTestBase is null and messages are dropped silently.
			UILoadTestHelper.WriteTraceInUnitTestCode(_unitTestBase, message);
		}

		public override void WriteLine(string message) 
		{
            UILoadTestHelper.WriteTraceInUnitTestCode(_unitTestBase, message);
		}
	}
}
