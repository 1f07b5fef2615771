/*
 * Footer event arguments for sheet categories and for sheets, each adding a CancelAdd flag that is
 * false until a handler sets it.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Used by the sheet category footer notifier and by InputSheetCategoryModule.NewSheetCategory.
    /// </summary>
    public class SheetCategoryFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        private bool _cancelAdd;
        public bool CancelAdd
        {
            get
            {
                return _cancelAdd;
            }
            set
            {
                _cancelAdd = value;
            }
        }

    }

    /// <summary>
    /// Used by the sheet footer notifier. Its flag behaves the same as the sheet category one.
    /// </summary>
    public class SheetFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        public SheetFooterNotifierEventArgs()
        {
        }

        private bool _cancelAdd;
        public bool CancelAdd
        {
            get
            {
                return _cancelAdd;
            }
            set
            {
                _cancelAdd = value;
            }
        }
    }
}
