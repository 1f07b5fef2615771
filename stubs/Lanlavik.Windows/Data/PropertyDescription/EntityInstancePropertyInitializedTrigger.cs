// Stand-in for the maker's framework enum Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger:
// why a view was initialized on its entity.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public enum EntityInstancePropertyInitializedTrigger
    {
        SetEntity = 0,
        NewEntity = 1,
        CopyEntity = 2,
        /// <summary>The view's entity was loaded again.</summary>
        Refresh = 3,
        /// <summary>The specification screens' name of a view set again on its reloaded entity.</summary>
        Reset = Refresh,
        /// <summary>The initialization only spreads from the view's naming container (its own entity is unchanged).</summary>
        NamingContainerPropagation = 4,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        CallerInitialization = 5,
        Clone = CopyEntity,
        EntityUpdated = 6,
        Loading = 7,
        PropertyValueSave = 8,
        Relationship = 9,
        SetFromEntity = SetEntity,
        SetValueWithoutEdit = 10
    }
}
