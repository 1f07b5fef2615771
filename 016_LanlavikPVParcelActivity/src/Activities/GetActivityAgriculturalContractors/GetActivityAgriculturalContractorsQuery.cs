using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityAgriculturalContractors;

/// <summary>
/// Récupère les prestataires de travaux agricoles associés à une activité.
/// </summary>
public sealed record GetActivityAgriculturalContractorsQuery(Guid ActivityId, Guid UserId)
    : IQuery<IReadOnlyCollection<ActivityAgriculturalContractor>>;
