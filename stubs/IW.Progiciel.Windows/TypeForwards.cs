// Stand-in for the maker's assembly IW.Progiciel.Windows: a page names from it the framework's form, which stands in
// IP.Windows; the assembly forwards it there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Progiciel.Windows.UIForm))]
