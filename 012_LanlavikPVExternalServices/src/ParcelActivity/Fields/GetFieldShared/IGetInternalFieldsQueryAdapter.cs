using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;

/// <summary>
/// Интерфейс для получения параметров полей с возможностью пагинации, фильтрации и получения правил.
/// </summary>
public interface IGetInternalFieldsQueryAdapter
{
    /// <summary>
    /// Обрабатывает запрос на получение полей асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение полей.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса.
    /// </returns>
    public Task<Result<IPaginationOffset<GetFieldResponse>>> HandleAsync(
        GetInternalFieldsQuery query,
        CancellationToken cancellationToken = default);
}
