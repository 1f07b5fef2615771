using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// Base of the views of the lookup filters whose items are keyed by <typeparamref name="TKey"/>: the filter's own
    /// properties (level, keys, typed text, kinds of data) are read and written through the view.
    /// </summary>
    /// <typeparam name="TFilter">The lookup's filter.</typeparam>
    /// <typeparam name="TKey">The key of the lookup's items.</typeparam>
    public class LookupFilterBaseView<TFilter, TKey> : EntityViewBase<TFilter>
        where TFilter : LookupFilterBase<TKey>
    {
        /// <summary>Definition of the <see cref="DataKinds"/> property.</summary>
        public static readonly EntityValueProperty<TFilter, LookupFilterBaseView<TFilter, TKey>, DataKinds> DataKindsProperty = new EntityValueProperty<TFilter, LookupFilterBaseView<TFilter, TKey>, DataKinds>("DataKinds");

        /// <summary>The kinds of data (referential, user...) the lookup offers.</summary>
        public DataKinds DataKinds
        {
            get { return GetValue(DataKindsProperty); }
            set { SetValue(DataKindsProperty, value); }
        }
    }
}
