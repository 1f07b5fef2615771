// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs:
// the edit of a view ends; handlers check e.EntityView.UpdatingEntity and add violations to e.BusinessResult.
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstancePropertyValidatingEventArgs<TEntity, TView> : EntityInstancePropertyBaseEventArgs<TEntity, TView>
    {
        public EntityInstancePropertyValidatingEventArgs(TView entityView, BusinessResult businessResult) : base(entityView)
        {
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }
    }
}
