/*
 * Requests that expose a LoadingLevel for farm group attachment plus the read-only list of farm
 * group ids.
 */
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.Shared.Requests;

public interface IFarmGroupAttachmentLevel
{
    LoadingLevel FarmGroupAttachmentLevel { get; }
    IReadOnlyList<Guid> FarmGroupIds { get; }
}
