using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>An action status with its label and the resource of its image.</summary>
    public class LookupActionStatus
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceId { get; set; }
    }
}
