/*
 * Numeric codes of the phyto-diagnosis warnings, consecutive from 34001 to 34013. There is one
 * code per checked rule, such as authorized supply, doses, mixture, application counts and
 * active-substance limits.
 */
namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Warnings of the phyto diagnoses (part 010, Diagnosis/Phyto).</summary>
        public static class PhytoDiagnosis
        {
            public const int SupplyAuthorized = 34001;

            public const int ApprovalDose = 34002;

            public const int MinimalDose = 34003;

            public const int Mixture = 34004;

            public const int ApplicationMaxNumber = 34005;

            public const int ApplicationMaxNumberActiveSubstances = 34006;

            public const int AccumulatedActiveSubstances = 34007;

            public const int ActiveSubstancesRestriction = 34008;

            public const int DAR = 34009;

            public const int ReentryDelay = 34010;

            public const int SplitPhytoUse = 34011;

            public const int ZNT = 34012;

            /// <summary>
            /// ZNT_G has its own code, separate from ZNT's 34012.
            /// </summary>
            public const int ZNT_G = 34013;
        }
    }
}
