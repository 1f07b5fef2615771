/*
 * Explicit integer values mean that reordering or inserting members leaves the stored or
 * transmitted number of each level unchanged.
 */
namespace Lanlavik.PV.Common.Right
{
    /// <summary>How much of the rights a load returns.</summary>
    public enum RightInfoLevels
    {
        /// <summary>
        /// Zero is the default of the enum, so an unset level reads as Full.
        /// </summary>
        Full = 0,
        Minimal = 1,
        RightIdOnly = 2,
        NoLabel = 3,
        ChildRights = 4,
        ChildRightVariables = 5,
        WithChildRightId = 6,
        RoleIdValueAndMaxValue = 7,
        RightIdAndValue = 8,
        RightIdAndCaption = 9,
        RightCaptionAndHierarchy = 10,
        RightIdHierarchyAndValue = 11
    }
}
