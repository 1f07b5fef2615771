namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// The actions a strategy can realize.
/// </summary>
public enum ActionStrategy
{
    /// <summary>
    /// Creation.
    /// </summary>
    Create = 1,

    /// <summary>
    /// Reading.
    /// </summary>
    Read = 2,

    /// <summary>
    /// Update.
    /// </summary>
    Update = 3,

    /// <summary>
    /// Deletion.
    /// </summary>
    Delete = 4,
}
