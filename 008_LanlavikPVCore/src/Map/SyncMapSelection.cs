namespace Lanlavik.PV.Core.Map
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using Lanlavik.IC.Core.Tools;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// Synchronise les sélections d'objets sur une carte et d'une liste associé.
    /// </summary>
    /// <typeparam name="TEntityView">Le type de l'entité view de la liste associé.</typeparam>
    public class SyncMapSelection<TEntityView>
    {
        /// <summary>
        /// Obtient ou définit l'outil de sélection de la carte.
        /// </summary>
        public ToolSelect ToolSelect { get; set; }

        /// <summary>
        /// Obtient ou définit la liste view.
        /// </summary>
        public ListView<TEntityView> ListView { get; set; }

        /// <summary>
        /// Obtient ou définit la méthode pour obtenir l'ID de l'objet sur la carte d'une entity view.
        /// </summary>
        public Func<TEntityView, Guid> GetMapObjectId { get; set; }

        /// <summary>
        /// Obtient ou définit la méthode pour obtenir l'entity view d'un ID d'un objet sur la carte.
        /// </summary>
        public Func<Guid, TEntityView> GetEntityView { get; set; }

        /// <summary>
        /// Démarre la synchronisation de la sélection.
        /// </summary>
        public void Start()
        {
            // ListView, ToolSelect and both lookup functions must be set before Start. Calling
            // Start twice subscribes twice, so each change is forwarded twice until Stop is called
            // as many times.
            ListView.SelectionChanged += ListView_SelectionChanged;
            ToolSelect.SelectionChanged += ToolSelect_SelectionChanged;
        }

        /// <summary>
        /// Stop la synchronisation de la sélection.
        /// </summary>
        public void Stop()
        {
            ListView.SelectionChanged -= ListView_SelectionChanged;
            ToolSelect.SelectionChanged -= ToolSelect_SelectionChanged;
        }

        private void ToolSelect_SelectionChanged(object sender, SelectEventArgs e)
        {
            var toSelect = e.IdsUnselect.Select((id) => GetEntityView(id)).Where((item) => item != null).ToList();
            var toUnselect = e.IdsSelect.Select((id) => GetEntityView(id)).Where((item) => item != null).ToList();

            // Ids with no matching entity view are dropped, so a change that touches only such
            // shapes leaves the list as it is.
            if (toSelect.Count == 0 && toUnselect.Count == 0)
            {
                return;
            }

            ListView.UpdateSelection(toUnselect, toSelect);
        }

        private void ListView_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems can be null, for example on a reset, and are then treated as
            // empty. The id sequences are lazy, so GetMapObjectId runs only when Update enumerates
            // them.
            var toSelect = e.NewItems != null ? e.NewItems.Cast<TEntityView>().Select((item) => GetMapObjectId(item)) : Enumerable.Empty<Guid>();

            var toUnselect = e.OldItems != null ? e.OldItems.Cast<TEntityView>().Select((item) => GetMapObjectId(item)) : Enumerable.Empty<Guid>();

            ToolSelect.Update(toSelect, toUnselect, false);
        }
    }
}
