// Stand-in for the maker's framework enum Lanlavik.Windows.DialogResult: how a dialog of the host was closed (the button
// the user chose).
namespace Lanlavik.Windows
{
    public enum DialogResult
    {
        None = 0,
        OK = 1,
        Ok = OK,
        Cancel = 2,
        Close = 3,
        Abort = 4,
        Yes = 5,
        YES = Yes,
        No = 6,
        // The ferti, equipment and farm-labour dialogs' results: validated (Valid, ClickOk_UpdateResult) and their own.
        ClickOk_UpdateResult = OK,
        Duplication = 7,
        Error = 8,
        Retry = 9,
        Valid = OK,
        YesToAll = 10,
        Custom = 11,
        /// <summary>The add harvest year dialog's name of its validation (OK).</summary>,
        Save = 12,
        Next = 13,
        /// <summary>The host's accept button (DialogHostFlags.AcceptButton, its OK button).</summary>
        AcceptButton = OK,
        /// <summary>The host's alternate button (DialogHostFlags.AlternateButton), a second choice beside the accept one.</summary>
        AlternateButton = 14
    }
}
