// Stand-in for the XAML namespaces the maker's assembly IW.Windows declares: pages name its binding definitions
// (BindInfo) and its view command controls (the framework's buttons) by their URIs.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lanlavik.com/windows/xaml/definition", "Lanlavik.Windows.Definition")]
[assembly: XmlnsDefinition("http://schemas.lanlavik.com/windows/xaml/viewcommands", "Lanlavik.Windows.Controls")]
