// Stand-in for the maker's framework enum Lanlavik.IC.Core.Web.WebResponseErrors: how a map service request ended.
namespace Lanlavik.IC.Core.Web
{
    public enum WebResponseErrors
    {
        /// <summary>The service answered.</summary>
        None = 0,
        /// <summary>The service answered that it has nothing there.</summary>
        NotFound = 1,
        /// <summary>The service could not be reached (no address, network, time-out, server error).</summary>
        Unreachable = 2,
        /// <summary>The service answered something that could not be read.</summary>
        InvalidAnswer = 3,
        /// <summary>The service did not answer in time.</summary>
        Timeout = 4,
        /// <summary>The service answered (the name of <see cref="None"/> the callers test).</summary>
        Ok = None,
        /// <summary>The service answered (the name of <see cref="None"/> the callers test).</summary>
        Success = None
    }
}
