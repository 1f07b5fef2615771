namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// Base of the views of the filters of the lookups that offer referential items besides the user's own ones.
    /// </summary>
    /// <typeparam name="TFilter">The lookup's filter.</typeparam>
    /// <typeparam name="TKey">The key of the lookup's items.</typeparam>
    public class LookupReferentialFilterBaseView<TFilter, TKey> : LookupFilterBaseView<TFilter, TKey>
        where TFilter : LookupFilterBase<TKey>
    {
    }
}
