namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;

/// <summary>
/// Интерфейс фабрики стратегий для запроса получения параметров полей.
/// </summary>
public interface IGetDeletedFieldIdsQueryStrategyFactory
{
    /// <summary>
    /// Создает экземпляр стратегии для получения параметров полей на основе переданного запроса асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение параметров полей.</param>
    /// <returns>
    /// Задача, возвращающая интерфейс стратегии для получения параметров полей.
    /// </returns>
    public Task<IGetDeletedFieldIdsQueryStrategy> CreateAsync(GetDeletedFieldIdsQuery query);
}
