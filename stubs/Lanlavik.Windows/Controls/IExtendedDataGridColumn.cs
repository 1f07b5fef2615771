// Stand-in for the maker's framework interface Lanlavik.Windows.Controls.IExtendedDataGridColumn (assembly IW.Windows): a
// column of an ExtendedDataGrid, known by its name (its x:Name in the page).
namespace Lanlavik.Windows.Controls
{
    public interface IExtendedDataGridColumn
    {
        string Name { get; set; }
    }
}
