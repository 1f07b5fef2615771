namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>
        /// Errors of reading or writing files (a document of an action sent to the platform); they run from 40001,
        /// past the Mileos API's thousand.
        /// </summary>
        public static class IO
        {
            /// <summary>A file could not be written (sent).</summary>
            public const int WriteError = 40001;
        }
    }
}
