/*
 * Immutable query carrying user, domain, contract code, harvest year and optional filter and
 * paging values for a field lookup.
 */
using System;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;

/// <summary>
/// Defaults, unless set, are no farm, all plot kinds, no start time, page 1, limit 50 and no sort.
/// </summary>
public sealed record GetFieldsQuery(Guid AuthenticatedUserId, int DomainId, string ContractCode,
    Guid HarvestYearId,
    Guid? FarmId = null,
    PVPlotKinds FieldKind = PVPlotKinds.All,
    DateTime? FromDateTime = null,
    int Page = 1, int Limit = 50,
    string Sort = null) : IHaveContractCode;
