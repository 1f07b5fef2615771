using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ExternalServices.Strategies;

/// <summary>
/// Интерфейс для получения стратегии с возможностью фильтрации.
/// </summary>
public interface IGetStrategy<TEntity> : IStrategy<TEntity> where TEntity: class
{
    /// <summary>
    /// Параметры пагинации.
    /// </summary>
    public PaginationParameter PaginationParameter { get; }
}
