namespace Lanlavik.PV.Common
{
    /// <summary>What the title bar shows of the connected domain.</summary>
    public class ApplicationInformation
    {
        public int DomainCount { get; set; }

        public string CurrentDomainName { get; set; }

        public string FarmGroupName { get; set; }
    }
}
