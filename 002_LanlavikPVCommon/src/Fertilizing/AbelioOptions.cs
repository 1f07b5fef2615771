namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Option of the Abelio advice tool chosen on a fertilizing plot (OADDescription.OADAbelioOption).</summary>
    public enum AbelioOptions
    {
        Unspecified = 0,
        Abelio = 1,
        Expertise = 2,
        SupplyPlanning = 3
    }
}
