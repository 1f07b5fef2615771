using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The right kind lookup's filter: the level of the entity edited, which decides the kinds offered.</summary>
    public class LookupRightKindFilter
    {
        public RightKind RightKind { get; set; }
    }
}
