// Stand-in for the maker's framework: what a view asks of the instance property its class declares (default values of a
// new entity, initialization, validation).
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data.Internal
{
    internal interface IEntityInstanceProperty
    {
        void SetDefaultValues(object view, object newEntity);

        void Initialize(object view, EntityInstancePropertyInitializedTrigger trigger);

        void Validate(object view, BusinessResult businessResult);
    }
}
