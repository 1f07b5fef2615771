/*
 * Requests that expose a LoadingLevel for company attachment plus the read-only list of company
 * ids.
 */
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.Shared.Requests;

public interface ICompanyAttachmentLevel
{
    LoadingLevel CompanyAttachmentLevel { get; }
    IReadOnlyList<Guid> CompanyIds { get; }
}
