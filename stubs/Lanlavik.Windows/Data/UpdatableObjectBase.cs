// Stand-in for the maker's framework class Lanlavik.Windows.Data.UpdatableObjectBase: an object edited in the client,
// with its edit state (adding, modifying), its change announcements and the computed properties that depend on others.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Lanlavik.Windows.Data
{
    public abstract class UpdatableObjectBase : INotifyPropertyChanged, Internal.IUpdatableObject
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, string[]>> DependentsByType = new ConcurrentDictionary<Type, Dictionary<string, string[]>>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The object is new and not saved yet.</summary>
        public bool IsAdded { get; set; }

        /// <summary>The object is new and being edited for the first time.</summary>
        public bool IsAdding { get; protected set; }

        public bool IsModifying { get; protected set; }

        public bool IsModified { get; protected set; }

        public bool IsCancelingEdit { get; protected set; }

        public bool IsEditing => IsAdding || IsModifying;

        /// <summary>The violations found when setting each property, by property name.</summary>
        public IDictionary<string, Lanlavik.Data.BusinessResult> PropertiesViolations { get; } = new Dictionary<string, Lanlavik.Data.BusinessResult>();

        /// <summary>Whether a property of the object holds a violation of the level.</summary>
        public bool HasPropertiesViolation(Lanlavik.Data.BusinessViolationLevel level)
        {
            return PropertiesViolations.Values.Any(result => result.Violations.Any(violation => violation.Level == level));
        }

        internal void SetPropertyViolations(string propertyName, Lanlavik.Data.BusinessResult businessResult)
        {
            if (businessResult == null || !businessResult.HasViolations())
                PropertiesViolations.Remove(propertyName);
            else
                PropertiesViolations[propertyName] = businessResult;
            RaisePropertyChanged(nameof(PropertiesViolations));
        }

        /// <summary>The properties announced by the running RaisePropertyChanged (each once).</summary>
        private HashSet<string> _raising;

        public virtual void RaisePropertyChanged(string propertyName)
        {
            bool outermost = _raising == null;
            if (outermost)
                _raising = new HashSet<string>();
            try
            {
                if (!_raising.Add(propertyName ?? string.Empty))
                    return;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                if (propertyName != null)
                    RaiseDependOn(propertyName);
            }
            finally
            {
                if (outermost)
                    _raising = null;
            }
        }

        /// <summary>Announces the properties marked DependOn this one.</summary>
        protected virtual void RaiseDependOn(string propertyName)
        {
            if (Dependents.TryGetValue(propertyName, out string[] dependents))
            {
                foreach (string dependent in dependents)
                    RaisePropertyChanged(dependent);
            }
        }

        /// <summary>For each property name (or first segment of a path), the properties marked DependOn it.</summary>
        private Dictionary<string, string[]> Dependents => DependentsByType.GetOrAdd(GetType(), type =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(p => p.GetCustomAttributes<Lanlavik.Data.DependOnAttribute>(true)
                    .SelectMany(a => a.PropertyNames)
                    .SelectMany(path => new[] { path, path.Split('.')[0] }.Distinct())
                    .Select(source => new { Source = source, Dependent = p.Name }))
                .GroupBy(x => x.Source)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Dependent).Distinct().ToArray()));
    }
}
