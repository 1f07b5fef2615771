// Stand-in for the client of the Karnott web service (Lanlavik.PV.Core.Karnott.KarnottWebHelper and
// KarnottDataExchangeException): an outside service, not reachable from here. Its sign-in refuses: no token is given.
using System;
using Lanlavik.PV.Common.Karnott;

namespace Lanlavik.PV.Core.Karnott
{
    public static class KarnottWebHelper
    {
        /// <summary>Signs the user in at the Karnott service the settings name; gives the token of the session.</summary>
        /// <exception cref="KarnottDataExchangeException">The sign-in is refused.</exception>
        public static string Authenticate(string login, string password, KarnottSettings settings)
        {
            throw new KarnottDataExchangeException("The Karnott service refused the sign-in: it is not reachable from here.");
        }
    }

    /// <summary>An exchange with the Karnott service failed.</summary>
    public class KarnottDataExchangeException : Exception
    {
        public KarnottDataExchangeException(string message) : base(message)
        {
        }
    }
}
