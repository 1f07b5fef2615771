namespace Lanlavik.PV.Common.Model
{
    /// <summary>A situation (PV_System.Situation) as the queries name its columns.</summary>
    public class Situation
    {
        public System.Guid Id { get; set; }
    }
}
