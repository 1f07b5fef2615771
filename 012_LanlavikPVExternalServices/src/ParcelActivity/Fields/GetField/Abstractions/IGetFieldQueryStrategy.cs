using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;

/// <summary>
/// Интерфейс для получения поля по запросу.
/// </summary>
public interface IGetFieldQueryStrategy: IGetStrategy<GetFieldResponse>
{
    
    /// <summary>
    /// Представляет идентификатор контракта.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Концепция операции.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Действие, которое следует выполнить для обработки запроса.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Инициализирует обработчик запроса с указанным запросом.
    /// </summary>
    /// <param name="query">Запрос для инициализации.</param>
    void Initialize(GetFieldQuery query);
}
