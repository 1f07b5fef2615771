using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;

/// <summary>
/// Интерфейс для получения параметров полей с возможностью пагинации, фильтрации и получения правил.
/// </summary>
public interface IGetFieldsQueryStrategy : IGetStrategy<IPaginationOffset<GetFieldShared.GetFieldResponse>>
{
    
    /// <summary>
    /// Представляет идентификатор контракта.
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
    /// Инициализирует объект фильтра полей с указанным запросом.
    /// </summary>
    /// <param name="query">Запрос для инициализации объекта фильтра полей.</param>
    void Initialize(GetFieldsQuery query);
}
