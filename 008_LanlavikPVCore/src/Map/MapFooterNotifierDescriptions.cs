/*
 * Holds static descriptions for three footer notifiers, each created on the first read of its
 * property and reused afterward. Unlike the data-changed descriptions, these use context scope.
 * The business kind footer uses the base FooterNotifierEventArgs, while sheets and sheet
 * categories use subclasses that add a CancelAdd flag.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map
{
    public static class MapFooterNotifierDescriptions
    {
        #region Descriptions

        /// <summary>
        /// Stays null until SheetFooterNotifierDescription is first read.
        /// </summary>
        private static ObjectDescription<UINotifier<SheetFooterNotifierEventArgs>>? _sheetFooterNotifierDescription;

        public static ObjectDescription<UINotifier<SheetFooterNotifierEventArgs>> SheetFooterNotifierDescription
        {
            get
            {
                if (_sheetFooterNotifierDescription == null)
                {
                    // Context scope, unlike the session scope that
                    // MapDataChangedNotifierDescriptions uses.
                    _sheetFooterNotifierDescription = new ObjectDescription<UINotifier<SheetFooterNotifierEventArgs>>(ObjectScope.Context);
                }
                return _sheetFooterNotifierDescription;
            }
        }

        /// <summary>
        /// Backing field for the sheet category footer description; its arguments carry CancelAdd.
        /// </summary>
        private static ObjectDescription<UINotifier<SheetCategoryFooterNotifierEventArgs>>? _sheetCategoryFooterNotifierDescription;

        public static ObjectDescription<UINotifier<SheetCategoryFooterNotifierEventArgs>> SheetCategoryFooterNotifierDescription
        {
            get
            {
                if (_sheetCategoryFooterNotifierDescription == null)
                {
                    _sheetCategoryFooterNotifierDescription = new ObjectDescription<UINotifier<SheetCategoryFooterNotifierEventArgs>>(ObjectScope.Context);
                }
                return _sheetCategoryFooterNotifierDescription;
            }
        }

        /// <summary>
        /// The business kind footer uses the base FooterNotifierEventArgs and has no CancelAdd
        /// flag.
        /// </summary>
        private static ObjectDescription<UINotifier<FooterNotifierEventArgs>>? _sheetBusinessKindFooterNotifierDescription;

        public static ObjectDescription<UINotifier<FooterNotifierEventArgs>> SheetBusinessKindFooterNotifierDescription
        {
            get
            {
                if (_sheetBusinessKindFooterNotifierDescription == null)
                {
                    // Built on the first get and returned unchanged by every later get.
                    _sheetBusinessKindFooterNotifierDescription = new ObjectDescription<UINotifier<FooterNotifierEventArgs>>(ObjectScope.Context);
                }
                return _sheetBusinessKindFooterNotifierDescription;
            }
        }
        #endregion Descriptions
    }
}
