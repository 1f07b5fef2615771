namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A ferti advice as the mobile synchronisation JSON carries it.</summary>
    public class JsonFertiAdvice
    {
        public string Id { get; set; }
    }
}
