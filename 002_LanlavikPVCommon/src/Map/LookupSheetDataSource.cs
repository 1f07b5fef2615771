using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A data source of sheets as the lookups list it: its kind, format, connection string and the kinds of sheet it feeds.</summary>
    public class LookupSheetDataSource
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ConnectionString { get; set; }

        public DataSourceKind DataSourceKind { get; set; }

        public DataSourceFormat DataSourceFormat { get; set; }

        public HashSet<SheetBusinessKindKind> SheetBusinessKindKinds { get; set; }
    }
}
