// Stand-in for the maker's framework enum Lanlavik.Windows.Host.DialogHostFlags: a button of the host's dialog, standard
// or specific to the form (its CustomButton* and the buttons it describes in SpecificButtonDescriptions).
using System;

namespace Lanlavik.Windows.Host
{
    [Flags]
    public enum DialogHostFlags
    {
        None = 0,
        OK = 1,
        ButtonOk = OK,
        AcceptButton = OK,
        Cancel = 2,
        Close = 4,
        CloseButton = Close,
        Apply = 8,
        Yes = 16,
        No = 32,
        Next = 64,
        CustomButton1 = 128,
        CustomButton2 = 256,
        ThirdButton = 512,
        AlternateButton = 1024,
        Custom = CustomButton1,
        CustomAccept = 2048
    }
}
