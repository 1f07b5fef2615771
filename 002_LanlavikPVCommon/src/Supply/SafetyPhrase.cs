namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A safety phrase (precautionary statement) of the referential (PV.SafetyPhrase).</summary>
    public class SafetyPhrase
    {
        public System.Guid Id { get; set; }

        public string Code { get; set; }

        public string Phrase { get; set; }

        public int Version { get; set; }
    }
}
