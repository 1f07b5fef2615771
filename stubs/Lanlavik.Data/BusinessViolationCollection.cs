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
