// Stand-in for the client of the Farmtrack web service (Lanlavik.PV.Core.Farmtrack.FarmtrackHelper, with the login it
// gives): an outside service, not reachable from here. Its sign-in refuses (no token holds, no login is given) and no
// data is downloaded.
using Lanlavik.PV.Common.Farmtrack;

namespace Lanlavik.PV.Core.Farmtrack
{
    public class FarmtrackHelper
    {
        /// <summary>Whether the user canceled the download.</summary>
        public bool Cancel { get; set; }

        /// <summary>Whether the token still opens a session at the service; never here (the sign-in is refused).</summary>
        public static bool CheckToken(string token)
        {
            return false;
        }

        /// <summary>The login of the token at the service (its user); none here (the sign-in is refused).</summary>
        public static FarmtrackLogin LoadTokenLogin(string token)
        {
            return null;
        }

        /// <summary>Downloads the data of the import's parameters into a file; gives its path, none here (the service
        /// is not reachable).</summary>
        public string DownloadData(FarmtrackImportParam parameters)
        {
            return null;
        }
    }

    /// <summary>A login at the Farmtrack service: its user.</summary>
    public class FarmtrackLogin
    {
        public FarmtrackLoginUser User { get; set; }
    }

    /// <summary>A user of the Farmtrack service: the resource (the tracker account) the data are read from.</summary>
    public class FarmtrackLoginUser
    {
        public int? ResourceId { get; set; }
    }
}
