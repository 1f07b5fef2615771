using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;

/// <summary>
/// Интерфейс для получения параметров поля.
/// </summary>
public interface IGetInternalFieldSpecificationsQueryAdapter
{
    /// <summary>
    /// Обрабатывает запрос на получение спецификаций поля асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение спецификаций поля.</param>
    /// <param name="cancellationToken">Токен отмены для асинхронной операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса на получение спецификаций поля.
    /// </returns>
    public Task<Result<IPaginationOffset<GetFieldSpecificationResponse>>> HandleAsync(
        GetInternalFieldSpecificationsQuery query,
        CancellationToken cancellationToken);
}
