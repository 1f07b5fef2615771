// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatedEventArgs:
// the validation of a view's edit is over (e.BusinessResult holds what it found).
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstancePropertyValidatedEventArgs<TEntity, TView> : EntityInstancePropertyBaseEventArgs<TEntity, TView>
    {
        public EntityInstancePropertyValidatedEventArgs(TView entityView, BusinessResult businessResult) : base(entityView)
        {
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }
    }
}
