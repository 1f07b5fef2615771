/*
 * Carries per-call service settings plus a few process-wide ones. Current keeps one instance per
 * incoming operation in that operation's message properties. The mobility mode and runtime
 * environment are static, so every call shares them.
 */
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common
{
    public class ServiceContextPV
    {
        private ServiceCallerKind _callerKind;

        #region Constructor

        public ServiceContextPV()
        {
        }

        #endregion

        #region Properties
        public ServiceCallerKind CallerKind
        {
            get { return _callerKind; }
            set { _callerKind = value; }
        }

        /// <summary> Indicates if the organism is mobility</summary>
        public static OrganismMobilityMode CurrentOrganismMobilityMode
        {
            get { return _currentOrganismMobilityMode; }
            set { _currentOrganismMobilityMode = value; }
        }

        public static ServiceContextPV Current
        {
            get
            {
                if (ExtendedOperationContext.Current != null)
                {
                    // The first read in an operation stores a new instance with CallerKind Mobile
                    // under the fixed key, and later reads in the same operation get that same
                    // instance. Outside an operation, Current is null.
                    if (!ExtendedOperationContext.Current.IncomingMessageProperties.ContainsKey(_serviceContextPVId))
                    {
                        ExtendedOperationContext.Current.IncomingMessageProperties.Add(_serviceContextPVId, new ServiceContextPV { CallerKind = ServiceCallerKind.Mobile });

                    }
                    return ExtendedOperationContext.Current.IncomingMessageProperties[_serviceContextPVId] as ServiceContextPV;
                }
                return null;
            }
        }

        public static bool IsProdEnvironment
        {
            get
            {
                // This is an exact, case-sensitive match, so a null or unset RuntimeEnvironment
                // gives false.
                return RuntimeEnvironment == "PROD";
            }
        }

        public static string RuntimeEnvironment { get; set; }
        #endregion

        #region Fields
        private static string _serviceContextPVId = "ServiceContextPV";
        private static OrganismMobilityMode _currentOrganismMobilityMode = OrganismMobilityMode.None;
        #endregion
    }
}
