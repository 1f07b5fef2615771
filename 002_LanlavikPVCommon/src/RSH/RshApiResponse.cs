namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The answer of an RSH API to a corrected-remains request (IRshApiClient); no implementation of that client is in
    /// the first commit, so nothing reads it.</summary>
    public class RshApiResponse
    {
    }
}
