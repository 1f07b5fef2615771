namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The domain aspect of a grassing kind (PV.GrassingKind_Aspect).</summary>
    public class GrassingKind_Aspect
    {
        public System.Guid? GrassingKindId { get; set; }
    }
}
