using System.Windows.Controls;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The part of a printing form where the document to print is chosen; it shows its DataContext (the printing
    /// module's parameters).
    /// </summary>
    public class PrintingChoiceControl : ContentControl
    {
    }
}
