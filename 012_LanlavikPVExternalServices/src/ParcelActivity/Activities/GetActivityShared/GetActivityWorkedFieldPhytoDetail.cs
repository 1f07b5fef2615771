using Mapster;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

/// <summary>
/// Extension d'une parcelle travaillée dans une activité de type phyto.
/// </summary>
[AdaptTo("[name]WorkedFieldPhytoDetailEntity")]
public sealed record GetActivityWorkedFieldPhytoDetail : GetActivityWorkedFieldDetail
{
}
