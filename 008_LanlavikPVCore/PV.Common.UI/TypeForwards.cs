// A page names the framework's form Lanlavik.Progiciel.Windows.UIForm from this assembly; it stands in IP.Windows, and
// the assembly forwards it there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Progiciel.Windows.UIForm))]
