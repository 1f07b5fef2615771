namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A supply as the mobile synchronisation JSON carries it.</summary>
    public class JsonSupply
    {
        public string Id { get; set; }

        public string SyncStatus { get; set; }

        public string Code { get; set; }

        public string FamilyId { get; set; }

        public bool IsVisible { get; set; }

        public string Name { get; set; }

        public string UnitId { get; set; }
    }
}
