// Stand-in for the maker's framework class Lanlavik.Data.BusinessViolationCollection: the violations of a result, an entity or a property.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public class BusinessViolationCollection : BusinessViolationCollectionBase
    {
        public BusinessViolationCollection()
        {
        }

        public BusinessViolationCollection(IEnumerable<BusinessViolation> violations)
            : base(violations)
        {
        }

        /// <summary>The property the violations are set on, when the collection is that of a property.</summary>
        public string PropertyName { get; set; }

        /// <summary>Adds an error of that kind.</summary>
        public BusinessViolation Add(int errorKind) => Add(errorKind, BusinessViolationLevel.Error);

        /// <summary>Adds a violation with no message of its own (its error kind tells it).</summary>
        public BusinessViolation Add(int errorKind, BusinessViolationLevel level)
        {
            return Add(errorKind, level, ResourceTypes.None, null);
        }

        public new BusinessViolation Add(int errorKind, BusinessViolationLevel level, string message)
        {
            return Add(errorKind, level, ResourceTypes.None, message);
        }

        /// <summary>Adds a violation whose <paramref name="args"/> fill the {0}, {1}... of the message when it is shown.</summary>
        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, string message, params object[] args)
        {
            BusinessViolation violation = Add(errorKind, level, ResourceTypes.None, message);
            violation.MessageArgs = args ?? System.Array.Empty<object>();
            return violation;
        }

        public BusinessViolation Add(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            BusinessViolation violation = CreateViolation(errorKind, level, resourceType, message);
            Add(violation);
            return violation;
        }

        protected override BusinessViolation CreateViolation(int errorKind, BusinessViolationLevel level, ResourceTypes resourceType, string message)
        {
            return new BusinessViolation(errorKind, level, resourceType, message) { PropertyName = PropertyName };
        }

        public BusinessViolationCollection Errors() => new BusinessViolationCollection(this.Where(v => !IsWarning(v.Level)));

        public BusinessViolationCollection Warnings() => new BusinessViolationCollection(this.Where(v => IsWarning(v.Level)));

        /// <summary>Adds the violations of another collection to this one.</summary>
        public void Merge(BusinessViolationCollection violations)
        {
            AddRange(violations);
        }

        /// <summary>Warnings, medium warnings and notices are shown without failing a result.</summary>
        private static bool IsWarning(BusinessViolationLevel level)
            => level == BusinessViolationLevel.Warning || level == BusinessViolationLevel.WarningMedium || level == BusinessViolationLevel.Notification
               || level == BusinessViolationLevel.Normal || level == BusinessViolationLevel.Information;
    }
}
