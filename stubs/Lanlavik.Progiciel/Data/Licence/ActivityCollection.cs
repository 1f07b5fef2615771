// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.ActivityCollection: the activities of a licence.
using System.Collections.ObjectModel;

namespace Lanlavik.Progiciel.Data.Licence
{
    public class ActivityCollection : Collection<Activity>
    {
    }
}
