using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>An efficiency of the referential (PV_System.Efficiency) with its label.</summary>
    public class LookupEfficiency
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
