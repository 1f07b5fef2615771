using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>The meadow exports of a crop, one a crop destination.</summary>
    public class MeadowExportCollection : List<MeadowExport>
    {
        public MeadowExportCollection()
        {
        }

        /// <summary>A collection holding the items given.</summary>
        public MeadowExportCollection(IEnumerable<MeadowExport> items) : base(items)
        {
        }
    }
}
