namespace Lanlavik.PV.Shared;

/// <summary>
/// Category of a <see cref="PVError"/> in a <see cref="PVBusinessResult{T}"/>; the controllers turn
/// it into an HTTP status.
/// </summary>
public enum ErrorKind
{
    NotFound,
    InvalidFormat,
    Conflict,
    MentionedItemDoesNotExist,
    MentionedItemAlreadyExists
}
