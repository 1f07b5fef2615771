/*
 * Request body posted as JSON to the fields filter endpoint, holding the harvest year, farm and
 * crop filters, field kind and projection level.
 */
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;

namespace PV.GeofoliaConsent.Api.DataAccess;

public class GetFieldsFiltersDto
{
    public Guid HarvestYearId { get; set; }

    public List<Guid> FarmIds { get; set; }
    
    public List<Guid> CropIds { get; set; }

    public int FieldKind { get; set; }

    public ProjectionLevel ProjectionLevel { get; set; }
    
    public CropFilter CropFilter { get; set; }
}
