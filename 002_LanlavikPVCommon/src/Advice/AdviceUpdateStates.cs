namespace Lanlavik.PV.Common.Advice
{
    /// <summary>Update state the advices are filtered on (PV.Advice.IsUpdated).</summary>
    public enum AdviceUpdateStates
    {
        None = 0,
        NotUpdated = 1,
        Updated = 2
    }
}
