using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecification;

/// <summary>
/// Интерфейс для получения спецификаций с возможностью фильтрации.
/// </summary>
public interface IGetSpecificationStrategy : IGetStrategy<GetSpecificationResponse>
{
    /// <summary>
    /// Возвращает идентификатор контракта на основе переданного запроса.
    /// </summary>
    public Guid ContractId { get; }

    /// <summary>
    /// Свойство, представляющее концепцию.
    /// </summary>
    public Concept Concept { get; }

    /// <summary>
    /// Свойство, представляющее действие для реализации.
    /// </summary>
    public ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Инициализирует фильтр спецификации с использованием переданного запроса.
    /// </summary>
    /// <param name="query">Запрос, используемый для инициализации фильтра спецификации.</param>
    public void Initialize(GetSpecificationQuery query);
}
