namespace PV.ExternalServices.Api.DataAccess.Database;

/// <summary>
/// A farm's attachments as kept by the data management: its domain, company and farm group, and
/// whether it is active.
/// </summary>
public class FarmAttachmentEntity
{
    public Guid FarmId { get; set; }

    public int DomainId { get; set; }

    public Guid CompanyId { get; set; }

    public Guid? FarmGroupId { get; set; }

    public bool IsActive { get; set; }
}
