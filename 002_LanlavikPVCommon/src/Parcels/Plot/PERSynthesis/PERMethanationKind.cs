namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The kind of a biogas plant input of the farm (its OFAG methanation kind id).</summary>
    public enum PERMethanationKind
    {
        Liquid = 1,
        Solid = 2,
        Liquid02 = 3,
        Solid02 = 4,
        VegetableWaste = 5
    }
}
