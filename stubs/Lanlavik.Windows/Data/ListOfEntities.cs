// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListOfEntities<TEntity>: the entities a list module
// shows, the entity of its view; LoadFrom replaces them all and tells the module, which makes their views again.
using System;
using System.Collections.Generic;

namespace Lanlavik.Windows.Data
{
    public class ListOfEntities<TEntity> : EntityCollection<TEntity>
    {
        public ListOfEntities()
        {
        }

        public ListOfEntities(IEnumerable<TEntity> entities) : base(entities)
        {
        }

        /// <summary>Raised once <see cref="LoadFrom(IEnumerable{TEntity})"/> has replaced the entities.</summary>
        public event EventHandler Loaded;

        /// <summary>Replaces the entities by those given (none when null).</summary>
        public void LoadFrom(IEnumerable<TEntity> entities)
        {
            List<TEntity> loaded = entities == null ? new List<TEntity>() : new List<TEntity>(entities);
            Clear();
            AddRange(loaded);
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Replaces the entities by those given, named by a type of theirs.</summary>
        public void LoadFrom<T>(IEnumerable<T> entities) where T : TEntity
        {
            LoadFrom(entities == null ? null : System.Linq.Enumerable.Cast<TEntity>(entities));
        }
    }
}
