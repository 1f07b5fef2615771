// Stand-in for the client of the eLMID web service (Lanlavik.PV.Engine.eLMID.ElmidAPIClient), which gives the drawings
// (GSK files) of a user's plots: an outside service, not reachable from here. Its sign-in refuses, so no drawing is given.
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.eLMID
{
    public class ElmidAPIClient
    {
        /// <summary>The login the client signs in with.</summary>
        public string Login { get; private set; }

        /// <summary>Whether only the drawings changed since the last download are asked.</summary>
        public bool IsDifferential { get; private set; }

        /// <summary>Sets the user the client signs in as (the version of the application is told to the service).</summary>
        public void Configure(string login, string password, string applicationVersion, bool isDifferential)
        {
            Login = login;
            IsDifferential = isDifferential;
        }

        /// <summary>Signs the user in; false when the service refuses.</summary>
        public bool Authenticate()
        {
            return false;
        }

        /// <summary>Downloads the user's drawings in that system into the folder; the files written (none without a
        /// sign-in).</summary>
        public List<string> DownloadDrawings(string srsId, string folder)
        {
            return new List<string>();
        }
    }
}
