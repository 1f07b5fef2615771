// Stand-in for the maker's framework class Lanlavik.Windows.ApplicationBase: the base of the framework's WPF
// applications, which knows the version of the application.
using System;

namespace Lanlavik.Windows
{
    public class ApplicationBase : System.Windows.Application
    {
        /// <summary>Version of the application (the entry assembly's by default).</summary>
        public Version ApplicationVersion { get; set; } = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
    }
}
