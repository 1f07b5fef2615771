// Stand-in for the maker's framework interface Lanlavik.Windows.Controls.IDisplayDataColumn (assembly IW.Windows): a column
// of a DisplayDataItemsControl, known by its name (the key of its saved layout).
namespace Lanlavik.Windows.Controls
{
    public interface IDisplayDataColumn
    {
        string Name { get; set; }
    }
}
