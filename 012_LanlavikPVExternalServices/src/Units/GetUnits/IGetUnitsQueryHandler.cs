using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Units.GetUnits;

/// <summary>
/// Интерфейс для обработчика запроса получения юнитов.
/// </summary>
public interface IGetUnitsQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос получения юнитов.
    /// </summary>
    /// <param name="query">Запрос получения юнитов.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая результат обработки запроса. Результат выполнения содержит <see cref="Result{IPaginationOffset{GetUnitResponse}}"/>.</returns>
    public Task<Result<IPaginationOffset<GetUnitResponse>>> Handle(
        GetUnitsQuery query,
        CancellationToken cancellationToken);
}
