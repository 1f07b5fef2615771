namespace Lanlavik.PV.Common
{
    /// <summary>Kind of the organism's client a farm group is (PV.FarmGroup.OrganismClientKindId).</summary>
    public enum OrganismClientKind
    {
        Undefined = 0,
        /// <summary>A client of the AMP organism, with a customer id (1, as the platform queries select them).</summary>
        AMP = 1
    }
}
