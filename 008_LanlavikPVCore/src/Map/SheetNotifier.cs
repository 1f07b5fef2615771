/*
 * Event arguments for the session-scoped notifiers in MapDataChangedNotifierDescriptions. Each
 * class carries three lists naming the added, updated and deleted sheets, sheet data sources or
 * sheet business kinds. The lists are set only through the constructor, because the setters are
 * private.
 */
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{

    /// <summary>
    /// Carries sheet changes grouped as added, updated and deleted.
    /// </summary>
    public class SheetDataChangedNotifierEventArgs : EventArgs
    {
        /// <summary>
        /// Uses the fully qualified Sheet type from the Config.Sheet namespace.
        /// </summary>
        public List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> Added { get; private set; }

        public List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> Updated { get; private set; }

        public List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> Deleted { get; private set; }

        public SheetDataChangedNotifierEventArgs(
            List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> added,
            List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> updated,
            List<global::Lanlavik.PV.Common.Map.Config.Sheet.Sheet> deleted)
        {
            // The given list references are stored as they are, so later changes to those lists
            // are seen through these properties.
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }
    }

    /// <summary>
    /// Same three-list layout for sheet data sources.
    /// </summary>
    public class SheetDataSourceNotifierEventArgs : EventArgs
    {
        public List<SheetDataSource> Added { get; private set; }

        public List<SheetDataSource> Updated { get; private set; }
        public List<SheetDataSource> Deleted { get; private set; }

        public SheetDataSourceNotifierEventArgs(
            List<SheetDataSource> added,
            List<SheetDataSource> updated,
            List<SheetDataSource> deleted)
        {
            // The constructor does not check for null, so any of the three may be null.
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }
    }

    /// <summary>
    /// Same three-list layout for sheet business kinds.
    /// </summary>
    public class SheetBusinessKindNotifierEventArgs : EventArgs
    {
        public List<SheetBusinessKind> Added { get; private set; }

        public List<SheetBusinessKind> Updated { get; private set; }
        public List<SheetBusinessKind> Deleted { get; private set; }

        public SheetBusinessKindNotifierEventArgs(
            List<SheetBusinessKind> added,
            List<SheetBusinessKind> updated,
            List<SheetBusinessKind> deleted)
        {
            // Stores the caller's lists directly; no copy is made.
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }
    }
}
