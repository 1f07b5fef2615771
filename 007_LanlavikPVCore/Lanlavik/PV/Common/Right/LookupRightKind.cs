using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A kind of right offered by the right kind lookup: its number, its kind and its shown name.</summary>
    public class LookupRightKind
    {
        public int Id { get; set; }

        public RightKind RightKind { get; set; }

        public string Name { get; set; }
    }
}
