/*
 * Declares two field reads for a harvest year, filtered by farms, crops and a crop filter: one
 * paged by page and limit, one returning the whole set.
 */
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Fields;
public interface IFieldAdapter
{

    Task<Result<IPaginationOffset<Field>>> GetFieldsAsync(int page, int limit, Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds, CropFilter cropFilter, CancellationToken cancellationToken);
    /// <summary>
    /// Crop ids and the crop filter are optional here.
    /// </summary>
    Task<Result<IReadOnlyList<Field>>> GetAllFieldsAsync(Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds = null, CropFilter cropFilter = CropFilter.None, CancellationToken cancellationToken = default);


}
