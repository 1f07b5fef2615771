namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>A botanical species a characteristic applies to.</summary>
    public class BotaSpe
    {
        public int Id { get; set; }
    }
}
