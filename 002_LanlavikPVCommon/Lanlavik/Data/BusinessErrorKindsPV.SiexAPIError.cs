namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Errors of the SIEX web services (part 003, SIEX).</summary>
        public static class SiexAPIError
        {
            /// <summary>The service did not answer, refused the authentication or answered with an error.</summary>
            public const int SIEXAPIHasError = 32001;
        }
    }
}
