// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGridInformationRow (assembly IW.Windows):
// a row of an ExtendedDataGrid showing a summary under its rows (a total, a gap), shown or hidden on its own.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGridInformationRow : ContentControl
    {
    }
}
