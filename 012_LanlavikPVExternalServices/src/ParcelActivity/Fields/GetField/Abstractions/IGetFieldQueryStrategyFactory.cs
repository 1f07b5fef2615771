namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;

/// <summary>
/// Интерфейс фабрики стратегий для запроса получения поля.
/// </summary>
public interface IGetFieldQueryStrategyFactory
{
    /// <summary>
    /// Создает экземпляр стратегии для получения поля на основе переданного запроса.
    /// </summary>
    /// <param name="query">Запрос на получение поля.</param>
    /// <returns>
    /// Интерфейс стратегии для получения поля.
    /// </returns>
    public IGetFieldQueryStrategy Create(GetFieldQuery query);
}
