namespace Lanlavik.PV.Common.Map
{
    /// <summary>Key of a lookup object kind: one object kind appears once per sheet business kind it is linked to.</summary>
    public class LookupObjectKindKey
    {
        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public override bool Equals(object obj)
        {
            return obj is LookupObjectKindKey other && other.SheetBusinessKindKind == SheetBusinessKindKind && other.ObjectKind == ObjectKind;
        }

        public override int GetHashCode()
        {
            return ((int)SheetBusinessKindKind * 397) ^ (int)ObjectKind;
        }
    }
}
