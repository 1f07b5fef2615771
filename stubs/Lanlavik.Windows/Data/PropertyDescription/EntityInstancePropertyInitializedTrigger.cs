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
        // The supply, fertilizing and economic screens' names: a new entity (Create, CallCreate, InstanceCreation, NewInstance), an entity set (EntityInstanceSet, Default, Unknown, Item, DocumentView), reloaded (Restore, CollectionChanged).
        CallCreate = NewEntity,
        CollectionChanged = Refresh,
        Create = NewEntity,
        Default = SetEntity,
        DocumentView = SetEntity,
        EntityInstanceSet = SetEntity,
        InstanceCreation = NewEntity,
        Item = SetEntity,
        NewInstance = NewEntity,
        OutOfRange = 5,
        Restore = Refresh,
        Unknown = SetEntity,
        AfterMatching = 12,
        Cancel = 6,
        DebugSnapshot = 7,
        EntityClone = 8,
        EntityMappingEnded = 9,
        Inserted = 10,
        SetCalculatedValue = 11,
        /// <summary>The view is initialized only to check whether its entity can be deleted.</summary>
        CanDelete = 13,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        CallerInitialization = 14,
        Clone = CopyEntity,
        EntityUpdated = 15,
        Loading = 16,
        PropertyValueSave = 17,
        Relationship = 18,
        SetFromEntity = SetEntity,
        SetValueWithoutEdit = 19,
        // The settings screens' names: the view itself was set on its entity; the view was initialized again because
        // its description (the property metadata) changed, its entity unchanged.
        EntityViewSet = SetEntity,
        DescriptionModification = 20,
        /// <summary>The view was set again on its entity once saved (the SIE filter keeps its counts then; number chosen
        /// past the others).</summary>
        Save = 21,
        /// <summary>The view was initialized because it became the current item of its list (its entity unchanged).</summary>
        CurrentItemChanged = 22,
        /// <summary>The view was initialized because a child view of it changed (its entity unchanged; the specification
        /// screen skips it; number chosen past the others).</summary>
        ChildIsChanged = 23,
        /// <summary>The view was initialized because its entity was modified under edit (the other supply screen sets its
        /// read-only state only on a load, not then; number chosen past the others).</summary>
        Modification = 24
    }
}
