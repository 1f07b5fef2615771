using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Units.Abstractions;

/// <summary>
/// Адаптер для работы с юнитами.
/// </summary>
public interface IInternalUnitsAdapter
{
    /// <summary>
    /// Получает список юнитов.
    /// </summary>
    /// <param name="filter">Фильтры для получения юнитов.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая асинхронную операцию. Результатом выполнения задачи является <see cref="Result{T}"/>, который содержит <see cref="PaginationOffset{T}"/> со списком юнитов, или ошибку.</returns>
    public Task<Result<IPaginationOffset<GetUnitResponse>>> GetUnitsAsync(
        UnitsFilters filter,
        CancellationToken cancellationToken);


    /// <summary>
    /// Получает юнит по указанному идентификатору.
    /// </summary>
    /// <param name="unitId">Идентификатор юнита.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая асинхронную операцию. Результатом выполнения задачи является <see cref="Result{T}"/>, который содержит <see cref="GetUnitResponse"/>, или ошибку.</returns>
    public Task<Result<GetUnitResponse>> GetUnitAsync(Guid unitId, CancellationToken cancellationToken);
}
