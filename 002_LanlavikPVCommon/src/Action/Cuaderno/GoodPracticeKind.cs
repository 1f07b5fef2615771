namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>Kind of a good practice: those of phyto treatments (Good) and those of fertilizing and irrigation (Wrong).</summary>
    public enum GoodPracticeKind
    {
        None = 0,
        Good,
        Wrong,
        GoodPracticeKindFertilizing = 3,
        GoodPracticeKindIrrigation = 4
    }
}
