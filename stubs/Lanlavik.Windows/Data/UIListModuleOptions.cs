// Stand-in for the maker's framework enum Lanlavik.Windows.Data.UIListModuleOptions: how a list module behaves.
using System;

namespace Lanlavik.Windows.Data
{
    [Flags]
    public enum UIListModuleOptions
    {
        None = 0,
        /// <summary>A save takes the current item alone, not every item being edited.</summary>
        ItemSaveMode = 1
    }
}
