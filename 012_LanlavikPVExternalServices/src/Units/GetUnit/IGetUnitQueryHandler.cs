using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Units.GetUnit;

/// <summary>
/// Интерфейс для обработчика запроса получения юнита.
/// </summary>
public interface IGetUnitQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос получения юнита.
    /// </summary>
    /// <param name="query">Запрос получения юнита.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая результат обработки запроса. Результат выполнения содержит <see cref="Result{GetUnitResponse}"/>.</returns>
    public Task<Result<GetUnitResponse>> Handle(GetUnitQuery query, CancellationToken cancellationToken);
}
