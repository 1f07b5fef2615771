// Stand-in for the maker's framework enum Lanlavik.Resources.ResourcesSource: where the text of a resource key is read.
namespace Lanlavik.Resources
{
    public enum ResourcesSource
    {
        /// <summary>The framework's own resources.</summary>
        Internal,

        /// <summary>The application's resources.</summary>
        External
    }
}
