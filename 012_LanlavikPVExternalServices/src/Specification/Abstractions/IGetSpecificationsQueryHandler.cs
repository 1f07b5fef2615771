using Lanlavik.PV.ExternalServices.Specification.GetSpecifications;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Specification.Abstractions;

/// <summary>
/// Интерфейс для обработки запросов на получение спецификаций.
/// </summary>
public interface IGetSpecificationsQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос на получение спецификаций асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение спецификаций.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса, содержащий ответ на запрос спецификаций или ошибку.
    /// </returns>
    public Task<Result<IPaginationOffset<GetSpecificationResponse>>> Handle(
        GetSpecificationsQuery query,
        CancellationToken cancellationToken);
}
