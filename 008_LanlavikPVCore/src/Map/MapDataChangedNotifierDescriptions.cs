/*
 * Holds static descriptions for three notifiers, each carrying added, updated and deleted lists of
 * sheets, sheet data sources or sheet business kinds. Each description has session scope. It is
 * created on the first read of its property, and later reads return that same object.
 */
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Map
{
    public static class MapDataChangedNotifierDescriptions
    {
        #region Descriptions

        /// <summary>
        /// Stays null until SheetDataNotifierChangedDescription is first read.
        /// </summary>
        private static ObjectDescription<UINotifier<SheetDataChangedNotifierEventArgs>>? _sheetDataChangedNotifierDescription;

        public static ObjectDescription<UINotifier<SheetDataChangedNotifierEventArgs>> SheetDataNotifierChangedDescription
        {
            get
            {
                // Lazy creation: the first get builds the session-scoped description, and every
                // later get returns the stored one.
                if (_sheetDataChangedNotifierDescription == null)
                {
                    _sheetDataChangedNotifierDescription = new ObjectDescription<UINotifier<SheetDataChangedNotifierEventArgs>>(ObjectScope.Session);
                }
                return _sheetDataChangedNotifierDescription;
            }
        }

        /// <summary>
        /// Backing field for the data source notifier description; it fills on first access.
        /// </summary>
        private static ObjectDescription<UINotifier<SheetDataSourceNotifierEventArgs>>? _sheetDataSourceNotifierDescription;

        public static ObjectDescription<UINotifier<SheetDataSourceNotifierEventArgs>> SheetDataSourceNotifierDescription
        {
            get
            {
                if (_sheetDataSourceNotifierDescription == null)
                {
                    _sheetDataSourceNotifierDescription = new ObjectDescription<UINotifier<SheetDataSourceNotifierEventArgs>>(ObjectScope.Session);
                }
                return _sheetDataSourceNotifierDescription;
            }
        }

        /// <summary>
        /// Backing field for the business kind notifier description; it follows the same lazy
        /// pattern.
        /// </summary>
        private static ObjectDescription<UINotifier<SheetBusinessKindNotifierEventArgs>>? _sheetBusinessKindNotifierDescription;

        public static ObjectDescription<UINotifier<SheetBusinessKindNotifierEventArgs>> SheetBusinessKindNotifierDescription
        {
            get
            {
                if (_sheetBusinessKindNotifierDescription == null)
                {
                    _sheetBusinessKindNotifierDescription = new ObjectDescription<UINotifier<SheetBusinessKindNotifierEventArgs>>(ObjectScope.Session);
                }
                return _sheetBusinessKindNotifierDescription;
            }
        }

        #endregion Descriptions
    }
}
