namespace Lanlavik.Data
{
    /// <summary>Error kinds of the jobs on the map objects and guidances.</summary>
    public static partial class BusinessErrorKindsPV
    {
        public static partial class Sync
        {
            /// <summary>An entity sent cannot be synchronised on this site (the label position of a sheet whose settings it lacks).</summary>
            public const int ImpossibleSynchronization = 6003;

            /// <summary>Conflicts of the synchronisation of guidances.</summary>
            public static class GuidanceRef
            {
                /// <summary>The harvest year a free guidance refers to was deleted.</summary>
                public const int HarvestYearDeleted = 6701;
            }
        }
    }
}
