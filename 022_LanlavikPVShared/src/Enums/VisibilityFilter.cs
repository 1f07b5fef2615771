namespace Lanlavik.PV.Shared.Enums;

/// <summary>
/// Which items a referential read returns according to their visibility and activity. 0 means
/// undefined and is refused by <see cref="Validators.VisibilityValidator"/>. The resource APIs read it as a number
/// in JSON bodies and as its name in the incorporation query strings, so every name keeps its own
/// value (no aliases) and the name written by <c>ToString()</c> is always the one the caller chose.
/// </summary>
public enum VisibilityFilter
{
    /// <summary>Every item, visible or not, active or not.</summary>
    All = 1,

    /// <summary>Only the visible (enabled) items.</summary>
    VisibilityOnly = 2,

    /// <summary>Only the items that are both enabled and active.</summary>
    EnableAndActive = 3,

    /// <summary>Hides nothing: visible and hidden items alike.</summary>
    HideNone = 4,

    /// <summary>Visible or not, the visibility is not filtered on.</summary>
    VisibleOrNot = 5,

    /// <summary>The visibility filter is ignored.</summary>
    Ignored = 6,

    /// <summary>Active and inactive items alike.</summary>
    ActiveAndInactive = 7
}
