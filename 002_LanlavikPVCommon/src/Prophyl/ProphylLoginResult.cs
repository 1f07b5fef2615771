namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>The answer of the Prophyl sign-in: the token, or the error code (ProphylAPI) and its message.</summary>
    public class ProphylLoginResult
    {
        public string Token { get; set; }

        /// <summary>Null when the sign-in succeeded.</summary>
        public int? Error { get; set; }

        public string Message { get; set; }
    }
}
