namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>What the upgrade reads of the database it runs on and of the current user.</summary>
    public class UpgradeParams
    {
        public string DataSource { get; set; }

        public string DatabaseName { get; set; }

        public string DatabaseVersion { get; set; }

        public string DomainName { get; set; }

        public bool IsAdmin { get; set; }
    }
}
