// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IUIModule: a module of the client, the
// provider of the objects (data providers, caches) its views ask for, its commands run by its manager.
using Lanlavik.ComponentModel;

namespace Lanlavik.Windows.Data.Internal
{
    public interface IUIModule : IObjectProvider
    {
        UIModuleManager Manager { get; }

        /// <summary>Keeps the violations of a result for display; true when it holds no error.</summary>
        bool CheckBusinessResult(Lanlavik.Data.BusinessResult businessResult);

        /// <summary>The confirmation asked before an item of the module is deleted.</summary>
        string DeleteRequestMessage { get; }
    }
}
