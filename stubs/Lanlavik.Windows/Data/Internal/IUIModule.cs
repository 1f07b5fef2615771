// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IUIModule: a module of the client, the
// provider of the objects (data providers, caches) its views ask for, its commands run by its manager; it announces the
// changes of its properties, as every view does.
using Lanlavik.ComponentModel;

namespace Lanlavik.Windows.Data.Internal
{
    public interface IUIModule : IObjectProvider, IHandlersRepository, System.ComponentModel.INotifyPropertyChanged
    {
        UIModuleManager Manager { get; }

        /// <summary>Shows the violations of a result and, when it holds an error, stops the running work.</summary>
        void ThrowBusinessResult(Lanlavik.Data.BusinessResult businessResult);
        /// <summary>The question asked before the module's entities are deleted.</summary>
        string DeleteRequestMessage { get; }

        /// <summary>The states the module is in (the grouped input...).</summary>
        Lanlavik.StateCollection States { get; }

        /// <summary>The module's object of T's own description (as the InstanceFor&lt;T&gt;() extension gives it), asked by a
        /// view of its Module.</summary>
        T InstanceFor<T>() where T : class => this.InstanceFor(UIModuleBase<object>.DefaultDescription<T>());
        /// <summary>The module's data provider of that type (of its own description, as <see cref="InstanceFor{T}()"/>
        /// gives it).</summary>
        object GetDataProvider(System.Type dataProviderType)
        {
            System.Reflection.MethodInfo instanceFor = typeof(IUIModule).GetMethod(nameof(InstanceFor), System.Type.EmptyTypes);
            return instanceFor.MakeGenericMethod(dataProviderType).Invoke(this, null);
        }
        /// <summary>Keeps the violations of a result for display; true when it holds no error.</summary>
        bool CheckBusinessResult(Lanlavik.Data.BusinessResult businessResult);

        /// <summary>Validates the module's item (its views' rules), in the culture given; true when it holds no error.</summary>
        bool Validate(System.Globalization.CultureInfo cultureInfo);
    }
}
