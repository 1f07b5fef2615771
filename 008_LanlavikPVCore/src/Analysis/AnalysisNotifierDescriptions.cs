/*
 * Hands out one lazily created ObjectDescription per analysis notifier type, each cached in a
 * private static field so that every later read returns the same description. The footer notifiers
 * for soil, leaf and irrigation water analyses are described with Application scope. The leaf and
 * irrigation water data-changed notifiers use Local scope. The three footer event-args classes
 * below carry the same payload: a farm group id plus two flags, CancelAdd and IsAddedFromPlot.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.Leaf;
namespace Lanlavik.PV.Core.Analysis
{
    public static class AnalysisFooterNotifierDescriptions
    {
        /// <summary>
        /// Each field stays null until its property is first read. The ??= in the getter then
        /// creates the description and stores it here.
        /// </summary>
        private static ObjectDescription<UINotifier<SoilAnalysisFooterNotifierEventArgs>>? _soilAnalysisFooterNotifierDescription;
        private static ObjectDescription<UINotifier<LeafAnalysisFooterNotifierEventArgs>>? _leafAnalysisFooterNotifierDescription;
        private static ObjectDescription<UINotifier<LeafAnalysisDataChangedNotifierEventArgs>>? _leafAnalysisDataChangedNotifierDescription;
        private static ObjectDescription<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>? _irrigationWaterAnalysisFooterNotifierDescription;
        private static ObjectDescription<UINotifier<IrrigationWaterAnalysisDataChangedNotifierEventArgs>>? _irrigationWaterAnalysisDataChangedNotifierDescription;

        /// <summary>
        /// Gets the description for getting an object providing services for <see cref="UINotifier{}"/>.
        /// </summary>
        public static ObjectDescription<UINotifier<SoilAnalysisFooterNotifierEventArgs>> SoilAnalysisFooterNotifierDescription
        {
            get { return _soilAnalysisFooterNotifierDescription ??= new ObjectDescription<UINotifier<SoilAnalysisFooterNotifierEventArgs>>( ObjectScope.Application ); }
        }
        public static ObjectDescription<UINotifier<LeafAnalysisFooterNotifierEventArgs>> LeafAnalysisFooterNotifierDescription
        {
            get { return _leafAnalysisFooterNotifierDescription ??= new ObjectDescription<UINotifier<LeafAnalysisFooterNotifierEventArgs>>( ObjectScope.Application ); }
        }

        /// <summary>
        /// Unlike the footer descriptions, this one and the irrigation water data-changed
        /// description are created with ObjectScope.Local rather than ObjectScope.Application.
        /// </summary>
        public static ObjectDescription<UINotifier<LeafAnalysisDataChangedNotifierEventArgs>> LeafAnalysisDataChangedNotifierDescription
        {
            get { return _leafAnalysisDataChangedNotifierDescription ??= new ObjectDescription<UINotifier<LeafAnalysisDataChangedNotifierEventArgs>>( ObjectScope.Local ); }
        }

        public static ObjectDescription<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>> IrrigationWaterAnalysisFooterNotifierDescription
        {
            get { return _irrigationWaterAnalysisFooterNotifierDescription ??= new ObjectDescription<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>( ObjectScope.Application ); }
        }
        public static ObjectDescription<UINotifier<IrrigationWaterAnalysisDataChangedNotifierEventArgs>> IrrigationWaterAnalysisDataChangedNotifierDescription
        {
            get { return _irrigationWaterAnalysisDataChangedNotifierDescription ??= new ObjectDescription<UINotifier<IrrigationWaterAnalysisDataChangedNotifierEventArgs>>( ObjectScope.Local ); }
        }
    }
    /// <summary>
    /// Adds a farm group id and two flags to FooterNotifierEventArgs. Every property has a public
    /// setter, so any code holding the instance can change it.
    /// </summary>
    public class LeafAnalysisFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        public Guid FarmGroupId { get; set; }
        public bool CancelAdd { get; set; }
        public bool IsAddedFromPlot { get; set; }
    }
    public class IrrigationWaterAnalysisFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        public Guid FarmGroupId { get; set; }
        public bool CancelAdd { get; set; }
        public bool IsAddedFromPlot { get; set; }
    }
    /// <summary>
    /// Has the same three members as the leaf and irrigation water footer arguments, with no shared
    /// base beyond FooterNotifierEventArgs, so a change to one class does not reach the others.
    /// </summary>
    public class SoilAnalysisFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        public Guid FarmGroupId { get; set; }
        public bool CancelAdd { get; set; }
        public bool IsAddedFromPlot { get; set; }
    }
}
