using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Which users of the domain to load: at Id_And_Display level only the given ids; the users linked to ExcludeThirdId are
    /// left out. The client's user provider also keeps, of what it holds, the users of the first and last name, those whose
    /// names hold the typed text, and shows the selected ones whatever the rest says. A lookup filter (its level and typed
    /// text are the base's): the loading list manager sends it in its batch with the others.
    /// </summary>
    public class UserFilter : Lookup.LookupFilterBase
    {
        public HashSet<Guid> IdsToLoad { get; set; }

        public Guid? ExcludeThirdId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public HashSet<Guid> SelectedKeys { get; set; }
    }
}
