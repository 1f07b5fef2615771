// Stand-in for the maker's framework class Lanlavik.Windows.Data.ExtendedListCollectionView: the WPF collection view of a
// list (current item, move, refresh, source collection, filter and sort), which a screen builds over the views it shows
// (the plot screen's current plots).
using System.Collections;
using System.Windows.Data;

namespace Lanlavik.Windows.Data
{
    public class ExtendedListCollectionView : ListCollectionView
    {
        /// <summary>A view over the list.</summary>
        public ExtendedListCollectionView(IList list) : base(list)
        {
        }
    }
}
