namespace Lanlavik.PV.Shared;

/// <summary>
/// Level of a right asked of the Right service (sent as a number in <see cref="HasRightParameter.RightKind"/>).
/// ParcelActivity (016) names them Reading, Creation, Modification; the orchestrator (018) names the
/// same levels ReadOnly, Update and adds Delete, so those names share the numbers of 016, the part
/// that sends them with its checks.
/// </summary>
public enum RightKind
{
    Reading = 1,
    ReadOnly = Reading,
    Creation = 2,
    Modification = 3,
    Update = Modification,
    Delete = 4
}
