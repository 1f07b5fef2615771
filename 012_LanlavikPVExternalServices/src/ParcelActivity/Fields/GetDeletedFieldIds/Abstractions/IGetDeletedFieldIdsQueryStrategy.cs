using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetDeletedFieldIds.Abstractions;

/// <summary>
/// Интерфейс для получения списка удаленных полей, обработанных по запросу.
/// </summary>
public interface IGetDeletedFieldIdsQueryStrategy : IStrategy<IReadOnlySet<Guid>>
{

    /// <summary>
    /// Идентификатор контракта.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Значение концепции.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Действие, которое необходимо выполнить.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Инициализирует обработчик запроса с указанным запросом.
    /// </summary>
    /// <param name="query">Запрос для инициализации.</param>
    void Initialize(GetDeletedFieldIdsQuery query);
}
