using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>Which users of the domain to load: at Id_And_Display level only the given ids; the users linked to ExcludeThirdId are left out.</summary>
    public class UserFilter
    {
        public LoadingLevel LoadingLevel { get; set; }

        public ICollection<Guid> IdsToLoad { get; set; }

        public Guid? ExcludeThirdId { get; set; }
    }
}
