namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>The concept a "copy to" creates (CopyToSettings.DestinationConceptId): none, or plots (the concept the copy
    /// offers to the users who may create plots).</summary>
    public enum CopyToConcept
    {
        None = 0,
        Plot = 1
    }
}
