// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.PostalAddress.LocationFilterView: the view of the filter
// of a postal address lookup (the city lookups' filter view).
using Lanlavik.Windows.Data;

namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class LocationFilterView : EntityViewBase<LocationFilter>
    {
    }
}
