using System;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    /// <summary>
    /// Describes one web feature service layer for copying.
    /// </summary>
    public class WfsSheet
    {
        public Guid SheetId { get; private set; }

        /// <summary>
        /// Type du calque concernés par le dépot (Filtre sur les obk associés aux causes)
        /// </summary>
        public Guid SheetBusinessKindId { get; private set; }
        
        public string Name { get; private set; }
        /// <summary>
        /// Passed to the client's Reset only while that sheet's client is not opened.
        /// </summary>
        public string ConnectionString { get; private set; }

        public WfsSheet(Guid sheetId, Guid sheetBusinessKindId, string name, string connectionString)
        {
            SheetId = sheetId;
            SheetBusinessKindId = sheetBusinessKindId;
            Name = name;
            ConnectionString = connectionString;
        }
    }
}
