// Stand-in for the maker's framework enum Lanlavik.Windows.ModuleScope (assembly IW.Windows): the scope a module is
// attached in (the member the code uses).
namespace Lanlavik.Windows
{
    public enum ModuleScope
    {
        /// <summary>A custom screen of the application.</summary>
        UICustom
    }
}
