// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs:
// a new entity is about to be edited in a view; handlers set its default values.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstancePropertySetDefaultValuesEventArgs<TEntity, TView> : EntityInstancePropertyBaseEventArgs<TEntity, TView>
    {
        public EntityInstancePropertySetDefaultValuesEventArgs(TView entityView, TEntity newEntity) : base(entityView)
        {
            NewEntity = newEntity;
        }

        public TEntity NewEntity { get; }

        /// <summary>Set by a handler when the new entity, with its default values, is to be saved as it stands (the view
        /// counts as modified without any change of the user).</summary>
        public bool IsRecordable { get; set; }
    }
}
