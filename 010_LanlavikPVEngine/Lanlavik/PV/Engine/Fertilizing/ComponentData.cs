namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>Components of a fertilizer data set, named as the columns of PV.FertilizerDataSet that hold the content
    /// of each element (the engine writes the name into its SQL).</summary>
    public enum ComponentData
    {
        N,
        P,
        K,
        Na,
        Mg,
        Ca,
    }
}
