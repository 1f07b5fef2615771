// Stand-in for the maker's framework enum Lanlavik.Windows.Data.AggregateBusinessResultMode: how a module gathers the business
// results of its work (UIModuleBase.BeginAggregateBusinessResult).
namespace Lanlavik.Windows.Data
{
    public enum AggregateBusinessResultMode
    {
        /// <summary>No gathering begun.</summary>
        None = 0,

        /// <summary>Each result is shown as soon as it is thrown.</summary>
        NotifyImmediatly = 1
    }
}
