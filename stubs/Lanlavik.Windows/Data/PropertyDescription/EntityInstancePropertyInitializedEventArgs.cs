// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs:
// a view got its entity (Trigger says how).
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstancePropertyInitializedEventArgs<TEntity, TView> : EntityInstancePropertyBaseEventArgs<TEntity, TView>
    {
        public EntityInstancePropertyInitializedEventArgs(TView entityView, EntityInstancePropertyInitializedTrigger trigger) : base(entityView)
        {
            Trigger = trigger;
        }

        public EntityInstancePropertyInitializedTrigger Trigger { get; }

        public BusinessResult BusinessResult { get; } = new BusinessResult();
    }
}
