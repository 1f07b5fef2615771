// Stand-in for the maker's framework class Lanlavik.Data.Internal.PropertyRef: violations set on one property of an entity.
using System.Linq;

namespace Lanlavik.Data.Internal
{
    public class PropertyRef
    {
        public PropertyRef(string propertyName)
        {
            PropertyName = propertyName;
            Violations = new TranslatableBusinessViolationCollection { PropertyName = propertyName };
        }

        public string PropertyName { get; }

        public TranslatableBusinessViolationCollection Violations { get; }

        /// <summary>Violations set on the child entities held by this property (a collection of children).</summary>
        public EntityRefCollection EntityChildRef { get; } = new EntityRefCollection();

        /// <summary>Whether a violation of that level is set on the property.</summary>
        public bool HasViolations(BusinessViolationLevel level) => Violations.Any(violation => violation.Level == level);
    }
}
