// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IView: what property descriptors need of
// any view (its entity under edit, its own values, the change announcements).
using System.Collections.Generic;
using System.ComponentModel;

namespace Lanlavik.Windows.Data.Internal
{
    public interface IView : INotifyPropertyChanged, IEntityView
    {
        /// <summary>The entity the view's entity properties read and write (the copy under edit while editing).</summary>
        object UpdatingEntityObject { get; }

        /// <summary>Values held by the view itself (view value properties, child views, lists).</summary>
        IDictionary<string, object> ViewValues { get; }

        void RaisePropertyChanged(string propertyName);

        /// <summary>The module the view belongs to.</summary>
        IUIModule Module { get; }

        /// <summary>Validates the view's entity (its violations shown); true when it is valid.</summary>
        bool Validate(System.Globalization.CultureInfo cultureInfo);
    }
}
