/*
 * Query carrying an activity id and a user id, answered with an IEnumerable of PhytoActivity.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivityPhytos;

public sealed record GetActivityPhytosQuery(Guid ActivityId, Guid UserId) : IQuery<IEnumerable<PhytoActivity>>;
