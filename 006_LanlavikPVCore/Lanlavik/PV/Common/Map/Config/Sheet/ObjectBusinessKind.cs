using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Business kind of the objects of a map sheet, with the kind of map object it draws.</summary>
    public class ObjectBusinessKind
    {
        public System.Guid Id { get; set; }

        public ObjectKind ObjectKind { get; set; }
    }
}
