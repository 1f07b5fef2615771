/*
 * Defines an event-arguments type that carries lists of added, updated and deleted planted grapes.
 * It also lazily exposes globally scoped descriptions for the plot, islet and planted-grape
 * data-changed notifiers. Each property builds its ObjectDescription over the matching UINotifier
 * type on first read, caches it in a private static field, and returns that same object on every
 * later read. The planted-grape description is typed on the event-arguments class declared here,
 * which binds that notifier to the three-list payload.
 */
namespace Lanlavik.PV.Core.Parcels
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.Parcels.Islet;

    /// <summary>
    /// The setters are private, so the constructor fixes which lists the properties point to. The
    /// List objects themselves can still be changed by anyone holding them.
    /// </summary>
    public class PlantedGrapeDataChangedNotifierEventArgs : EventArgs
    {
        /// <summary>
        /// Liste des cépages ajouté
        /// </summary>
        public List<PlantedGrape> Added { get; private set; }

        /// <summary>
        /// Liste des cépages modifiés
        /// </summary>
        public List<PlantedGrape> Updated { get; private set; }

        /// <summary>
        /// Liste des cépages supprimés
        /// </summary>
        public List<PlantedGrape> Deleted { get; private set; }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="added">List des éléments ajoutés</param>
        /// <param name="updated">List des éléments modifiés</param>
        /// <param name="deleted">List des éléments supprimés</param>
        public PlantedGrapeDataChangedNotifierEventArgs(List<PlantedGrape> added, List<PlantedGrape> updated, List<PlantedGrape> deleted)
        {
            // The lists are stored as given, not copied, and null is not rejected. A caller
            // passing null for one category leaves that property null, so readers should check
            // each one.
            this.Added = added;
            this.Updated = updated;
            this.Deleted = deleted;
        }
    }

    /// <summary>
    /// Description des notifiers de changement de la donnée metier 
    /// </summary>
    public static class ParcelsDataChangedNotifierDescriptions
    {
        #region Fields

        /// <summary>
        /// Despite its name, this field caches the plot notifier description, not event arguments.
        /// It backs PlotDataNotifierChangedDescription.
        /// </summary>
        private static ObjectDescription<UINotifier<PlotDataChangedNotifierEventArgs>> _plotDataChangedNotifierEventArgs;
        private static ObjectDescription<UINotifier<IsletDataChangedNotifierEventArgs>> _isletDataChangedNotifierDescription;  
        private static ObjectDescription<UINotifier<PlantedGrapeDataChangedNotifierEventArgs>> _plantedGrapeDataChangedNotifierDescription;

        #endregion

        #region Properties

        public static ObjectDescription<UINotifier<PlotDataChangedNotifierEventArgs>> PlotDataNotifierChangedDescription
        {
            get
            {
                // The field is null only before the first read, so the description is built once
                // and reused afterwards.
                if (_plotDataChangedNotifierEventArgs == null)
                {
                    _plotDataChangedNotifierEventArgs = new ObjectDescription<UINotifier<PlotDataChangedNotifierEventArgs>>(ObjectScope.Global);
                }
                return _plotDataChangedNotifierEventArgs;
            }
        }

        public static ObjectDescription<UINotifier<IsletDataChangedNotifierEventArgs>> IsletDataNotifierChangedDescription
        {
            get
            {
                // The islet description is cached separately from the plot one, with the same
                // global scope.
                if (_isletDataChangedNotifierDescription == null)
                {
                    _isletDataChangedNotifierDescription = new ObjectDescription<UINotifier<IsletDataChangedNotifierEventArgs>>(ObjectScope.Global);
                }
                return _isletDataChangedNotifierDescription;
            }
        }

        public static ObjectDescription<UINotifier<PlantedGrapeDataChangedNotifierEventArgs>> PlantedGrapeDataChangedNotifierDescription
        {
            get
            {
                // This builds the planted-grape description on its first read, bound to
                // PlantedGrapeDataChangedNotifierEventArgs above.
                if (_plantedGrapeDataChangedNotifierDescription == null)
                {
                    _plantedGrapeDataChangedNotifierDescription = new ObjectDescription<UINotifier<PlantedGrapeDataChangedNotifierEventArgs>>(ObjectScope.Global);
                }
                return _plantedGrapeDataChangedNotifierDescription;
            }
        }
        #endregion      
    }
}
