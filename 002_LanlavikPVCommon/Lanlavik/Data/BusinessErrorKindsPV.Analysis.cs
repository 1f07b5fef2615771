namespace Lanlavik.Data
{
    /// <summary>Error kinds of the synchronisation of the analyses (numbers chosen past the action ones).</summary>
    public static partial class BusinessErrorKindsPV
    {
        public static partial class Sync
        {
            /// <summary>Conflicts met by the synchronisation of soil analyses.</summary>
            public static class SoilAnalysisRef
            {
                /// <summary>The analysis names a laboratory deleted on the other side.</summary>
                public const int DeletedLaboratory = 7301;

                /// <summary>The analysis's number is taken by another analysis of its laboratory.</summary>
                public const int DeletedExistingSoilAnalysisCode = 7302;
            }
        }
    }
}
