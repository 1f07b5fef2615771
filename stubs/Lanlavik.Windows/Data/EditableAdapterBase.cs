// Stand-in for the maker's framework classes Lanlavik.Data.EditableAdapterBase and EditableAdapterBase<TEntity>: an entity
// adapted for edit in the client (the base of the views), with the entity it adapts and where its edit stands. Held by the
// Lanlavik.Windows stand-in as the views' base (UpdatableObjectBase) is.
using Lanlavik.Windows.Data;

namespace Lanlavik.Data
{
    public abstract class EditableAdapterBase : UpdatableObjectBase, IEditableAdapter
    {
        /// <summary>The entity adapted, as an object.</summary>
        public abstract object EntityObject { get; }

        /// <summary>What the entity is known by: the entity itself, whose [Key] properties make its key (EntityKey.Create).</summary>
        public object KeyOfEntity => EntityObject;

        /// <summary>Whether the entity may only be read (its views' inputs are then locked).</summary>
        public bool IsReadOnly { get; set; }

        object IEditableAdapter.Entity => EntityObject;

        /// <summary>Where the edit stands: a new entity under its first edit, an existing one under edit, or none.</summary>
        [DependOn(nameof(IsEditing))]
        public EditState EditState
        {
            get
            {
                if (IsAdding)
                    return EditState.Adding;
                if (IsModifying)
                    return EditState.Edit;
                return EditState.None;
            }
        }
    }

    public abstract class EditableAdapterBase<TEntity> : EditableAdapterBase where TEntity : class
    {
        /// <summary>The entity as last committed.</summary>
        public abstract TEntity Entity { get; set; }

        /// <summary>The entity under edit (the entity itself when no edit is open).</summary>
        public abstract TEntity UpdatingEntity { get; }

        public override object EntityObject => Entity;
    }
}
