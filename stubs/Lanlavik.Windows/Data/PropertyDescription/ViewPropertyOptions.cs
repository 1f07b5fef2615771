// Stand-in for the maker's framework enum Lanlavik.Windows.Data.PropertyDescription.ViewPropertyOptions: how a view
// value property behaves.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    [Flags]
    public enum ViewPropertyOptions
    {
        None = 0,
        /// <summary>A change of the value runs the view's validation.</summary>
        CausesValidation = 1,
        /// <summary>The value is shown only: the view does not write it to its entity.</summary>
        ViewOnly = 2,
        /// <summary>The value is computed by the view and stored by none.</summary>
        Virtual = 4,
        /// <summary>The value is the view's own: no entity property of that name is read or written.</summary>
        Unmapped = 8,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Updatable = 16,
        BackupAndRestore = 2048,
        CalculatedUpdatable = 32,
        Default = 64,
        DoNotAutoLoadValue = 128,
        MutablePropertyForBusinessActivist = 256,
        UpdatableOnly = 1024
    }
}
