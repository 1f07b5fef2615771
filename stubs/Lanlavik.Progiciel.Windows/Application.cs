// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Application: the WPF application of the client
// (its version and radical); Current is the running one.
using System;

namespace Lanlavik.Progiciel.Windows
{
    public class Application : System.Windows.Application
    {
        public static new Application Current => System.Windows.Application.Current as Application;

        /// <summary>Version of the application (the entry assembly's by default).</summary>
        public Version ApplicationVersion { get; set; } = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;

        public RadicalApplication RadicalApplication { get; set; }

        /// <summary>Closes the application.</summary>
        public void Close()
        {
            Shutdown();
        }
    }
}
