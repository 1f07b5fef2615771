/*
 * Requests that expose a single LoadingLevel for domain attachment, with no id list.
 */
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.Shared.Requests;

public interface IDomainAttachmentLevel
{
    LoadingLevel DomainAttachmentLevel { get; }
}
