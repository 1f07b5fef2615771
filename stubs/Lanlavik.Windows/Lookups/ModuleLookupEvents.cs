// Stand-in for the maker's framework's lookup events of a module (Lanlavik.Windows.Lookups): the Initialize handlers a
// module registers for the lookups of its views, per view property (LookupEvents[property].Initialize += handler), each
// handler taking the filter of its lookup kind. A lookup raises them, after those of its own kind, when it is initialized
// for a view of the module.
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Lookups
{
    public class ModuleLookupEvents
    {
        private readonly ConcurrentDictionary<IPropertyDescriptor, ModuleLookupPropertyEvents> _events = new ConcurrentDictionary<IPropertyDescriptor, ModuleLookupPropertyEvents>();

        public ModuleLookupPropertyEvents this[IPropertyDescriptor property] => _events.GetOrAdd(property, p => new ModuleLookupPropertyEvents());

        /// <summary>Raises the Initialize handlers registered for the property that take this lookup's filter.</summary>
        public void RaiseInitialize<TFilter>(IPropertyDescriptor property, object sender, InitializeLookupModuleEventArgs<TFilter> e)
        {
            if (property != null && _events.TryGetValue(property, out ModuleLookupPropertyEvents events))
                events.Initialize.Raise(sender, e);
        }
    }

    /// <summary>The lookup events a module registered for one view property.</summary>
    public class ModuleLookupPropertyEvents
    {
        /// <summary>The Initialize handlers (added and removed with += and -=).</summary>
        public LookupInitializeHandlers Initialize { get; set; } = LookupInitializeHandlers.Empty;
    }

    /// <summary>Initialize handlers of lookups of any filter kind; a lookup runs those whose event data it gives.</summary>
    public sealed class LookupInitializeHandlers
    {
        private readonly ImmutableList<Delegate> _handlers;

        public static readonly LookupInitializeHandlers Empty = new LookupInitializeHandlers(ImmutableList<Delegate>.Empty);

        private LookupInitializeHandlers(ImmutableList<Delegate> handlers)
        {
            _handlers = handlers;
        }

        public static LookupInitializeHandlers operator +(LookupInitializeHandlers handlers, Delegate handler) =>
            handler == null ? handlers : new LookupInitializeHandlers((handlers ?? Empty)._handlers.Add(handler));

        public static LookupInitializeHandlers operator -(LookupInitializeHandlers handlers, Delegate handler) =>
            handler == null || handlers == null ? handlers : new LookupInitializeHandlers(handlers._handlers.Remove(handler, DelegateComparer.Instance));

        internal void Raise<TFilter>(object sender, InitializeLookupModuleEventArgs<TFilter> e)
        {
            foreach (Delegate handler in _handlers)
            {
                System.Reflection.ParameterInfo[] parameters = handler.Method.GetParameters();
                if (parameters.Length == 2 && parameters[1].ParameterType.IsInstanceOfType(e))
                    handler.DynamicInvoke(sender, e);
            }
        }

        /// <summary>Two handlers are the same when they call the same method on the same target (a method group added, then
        /// removed, gives two delegates).</summary>
        private sealed class DelegateComparer : System.Collections.Generic.IEqualityComparer<Delegate>
        {
            public static readonly DelegateComparer Instance = new DelegateComparer();

            public bool Equals(Delegate x, Delegate y) => x == null ? y == null : y != null && x.Method == y.Method && ReferenceEquals(x.Target, y.Target);

            public int GetHashCode(Delegate obj) => obj.Method.GetHashCode();
        }
    }

    /// <summary>A view property holding the Initialize handlers of the lookups that edit it.</summary>
    internal interface ILookupInitializeSource
    {
        LookupInitializeHandlers Initialize { get; }
    }

    /// <summary>A module holding lookup events for the lookups of its views.</summary>
    public interface IModuleLookupEventsOwner
    {
        ModuleLookupEvents LookupEvents { get; }
    }
}
