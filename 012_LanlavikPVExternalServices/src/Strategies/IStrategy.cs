using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Strategies;

/// <summary>
/// Интерфейс для стратегии фильтрации.
/// </summary>
public interface IStrategy<TEntity>
{
    /// <summary>
    /// Содержит параметры объекта стратегии.
    /// </summary>
    public IObjectParameter ObjectParameter { get; }

    /// <summary>
    /// Выполняет фильтрацию стратегии асинхронно.
    /// </summary>
    /// <param name="filter">Фильтр стратегии.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>Задача, представляющая результат выполнения фильтрации стратегии.</returns>
    public Task<Result<TEntity>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default);
}
