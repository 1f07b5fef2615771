namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Whether a Farmstar plot has an associated crop (the ids of PV_System.FarmstarCropAssociated; 0 when none is chosen).</summary>
    public enum FarmstarCropAssociated
    {
        No = 1
    }
}
