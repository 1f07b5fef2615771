// Stand-in for the .NET Framework class System.ServiceModel.ServiceBehaviorAttribute (WCF server side, served by no
// package for .NET; ConcurrencyMode is the System.ServiceModel.Primitives package's): how the host runs a service
// class: its instances (per session, per call or one), the calls it lets in at once, the addresses it answers.
namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        /// <summary>How many calls an instance takes at once (Single: one).</summary>
        public ConcurrencyMode ConcurrencyMode { get; set; } = ConcurrencyMode.Single;

        /// <summary>When the host makes a new instance of the service.</summary>
        public InstanceContextMode InstanceContextMode { get; set; } = InstanceContextMode.PerSession;

        /// <summary>Which addresses of a message the service answers.</summary>
        public AddressFilterMode AddressFilterMode { get; set; } = AddressFilterMode.Exact;

        /// <summary>The calls run on the synchronization context of the host's start.</summary>
        public bool UseSynchronizationContext { get; set; } = true;

        /// <summary>The instance is released when the transaction of a call completes.</summary>
        public bool ReleaseServiceInstanceOnTransactionComplete { get; set; } = true;
    }

    /// <summary>Stand-in for System.ServiceModel.InstanceContextMode: an instance per session, per call, or one for all.</summary>
    public enum InstanceContextMode
    {
        PerSession = 0,
        PerCall = 1,
        Single = 2
    }

    /// <summary>Stand-in for System.ServiceModel.AddressFilterMode: the address of a message matched exactly, by prefix, or any.</summary>
    public enum AddressFilterMode
    {
        Exact = 0,
        Prefix = 1,
        Any = 2
    }
}
