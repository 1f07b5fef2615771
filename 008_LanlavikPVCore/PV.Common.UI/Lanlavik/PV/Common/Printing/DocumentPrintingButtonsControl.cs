using System.Windows.Controls;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The buttons of a document printing form (print, preview...), bound to the commands of its DataContext.
    /// </summary>
    public class DocumentPrintingButtonsControl : ContentControl
    {
    }
}
