/*
 * Adds the computed values and change handlers that keep a spreading line's worked surface,
 * quantity and dose consistent. The static constructor attaches each handler once to the shared
 * property descriptions, and every handler acts on the line carried in e.EntityView. When a line
 * is initialized by anything other than a create call, it takes its unit symbol from a parent
 * FertilizerDeliveryNoteView, derives Dose as Quantity over WorkedSurface, and builds
 * SurfaceKindKey from the surface kind and plot. Choosing a surface kind fills SPEKindId or
 * ZNTKindId and the worked surface. Surface or dose edits then recompute quantity or dose
 * according to the IsSupplyYieldKept setting, and each quantity change refreshes the parent note's
 * total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNote
{
    /// <summary>
    /// Représente la vue FertilizerDeliveryNoteSpreading
    /// </summary>
    public partial class FertilizerDeliveryNoteSpreadingView
    {
        /// <summary>
        /// Propriété de type 'Dose'
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, decimal> DoseProperty
            = new Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, decimal>("Dose");

        /// <summary>
        /// Propriété de type 'SurfaceKindKey'
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, EntityKey> SurfaceKindKeyProperty
            = new Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, EntityKey>("SurfaceKindKey");

        /// <summary>
        /// Propriété de type 'UnitSymbol'
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, string> UnitSymbolProperty
            = new Lanlavik.Windows.Data.Internal.ViewBase<FertilizerDeliveryNoteSpreading>.ViewValueProperty<FertilizerDeliveryNoteSpreadingView, string>("UnitSymbol");

        /// <summary>
        /// Nom de la ligne d'épandage
        /// </summary>
        public string SpreadingName
        {
            // The label is built on each read, with no caching, and may query the plot provider
            // every time.
            get
            {
                // With no date, no plot id and a blank plot name there is nothing to show, so an
                // empty string is returned rather than a bare separator.
                if (!Date.HasValue && GuidHelper.IsNullOrEmpty(PlotId) && string.IsNullOrWhiteSpace(PlotName))
                {
                    return string.Empty;
                }
                
                string name = PlotName;
                // A set PlotId takes precedence: the looked-up plot name replaces PlotName, and if
                // the lookup returns no plot, PlotName is kept.
                if (!GuidHelper.IsNullOrEmpty(PlotId))
                {
                    LookupPlotDataProvider dataProvider = this.Module.InstanceFor(LookupPlotDataProvider.Description);
                    // The filter asks for just this one plot, at container loading level; the
                    // count returned through the out parameter is discarded.
                    LookupPlotFilter filter = new LookupPlotFilter { IdsToLoad = new HashSet<Guid> { PlotId.Value }, LoadingLevel = LoadingLevel.Container };

                    IEnumerable<LookupPlot> lookupPlots = dataProvider.GetEntities(filter, out _);
                    if (!lookupPlots.IsEmpty())
                    {
                        name = lookupPlots.First().Name;
                    }
                }
                
                // With a blank name but a date, only the short date is returned, so no dangling "
                // – " appears.
                if (string.IsNullOrWhiteSpace(name))
                {
                    if (Date.HasValue)
                    {
                        return Date.Value.ToString("d", CultureInfo.CurrentCulture);
                    }
                }
                
                // Otherwise the label is the current culture's "d" short date, an en dash, then
                // the name; with no date, the name alone is returned, which can be null or blank
                // if neither the lookup nor PlotName supplied one.
                if (Date.HasValue)
                {
                    return Date.Value.ToString("d", CultureInfo.CurrentCulture) + " – " + name;
                }

                return name;
            }
        }

        /// <summary>
        /// Récupère la dose calculée.
        /// </summary>
        public decimal Dose
        {
            // Dose is a view-only value with no entity field behind it; handlers keep it in line
            // with Quantity and WorkedSurface, and setting it runs DoseProperty_Changed.
            get { return (decimal)base.GetValue(DoseProperty); }
            set { base.SetValue(DoseProperty, value); }
        }
        
        /// <summary>
        /// Récupère l'identifiant du type de surface de la ligne d'épandage selon si on est en vergée ou non.
        /// </summary>
        public EntityKey SurfaceKindKey
        {
            // Setting this key runs SurfaceKindKeyProperty_Changed, which loads the matching
            // surface kind and rewrites the kind ids and the worked surface.
            get { return (EntityKey)GetValue(SurfaceKindKeyProperty); }
            set { SetValue(SurfaceKindKeyProperty, value); }
        }

        /// <summary>
        /// Unité
        /// </summary>
        public string UnitSymbol
        {
            // Filled from the parent note's UnitSymbol when the line is initialized, and only when
            // that symbol is not empty.
            get { return (string)GetValue(UnitSymbolProperty); }
            set { SetValue(UnitSymbolProperty, value); }
        }
        
        /// <summary>
        /// Récupère l'identifiant du type de surface de la ligne d'épandage selon si on est en vergée ou non.
        /// </summary>
        [DependOn("ZNTKindId")]
        [DependOn("SPEKindId")]
        public Guid? SurfaceKindId
        {
            get
            {
               // SPEKindId wins when it is non-empty; otherwise ZNTKindId is used, and both null
               // or empty give null. For example, an empty SPEKindId and a ZNTKindId of g give g.
               return !GuidHelper.IsNullOrEmpty(SPEKindId) ? SPEKindId : (!GuidHelper.IsNullOrEmpty(ZNTKindId) ? ZNTKindId : null as Guid?);
            }
        }
        
        static FertilizerDeliveryNoteSpreadingView()
        {
            // Handlers are attached once to the static property descriptions, and each change is
            // handed to the line it concerns, e.EntityView.
            WorkedSurfaceProperty.Changed += (sender, e) => e.EntityView.WorkedSurfaceProperty_Changed(sender, e);
            DoseProperty.Changed += (sender, e) => e.EntityView.DoseProperty_Changed(sender, e);
            QuantityProperty.Changed += (sender, e) => e.EntityView.QuantityProperty_Changed(sender, e);
            SurfaceKindKeyProperty.Changed += (sender, e) => e.EntityView.SurfaceKindKeyProperty_Changed(sender, e);
            // Setup of the unit, dose and key is done in the Initialized handler rather than a
            // constructor, so it can skip lines made by a create call.
            FertilizerDeliveryNoteSpreadingViewInstance.Initialized += (sender, e) => e.EntityView.FertilizerDeliveryNoteSpreadingViewInstance_Initialized(sender, e);
        }

        /// <summary>
        /// Fonction de callback lorsque l'instance est remplie.
        /// </summary>
        /// <param name="sender">L'objet notifiant.</param>
        /// <param name="e">Les arguments.</param>
        private void FertilizerDeliveryNoteSpreadingViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView> e)
        {
            // Lines initialized by a create call are left untouched; only other triggers fill in
            // the unit, dose and surface-kind key.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.CallCreate)
            {
                return;
            }
            
            string unitSymbol;
            // A parent of any other type supplies no unit, and an empty parent symbol leaves the
            // line's current UnitSymbol unchanged.
            if (e.EntityView.ParentView is FertilizerDeliveryNoteView)
            {
                unitSymbol = ((FertilizerDeliveryNoteView)e.EntityView.ParentView).UnitSymbol;
                if (!string.IsNullOrEmpty(unitSymbol))
                {
                    e.EntityView.UnitSymbol = unitSymbol;
                }
            }

            // Both values must be strictly positive, and null compares false, so the division is
            // safe from zero. For example, a quantity of 300 over a surface of 2 gives a dose of
            // 150.
            if (e.EntityView.Quantity > 0 && e.EntityView.WorkedSurface > 0)
            {
                e.EntityView.Dose = e.EntityView.Entity.Quantity / e.EntityView.Entity.WorkedSurface;
            }

            // SurfaceKindId and the plot id are both read from e.EntityView;
            // the key pairs the surface kind with the plot, and both must be set.
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.SurfaceKindId) && !GuidHelper.IsNullOrEmpty(e.EntityView.PlotId))
            {
                // Assigning the key can run SurfaceKindKeyProperty_Changed, which reloads the kind
                // and may rewrite the kind ids and WorkedSurface.
                EntityKey key = EntityKey.Create(new LookupPlotSurfaceKind { Id = e.EntityView.SurfaceKindId.Value, PlotId = e.EntityView.PlotId.Value });
                e.EntityView.SurfaceKindKey = key;
            }
        }

        /// <summary>
        /// Fonction de callback lorsque la propriété WorkedSurfaceProperty change.
        /// </summary>
        /// <param name="sender">L'objet notifiant.</param>
        /// <param name="e">Les arguments.</param>
        private void WorkedSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, decimal?> e)
        {
            // IsSupplyYieldKept decides what stays fixed when the surface changes: 1 keeps the
            // dose and rescales the quantity, 0 keeps the quantity and recomputes the dose, and
            // any other value changes neither.
            ActionSettings actionSettings = Settings.SettingsManager.GetSettings<ActionSettings>();
            if (actionSettings.ActionDomainSettings.IsSupplyYieldKept == 1)
            {
                // "*" binds tighter than "??", so a null surface yields a quantity of 0. For
                // example, a dose of 150 times a surface of 3 gives 450.
                e.EntityView.Quantity = e.EntityView.Dose * e.CurrentValue ?? default;
            }
            else if (actionSettings.ActionDomainSettings.IsSupplyYieldKept == 0)
            {
                // A null or non-positive surface or quantity resets the dose to 0 instead of
                // dividing.
                if (e.CurrentValue > 0 && e.EntityView.Entity.Quantity > 0)
                {
                    e.EntityView.Dose = e.EntityView.Entity.Quantity / e.CurrentValue.Value;
                }
                else
                {
                    e.EntityView.Dose = 0;
                }
            }
        }

        /// <summary>
        /// Fonction de callback lorsque la propriété DoseProperty change.
        /// </summary>
        /// <param name="sender">L'objet notifiant.</param>
        /// <param name="e">Les arguments.</param>
        private void DoseProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, decimal> e)
        {
            // A null surface fails the "> 0" test. The old-versus-new check ends the exchange with
            // QuantityProperty_Changed, which sets Dose back from the new quantity. For example, a
            // surface of 2.5 and a dose of 120 give a quantity of 300.
            if (e.EntityView.WorkedSurface > 0 && e.OldValue != e.CurrentValue)
            {
                e.EntityView.BeginEdit();
                e.EntityView.Quantity = e.EntityView.WorkedSurface * e.CurrentValue;
            }
        }

        /// <summary>
        /// Fonction de callback lorsque la propriété QuantityProperty change.
        /// </summary>
        /// <param name="sender">L'objet notifiant.</param>
        /// <param name="e">Les arguments.</param>
        private void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, decimal?> e)
        {
            // Only a real change propagates. The cast requires the parent view to be a
            // FertilizerDeliveryNoteView, since the total is kept on the note.
            if (e.OldValue != e.CurrentValue)
            {
                ((FertilizerDeliveryNoteView)e.EntityView.ParentView).UpdateTotalQuantity();

                if (e.EntityView.WorkedSurface > 0)
                {
                    // A null quantity counts as 0, giving a dose of 0. For example, 450 over a
                    // surface of 3 gives 150.
                    e.EntityView.Dose = e.CurrentValue.GetValueOrDefault() / e.EntityView.WorkedSurface.Value;
                }
            }
        }

        /// <summary>
        /// Fonction de callback lorsque la propriété SurfaceKindKeyProperty change.
        /// </summary>
        /// <param name="sender">L'objet notifiant.</param>
        /// <param name="e">Les arguments.</param>
        private void SurfaceKindKeyProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, EntityKey> e)
        {
            // A cleared key empties both kind ids and sets the surface to 0; that write then runs
            // WorkedSurfaceProperty_Changed.
            if (e.CurrentValue == null)
            {
                e.EntityView.BeginEdit();
                e.EntityView.ZNTKindId = Guid.Empty;
                e.EntityView.SPEKindId = Guid.Empty;
                e.EntityView.WorkedSurface = 0;
            }
            else
            {
                // The key is resolved through the context plot-surface-kind provider; if no kind
                // is found, nothing on the line changes.
                var provider = Module.InstanceFor(LookupPlotSurfaceKindDataProvider.ContextDescription);
                LookupPlotSurfaceKind surfaceKind = provider.GetEntity(e.CurrentValue);
                if (surfaceKind != null)
                {
                    e.EntityView.BeginEdit();
                    SurfaceKinds kind = surfaceKind.SurfaceKind;
                    // A spreading or total-plot flag is tested first, so it wins over Vergee when
                    // several flags are set; the id goes into one slot and the other slot is
                    // cleared, so SurfaceKindId returns it. A kind with none of these flags keeps
                    // both ids as they were.
                    if ((kind & SurfaceKinds.Speading) == SurfaceKinds.Speading || (kind & SurfaceKinds.TotalPlot) == SurfaceKinds.TotalPlot)
                    {
                        e.EntityView.SPEKindId = surfaceKind.Id;
                        e.EntityView.ZNTKindId = null;
                    }
                    else if ((kind & SurfaceKinds.Vergee) == SurfaceKinds.Vergee)
                    {
                        e.EntityView.ZNTKindId = surfaceKind.Id;
                        e.EntityView.SPEKindId = null;
                    }

                    // The surface is copied for any found kind, whatever its flags, and this write
                    // runs WorkedSurfaceProperty_Changed, which recomputes the quantity or the
                    // dose.
                    e.EntityView.WorkedSurface = surfaceKind.Surface;
                }
            }
        }
    }
}
