using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Filter of the sheet data source lookup: the country, kind of sheet, format and kind of source.</summary>
    public class LookupSheetDataSourceFilter : LookupFilterBase<Guid>
    {
        public ManagedCountry Country { get; set; }

        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public DataSourceFormat DataSourceFormat { get; set; }

        public DataSourceKind DataSourceKind { get; set; }

        /// <summary>Whether the user's rights narrow the sources (the smartphone's plot search reads them all).</summary>
        public bool ApplyRights { get; set; }
    }
}
