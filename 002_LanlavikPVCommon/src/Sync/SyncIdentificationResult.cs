using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>What the server's identification of a synchronising client gives: the user and the data set of its domain.</summary>
    public class SyncIdentificationResult
    {
        public User User { get; set; }

        public string DataSetLabel { get; set; }
    }
}
