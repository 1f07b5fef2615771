namespace Lanlavik.Data
{
    /// <summary>
    /// Error kinds of this product's business violations, grouped by what they are about. The code
    /// names it in the framework's Lanlavik.Data namespace, beside the framework's own error kinds.
    /// </summary>
    public static class BusinessErrorKindsPV
    {
        /// <summary>Violations on the value of a field.</summary>
        public static class FieldRef
        {
            /// <summary>A required field is empty or too long.</summary>
            public const int Required = 20001;

            /// <summary>A field does not have the expected format.</summary>
            public const int InputFormat = 20002;
        }
    }
}
