// Stand-in for the maker's framework class Lanlavik.Windows.Data.UICustomModule<TEntity>: a module whose work is its own
// (a selection step, a wizard page, a filter), over an entity it shows, with none of the list or item module's commands.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public abstract class UICustomModule<TEntity> : UIModuleBase<TEntity> where TEntity : class
    {
        protected UICustomModule()
        {
        }

        protected UICustomModule(UIModuleBaseOptions options) : base(options)
        {
        }

        protected UICustomModule(params UIModuleOption[] moduleOptions) : base(UIModuleOption.BaseOptions(moduleOptions))
        {
        }
    }
}
