namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Errors of the specification diagnosis web service (part 010, Diagnosis/Specification).</summary>
        public static class SpecificationDiagnosis
        {
            /// <summary>The service did not answer, or answered with an error.</summary>
            public const int APIHasError = 31001;

            /// <summary>The service refused the login.</summary>
            public const int WrongLogin = 31002;

            /// <summary>The service refused the password.</summary>
            public const int WrongPassword = 31003;

            /// <summary>The diagnosis found specification errors on the checked actions or plots.</summary>
            public const int DiagnosisError = 31004;
        }
    }
}
