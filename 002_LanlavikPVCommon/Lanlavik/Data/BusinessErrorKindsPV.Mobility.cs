namespace Lanlavik.Data
{
    /// <summary>Error kinds of the device (mobility) synchronisations.</summary>
    public static partial class BusinessErrorKindsPV
    {
        public static partial class Sync
        {
            /// <summary>The device synchronisation was stopped on request (its task asked to stop); number chosen.</summary>
            public const int VoluntaryInterruptedSynchronization = 6002;
        }
    }
}
