// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IUIModule: a module of the client, the
// provider of the objects (data providers, caches) its views ask for, its commands run by its manager; it announces the
// changes of its properties, as every view does.
using Lanlavik.ComponentModel;

namespace Lanlavik.Windows.Data.Internal
{
    public interface IUIModule : IObjectProvider, IHandlersRepository, System.ComponentModel.INotifyPropertyChanged
    {
        UIModuleManager Manager { get; }

        /// <summary>The states the module is in (the grouped input...).</summary>
        Lanlavik.StateCollection States { get; }

        /// <summary>The module's object of T's own description (as the InstanceFor&lt;T&gt;() extension gives it), asked by a
        /// view of its Module.</summary>
        T InstanceFor<T>() where T : class => this.InstanceFor(UIModuleBase<object>.DefaultDescription<T>());
    }
}
