// Stand-in for the maker's framework class Lanlavik.Windows.Controls.UILookupContainer (assembly IW.Windows): the user control a lookup drops down.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class UILookupContainer : UserControl
    {
        /// <summary>How the lookup shows this content: dropped down under the field by default.</summary>
        protected virtual Lanlavik.Windows.Lookups.LookupUIMode Mode => Lanlavik.Windows.Lookups.LookupUIMode.Open;

        /// <summary>The lookup whose list holds this content; null while it is in none.</summary>
        public Lookup Lookup => Lookup.FindHolder(this);
    }
}
