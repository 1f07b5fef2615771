// Stand-in for the maker's framework: what a view asks of the instance property its class declares (default values of a
// new entity, initialization, validation).
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data.Internal
{
    internal interface IEntityInstanceProperty
    {
        /// <summary>Sets the default values of a new entity; true when a handler made it recordable as it stands.</summary>
        bool SetDefaultValues(object view, object newEntity);

        void Initialize(object view, EntityInstancePropertyInitializedTrigger trigger);

        void Validate(object view, BusinessResult businessResult);

        /// <summary>Tells the class that the view was deleted from its list.</summary>
        void Delete(object view);

        /// <summary>Tells the class that the view is about to be deleted from its list.</summary>
        void PreviewDelete(object view);

        /// <summary>Tells the class that an edit of the view begins (before its entity is copied for the edit).</summary>
        void PreviewEdit(object view);
    }
}
