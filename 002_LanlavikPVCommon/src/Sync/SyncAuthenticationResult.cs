using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>What the server's authentication of a synchronising client gives: the user (none when the password is
    /// refused) and the data set of its domain.</summary>
    public class SyncAuthenticationResult
    {
        public User User { get; set; }

        public string DataSetLabel { get; set; }
    }
}
