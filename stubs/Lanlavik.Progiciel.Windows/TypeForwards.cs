// Stand-in for the maker's assembly IP.Windows: pages name from it the framework's control base and controls, which
// stand in IW.Windows; the assembly forwards them there. Pages also name its namespace Lanlavik.Progiciel.Windows by
// its xmlns URI, and the markup extensions Loc, Entry and BindEntry in the presentation xmlns.
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://lanlavik.com/Lanlavik.Progiciel.Windows", "Lanlavik.Progiciel.Windows")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Lanlavik.Windows.Markup")]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.UIControl))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedButton))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGrid))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGridTextColumn))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedTextBox))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.Navigator))]
