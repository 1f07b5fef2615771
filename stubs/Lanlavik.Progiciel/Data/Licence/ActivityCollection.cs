// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.ActivityCollection: the activities granted by the licence.
using System.Collections.Generic;

namespace Lanlavik.Progiciel.Data.Licence
{
    public class ActivityCollection : List<Activity>
    {
        public ActivityCollection()
        {
        }

        public ActivityCollection(IEnumerable<Activity> activities)
            : base(activities)
        {
        }
    }
}
