// Stand-in for the maker's framework classes Lanlavik.Data.EditableAdapterBase and EditableAdapterBase<TEntity>: an entity
// adapted for edit in the client (the base of the views), with the entity it adapts (where its edit stands: its base). Held by the
// Lanlavik.Windows stand-in as the views' base (UpdatableObjectBase) is.
using Lanlavik.Windows.Data;

namespace Lanlavik.Data
{
    public abstract class EditableAdapterBase : OwnedEditableObjectBase, IEditableAdapter
    {
        /// <summary>The entity adapted, as an object.</summary>
        public abstract object EntityObject { get; }

        /// <summary>What the entity is known by: the entity itself, whose [Key] properties make its key (EntityKey.Create).</summary>
        public object KeyOfEntity => EntityObject;

        object IEditableAdapter.Entity => EntityObject;

        /// <summary>The entity adapted, for code that holds the adapter untyped (the typed adapter gives it typed).</summary>
        public object Entity => EntityObject;
    }

    public abstract class EditableAdapterBase<TEntity> : EditableAdapterBase where TEntity : class
    {
        /// <summary>The entity as last committed.</summary>
        public new abstract TEntity Entity { get; set; }

        /// <summary>The entity under edit (the entity itself when no edit is open).</summary>
        public abstract TEntity UpdatingEntity { get; }

        public override object EntityObject => Entity;
    }
}
