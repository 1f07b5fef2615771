using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.Farms;

/// <summary>
/// Фильтры получения данных о ферме
/// </summary>
public record FarmsFilters
    : IPaginationRequest,
      ISortRequest
{
    /// <summary>
    /// Параметры фильтра по умолчанию
    /// </summary>
    public FarmsFilters()
    {
        // Object initializers run after this constructor, so these defaults hold only for
        // properties the caller leaves unset.
        Page = 1;
        Limit = 50;
        // Sort starts empty, not null; FarmIds has no default and stays null unless set.
        Sort = string.Empty;
    }

    /// <summary>
    /// Страница
    /// </summary>
    public int Page { get; init; }

    /// <summary>
    /// Кол-во элементов на странице
    /// </summary>
    public int Limit { get; init; }

    /// <summary>
    /// Порядок сортировики
    /// </summary>
    public string Sort { get; init; }

    /// <summary>
    /// Список Id ферм
    /// </summary>
    public IEnumerable<Guid> FarmIds { get; init; }
}
