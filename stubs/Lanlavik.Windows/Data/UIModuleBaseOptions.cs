// Stand-in for the maker's framework enum Lanlavik.Windows.Data.UIModuleBaseOptions: how a module behaves.
using System;

namespace Lanlavik.Windows.Data
{
    [Flags]
    public enum UIModuleBaseOptions
    {
        None = 0,
        /// <summary>The module shows its data and does not save it.</summary>
        ReadOnly = 1,
        /// <summary>Validation runs on the whole module, not only on the edited item.</summary>
        ValidationScopeStable = 2,
        /// <summary>The host is not told when the module enters or leaves editing.</summary>
        NotNotifyEditing = 4
    }
}
