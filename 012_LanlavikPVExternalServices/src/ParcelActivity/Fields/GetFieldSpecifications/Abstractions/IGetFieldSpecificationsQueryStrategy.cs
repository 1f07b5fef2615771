using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;

/// <summary>
/// Интерфейс для получения параметров полей с возможностью пагинации и фильтрации.
/// </summary>
public interface IGetFieldSpecificationsQueryStrategy :
    IGetStrategy<IPaginationOffset<GetFieldSpecificationResponse>>
{
    /// <summary>
    /// Идентификатор контракта.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Свойство, представляющее концепцию.
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Свойство, представляющее действие для реализации.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Инициализирует обработчик запроса с указанным запросом.
    /// </summary>
    /// <param name="query">Запрос для инициализации.</param>
    void Initialize(GetFieldSpecificationsQuery query);
}
