using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;

/// <summary>
/// Интерфейс для обработки запросов на получение спецификаций полей.
/// </summary>
public interface IGetFieldSpecificationsQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос на получение спецификаций полей асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение спецификаций полей.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса.
    /// </returns>
    public Task<Result<IPaginationOffset<GetFieldSpecificationResponse>>> HandleAsync(
        GetFieldSpecificationsQuery query,
        CancellationToken cancellationToken);
}
