// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<TFilter>: a lookup bound
// to a view property is being initialized; handlers set the filter entity it loads with (Params) from the view.
using System;
using Lanlavik.Data.Query;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Lookups
{
    public class InitializeLookupModuleEventArgs<TFilter> : EventArgs
    {
        /// <summary>A lookup initialized by the module itself, not from a field: no filter given (the handler makes its
        /// own), no property, no view, no text typed.</summary>
        public InitializeLookupModuleEventArgs() : this(default(TFilter), null, null, default(InitializeTrigger), null)
        {
        }

        public InitializeLookupModuleEventArgs(TFilter parameters, IPropertyDescriptor sourceProperty, object entityView, InitializeTrigger currentTrigger, QueryFilterParams filterParams)
        {
            Params = parameters;
            SourceProperty = sourceProperty;
            EntityView = entityView;
            CurrentTrigger = currentTrigger;
            FilterParams = filterParams;
        }

        /// <summary>The filter entity the lookup loads with.</summary>
        public TFilter Params { get; }

        /// <summary>The view property the lookup is bound to.</summary>
        public IPropertyDescriptor SourceProperty { get; }

        /// <summary>The view holding that property.</summary>
        public object EntityView { get; }

        public InitializeTrigger CurrentTrigger { get; }

        /// <summary>What the user typed, when the lookup is filtered; else null.</summary>
        public QueryFilterParams FilterParams { get; }

        /// <summary>What the user typed (the same as FilterParams).</summary>
        public QueryFilterParams QueryParams => FilterParams;

        public bool Handled { get; set; }

        /// <summary>The manager linking the lookup with the field it is initialized for, with the keys chosen in it.</summary>
        public LookupManagerBase Manager { get; set; }
    }
}
