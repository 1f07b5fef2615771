// Stand-in for the maker's framework markup extension Lanlavik (assembly IP.Windows, namespace
// Lanlavik.Progiciel.Windows, named by its xmlns URI): the text of a key of the application's resources.
using System;
using System.Windows.Markup;

namespace Lanlavik.Progiciel.Windows
{
    public class LanlavikExtension : MarkupExtension
    {
        /// <summary>The key of the text.</summary>
        public string Resource { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ApplicationResources.Instance.GetString(Resource);
        }
    }
}
