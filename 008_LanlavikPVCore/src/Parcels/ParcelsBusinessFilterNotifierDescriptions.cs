/*
 * Holds one lazily created, globally scoped description object for each of five business-filter
 * notifier kinds: plot, cadastral plot, islet, SIE and spreading unit. Each public property checks
 * its own private static field. On the first read it builds an ObjectDescription over the matching
 * UINotifier type with ObjectScope.Global, and on later reads it returns that cached object. The
 * five properties share no state, and they can be read in any order. Every caller reading the same
 * property gets the same instance.
 */
namespace Lanlavik.PV.Core.Parcels {
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Map.SIE;
    using Lanlavik.PV.Core.Map.Spreading.Filter;
    using Lanlavik.PV.Core.Parcels.CadastralPlot;
    using Lanlavik.PV.Core.Parcels.Islet;

    /// <summary>Identifiant des notifieurs</summary>
    public static class ParcelsBusinessFilterNotifierDescriptions {

        #region Fields

        /// <summary>
        /// These backing fields stay null until their property is first read. They are assigned
        /// only inside their getters and never reset, so each one keeps its first description from
        /// then on.
        /// </summary>
        private static ObjectDescription<UINotifier<PlotBusinessFilterNotifierEventArgs>> _plotBusinessFilterNotifierDescription;
        private static ObjectDescription<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>> _cadastralPlotBusinessFilterNotifierDescription;
        private static ObjectDescription<UINotifier<IsletBusinessFilterNotifierEventArgs>> _isletBusinessFilterNotifierDescription;
        private static ObjectDescription<UINotifier<SIEBusinessFilterNotifierEventArgs>> _sieBusinessFilterNotifierDescription;
        private static ObjectDescription<UINotifier<SpreadingUnitBusinessFilterNotifierEventArgs>> _spreadingUnitBusinessFilterNotifierDescription;

        #endregion



        #region Properties

        /// <summary>Id notifieur UI filtre métier parcelle</summary>
        public static ObjectDescription<UINotifier<PlotBusinessFilterNotifierEventArgs>> PlotBusinessFilterNotifierDescription {
            get {
                // The null test makes creation happen once per field. The first read builds the
                // description, and later reads go straight to the return.
                if (_plotBusinessFilterNotifierDescription == null) {
                    // ObjectScope.Global is passed for all five descriptions in this class.
                    // Changing it here changes only the plot filter notifier's description.
                    _plotBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<PlotBusinessFilterNotifierEventArgs>>(ObjectScope.Global);
                }
                return _plotBusinessFilterNotifierDescription;
            }
        }

        /// <summary>Id notifieur UI filtre métier ilot cadastral</summary>
        public static ObjectDescription<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>> CadastralPlotBusinessFilterNotifierDescription {
            get {
                if (_cadastralPlotBusinessFilterNotifierDescription == null) {
                    // This is the same create-on-first-read step, typed on the cadastral plot
                    // filter event arguments, so it is a separate object from the plot
                    // description.
                    _cadastralPlotBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>>(ObjectScope.Global);
                }
                return _cadastralPlotBusinessFilterNotifierDescription;
            }
        }

        /// <summary>Id notifieur UI filtre métier îlot</summary>
        public static ObjectDescription<UINotifier<IsletBusinessFilterNotifierEventArgs>> IsletBusinessFilterNotifierDescription {
            get {
                // The islet description gets its own field and instance, independent of the plot
                // and cadastral plot ones.
                if (_isletBusinessFilterNotifierDescription == null) {
                    _isletBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<IsletBusinessFilterNotifierEventArgs>>(ObjectScope.Global);
                }
                return _isletBusinessFilterNotifierDescription;
            }
        }

        /// <summary>
        /// This follows the same lazy pattern, for the notifier whose event arguments are
        /// SIEBusinessFilterNotifierEventArgs.
        /// </summary>
        public static ObjectDescription<UINotifier<SIEBusinessFilterNotifierEventArgs>> SieBusinessFilterNotifierDescription {
            get {
                if (_sieBusinessFilterNotifierDescription == null) {
                    _sieBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<SIEBusinessFilterNotifierEventArgs>>(ObjectScope.Global);
                }
                return _sieBusinessFilterNotifierDescription;
            }
        }

        public static ObjectDescription<UINotifier<SpreadingUnitBusinessFilterNotifierEventArgs>> SpreadingUnitBusinessFilterNotifierDescription {
            get {
                // This creates the spreading unit filter notifier description on first read, again
                // with global scope.
                if (_spreadingUnitBusinessFilterNotifierDescription == null) {
                    _spreadingUnitBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<SpreadingUnitBusinessFilterNotifierEventArgs>>(ObjectScope.Global);
                }
                return _spreadingUnitBusinessFilterNotifierDescription;
            }
        }
        #endregion

    }
}
