namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A field as the mobile synchronisation JSON carries it.</summary>
    public class JsonField
    {
        public string Id { get; set; }

        public string IdCropKind { get; set; }

        public string MainFieldId { get; set; }
    }
}
