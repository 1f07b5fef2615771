using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;

/// <summary>
/// Представляет адаптер для получения удаленных идентификаторов полей.
/// </summary>
public interface IGetInternalDeletedFieldIdsAdapter
{
    /// <summary>
    /// Запрашивает идентификаторы полей, которые были удалены начиная с указанной даты.
    /// </summary>
    /// <param name="fromDateTime">Дата начала запроса. Если не указана, запрос будет выполнен за все время.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая результат операции. Результат операции содержит коллекцию идентификаторов удаленных полей.</returns>
    public Task<Result<IReadOnlySet<Guid>>> GetDeletedFieldIdsAsync(
        DateTime? fromDateTime = null,
        CancellationToken cancellationToken = default);
}
