namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    /// <summary>What a merge of farm groups takes in: all the farms of the groups, or the thirds of a company (the
    /// external thirds load stops its recursion through the companies there).</summary>
    public enum MergeLevel
    {
        AllFarms = 0,
        ForCompany = 1
    }
}
