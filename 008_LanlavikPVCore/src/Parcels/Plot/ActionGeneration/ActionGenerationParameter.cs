/*
 * Describes the input for generating actions on plots: which plots to use as sources, the harvest
 * year, the farm, a reference plot, an optional starting date and a list of reference action
 * summaries. ActionGenerationParameter holds these as plain properties.
 * ActionGenerationParameterView wraps one instance and exposes each value through a static
 * descriptor whose string argument matches the entity's property name, with every getter and
 * setter going through GetValue and SetValue. A few values exist only on the view and are not tied
 * to any entity property.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.ActionGeneration
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Action.Generation;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Rules;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Bindable wrapper around an ActionGenerationParameter; the generic argument ties each
    /// descriptor below to that entity type.
    /// </summary>
    public class ActionGenerationParameterView : EntityViewBase<ActionGenerationParameter>
    {
        /// <summary>
        /// Descriptor for the wrapped instance itself, as opposed to the per-property descriptors
        /// that follow.
        /// </summary>
        public static readonly EntityInstanceProperty<ActionGenerationParameter, ActionGenerationParameterView> ActionGenerationParameterViewInstance = new EntityInstanceProperty<ActionGenerationParameter, ActionGenerationParameterView>();
        
        /// <summary>
        /// The string given to each descriptor must match the entity's property name exactly, so
        /// renaming a property on ActionGenerationParameter means updating the string here too.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid> SrcPlotIdsProperty = new EntityListPrimitiveProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid>("SrcPlotIds");
        
        public static readonly EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid> HarvestYearIdProperty = new EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid>("HarvestYearId");
        
        public static readonly EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid> FarmIdProperty = new EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid>("FarmId");
        
        public static readonly EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid> ReferencePlotIdProperty = new EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, Guid>("ReferencePlotId");
        
        /// <summary>
        /// Typed as DateTime? to match the entity, so the view can hold "no starting date".
        /// </summary>
        public static readonly EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, DateTime?> StartingActionDateProperty = new EntityValueProperty<ActionGenerationParameter, ActionGenerationParameterView, DateTime?>("StartingActionDate");
        
        /// <summary>
        /// List descriptor typed with both ActionSummary and ActionSummaryView, so the entity's
        /// List&lt;ActionSummary&gt; is exposed below as a ListView&lt;ActionSummaryView&gt; rather
        /// than the raw list.
        /// </summary>
        public static readonly EntityListProperty<ActionGenerationParameter, ActionGenerationParameterView, ActionSummary, ActionSummaryView> ReferenceActionsProperty = new EntityListProperty<ActionGenerationParameter, ActionGenerationParameterView, ActionSummary, ActionSummaryView>("ReferenceActions");

        /// <summary>
        /// ViewValueProperty rather than EntityValueProperty, and ActionGenerationParameter has no
        /// NewDate, so this value lives only on the view.
        /// </summary>
        public static readonly ViewValueProperty<ActionGenerationParameter, ActionGenerationParameterView, DateTime> NewDateProperty = new ViewValueProperty<ActionGenerationParameter, ActionGenerationParameterView, DateTime>("NewDate");
            
        /// <summary>
        /// Exposed as IList&lt;Guid&gt; while the entity declares List&lt;Guid&gt;.
        /// </summary>
        public IList<Guid> SrcPlotIds
        {
            get
            {
                return this.GetValue<IList<Guid>>(SrcPlotIdsProperty);
            }
            set
            {
                this.SetValue<IList<Guid>>(SrcPlotIdsProperty, value);
            }
        }
        
        public Guid HarvestYearId
        {
            get
            {
                return this.GetValue<Guid>(HarvestYearIdProperty);
            }
            set
            {
                this.SetValue<Guid>(HarvestYearIdProperty, value);
            }
        }
        
        public Guid FarmId
        {
            get
            {
                return this.GetValue<Guid>(FarmIdProperty);
            }
            set
            {
                this.SetValue<Guid>(FarmIdProperty, value);
            }
        }
        
        public Guid ReferencePlotId
        {
            get
            {
                return this.GetValue<Guid>(ReferencePlotIdProperty);
            }
            set
            {
                this.SetValue<Guid>(ReferencePlotIdProperty, value);
            }
        }
        
        public DateTime? StartingActionDate
        {
            get
            {
                return this.GetValue<DateTime?>(StartingActionDateProperty);
            }
            set
            {
                this.SetValue<DateTime?>(StartingActionDateProperty, value);
            }
        }
        
        public ListView<ActionSummaryView> ReferenceActions
        {
            get
            {
                return this.GetValue<ListView<ActionSummaryView>>(ReferenceActionsProperty);
            }
            set
            {
                this.SetValue<ListView<ActionSummaryView>>(ReferenceActionsProperty, value);
            }
        }

        /// <summary>
        /// Unlike StartingActionDate this is not nullable, so reading it before a value is set
        /// yields whatever GetValue returns for a missing DateTime.
        /// </summary>
        public DateTime NewDate
        {
            get
            {
                return this.GetValue<DateTime>(NewDateProperty);
            }

            set
            {
                this.SetValue<DateTime>(NewDateProperty, value);
            }
        }

        /// <summary>
        /// This and the next two properties are auto-properties with no descriptor, so they are
        /// stored on the view object directly and bypass GetValue/SetValue.
        /// </summary>
        public double OffsetStartingDateAction { get; set; }

        public int OfftSetHarvestYear { get; set; }

        /// <summary>
        /// Nullable, so "no first action date" can be represented.
        /// </summary>
        public DateTime? StartingDateFirstAction { get; set; }
    }

    /// <summary>
    /// Plain data object carrying the generation parameters; the view above reads and writes it
    /// through descriptors keyed by these property names.
    /// </summary>
    public class ActionGenerationParameter
    {
        /// <summary>
        /// No initializer, so this list is null until it is assigned.
        /// </summary>
        public List<Guid> SrcPlotIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public Guid ReferencePlotId { get; set; }

        public DateTime? StartingActionDate { get; set; }

        /// <summary>
        /// Also starts as null; the view wraps its elements as ActionSummaryView items.
        /// </summary>
        public List<ActionSummary> ReferenceActions { get; set; }
    }
}
