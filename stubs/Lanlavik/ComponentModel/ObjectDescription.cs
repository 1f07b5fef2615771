// Stand-in for the maker's framework class Lanlavik.ComponentModel.ObjectDescription<T>: describes an object that
// context owners provide (its scope and how it is made: the factory, else T's parameterless constructor).
using System;
using System.Threading;

namespace Lanlavik.ComponentModel
{
    public class ObjectDescription<T> : IObjectDescription<T> where T : class
    {
        private readonly Lazy<T> _applicationInstance;

        public ObjectDescription(ObjectScope scope) : this(scope, null)
        {
        }

        public ObjectDescription(ObjectScope scope, Func<T> factory)
        {
            Scope = scope;
            Factory = factory ?? Activator.CreateInstance<T>;
            _applicationInstance = new Lazy<T>(() => Factory(), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public ObjectScope Scope { get; }

        public Func<T> Factory { get; }

        /// <summary>This description as the generic description of a T (what InstanceFor takes).</summary>
        public IObjectDescription<T> AsGeneric() => this;

        /// <summary>The one object of an application-scoped description.</summary>
        internal T ApplicationInstance => _applicationInstance.Value;
    }
}
