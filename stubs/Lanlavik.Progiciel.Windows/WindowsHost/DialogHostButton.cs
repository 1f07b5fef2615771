// Stand-in for the maker's framework enum Lanlavik.Windows.Host.DialogHostButton: the standard buttons the host shows
// under a form opened as a dialog.
using System;

namespace Lanlavik.Windows.Host
{
    [Flags]
    public enum DialogHostButton
    {
        None = 0,
        Empty = None,
        OK = 1,
        Ok = OK,
        OKButton = OK,
        OkButton = OK,
        Validate = OK,
        Cancel = 2,
        OKCancel = OK | Cancel,
        OkCancel = OKCancel,
        Close = 4,
        CloseButton = Close,
        /// <summary>A close button that cancels.</summary>
        CloseAnnuler = Close,
        Apply = 8,
        Print = 16,
        Yes = 32,
        No = 64,
        YesNo = Yes | No,
        /// <summary>The buttons drawn greyed.</summary>
        Halftone = 128
    }
}
