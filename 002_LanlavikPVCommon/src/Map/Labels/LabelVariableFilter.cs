namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>Filter of the label variables: those of a kind of sheet.</summary>
    public class LabelVariableFilter
    {
        public SheetBusinessKindKind? SheetBusinessKindKind { get; set; }
    }
}
