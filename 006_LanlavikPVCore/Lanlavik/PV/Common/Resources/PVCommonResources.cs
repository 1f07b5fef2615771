using Lanlavik;

namespace Lanlavik.PV.Common.Resources
{
    /// <summary>
    /// The common texts of the PV, looked up by key. The texts are the application's resources; this
    /// accessor hands the lookup on to them (a key with no text comes back as the key).
    /// </summary>
    public class PVCommonResources
    {
        public static PVCommonResources Instance { get; } = new PVCommonResources();

        public string GetString(string key) => ApplicationResources.Instance.GetString(key);

        public string GetString(string key, params object[] args) => ApplicationResources.Instance.GetString(key, args);
    }
}
