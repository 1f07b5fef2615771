// Stand-in for the maker's framework class Lanlavik.Data.BusinessResult: collects the violations of a business call.
using System.Linq;
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public class BusinessResult
    {
        /// <summary>Violations on the result itself.</summary>
        public BusinessViolationCollection Violations { get; } = new BusinessViolationCollection();

        /// <summary>Violations set on entities and their properties.</summary>
        public EntityRefCollection EntitiesRef { get; } = new EntityRefCollection();

        /// <summary>The violations of the result, of its entities and of their properties.</summary>
        public BusinessViolationCollection AllViolations()
        {
            return new BusinessViolationCollection(Violations.Concat(EntitiesRef.SelectMany(e => e.AllViolations())));
        }

        /// <summary>All the violations of one error kind.</summary>
        public BusinessViolationCollection AllViolations(int errorKind)
        {
            return new BusinessViolationCollection(AllViolations().Where(v => v.ErrorKind == errorKind));
        }

        /// <summary>All the violations but those of one error kind.</summary>
        public BusinessViolationCollection AllViolationsExcept(int errorKind)
        {
            return new BusinessViolationCollection(AllViolations().Where(v => v.ErrorKind != errorKind));
        }

        public BusinessViolationCollection AllErrors() => AllViolations().Errors();

        public BusinessViolationCollection AllWarnings() => AllViolations().Warnings();

        public bool IsSuccess => !AllViolations().Any(v => v.Level != BusinessViolationLevel.Warning);

        public bool HasViolations() => AllViolations().Count > 0;

        public void AddError(int code, string message) => Violations.Add(code, BusinessViolationLevel.Error, message);

        /// <summary>Adds a warning; <paramref name="args"/> fill the {0}, {1}... of the message.</summary>
        public BusinessViolation AddWarning(int code, string message, params string[] args)
            => Violations.Add(code, BusinessViolationLevel.Warning, args is { Length: > 0 } ? string.Format(message, args) : message);

        public BusinessResult Merge(BusinessResult other)
        {
            if (other != null && !ReferenceEquals(other, this))
            {
                Violations.AddRange(other.Violations);
                foreach (EntityRef entityRef in other.EntitiesRef)
                {
                    EntityRef target = EntitiesRef[entityRef.Entity];
                    target.Violations.AddRange(entityRef.Violations);
                    foreach (PropertyRef propertyRef in entityRef.PropertiesRef)
                        target.PropertiesRef[propertyRef.PropertyName].Violations.AddRange(propertyRef.Violations);
                }
            }

            return this;
        }

        public void Clear()
        {
            Violations.Clear();
            EntitiesRef.Clear();
        }

        public string GetAllViolationMessages() => string.Join(System.Environment.NewLine, AllViolations().Select(v => v.Message));
    }
}
