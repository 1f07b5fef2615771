using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;

/// <summary>
/// Интерфейс для получения поля по запросу.
/// </summary>
public interface IGetFieldQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос на получение поля асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение поля.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса.
    /// </returns>
    public Task<Result<GetFieldResponse>> HandleAsync(
        GetFieldQuery query,
        CancellationToken cancellationToken = default);
}
