namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;

/// <summary>
/// Интерфейс фабрики стратегий для запроса получения параметров полей.
/// </summary>
public interface IGetFieldsQueryStrategyFactory
{
    /// <summary>
    /// Создает экземпляр стратегии для получения параметров полей на основе переданного запроса.
    /// </summary>
    /// <param name="query">Запрос на получение параметров полей.</param>
    /// <returns>
    /// Интерфейс стратегии для получения параметров полей.
    /// </returns>
    public IGetFieldsQueryStrategy Create(GetFieldsQuery query);
}
