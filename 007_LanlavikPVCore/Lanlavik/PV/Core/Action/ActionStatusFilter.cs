namespace Lanlavik.PV.Core.Action
{
    /// <summary>Filter of the action statuses (the status synchronisation loads them all at its level).</summary>
    public class ActionStatusFilter : global::Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
