using Lanlavik.PV.ExternalServices.Specification.GetSpecification;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Specification.Abstractions;

/// <summary>
/// Интерфейс для получения спецификации.
/// </summary>
public interface IGetSpecificationQueryHandler
{
    /// <summary>
    /// Обрабатывает запрос на получение спецификации асинхронно.
    /// </summary>
    /// <param name="query">Запрос на получение спецификаций.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    /// <returns>
    /// Задача, представляющая результат выполнения запроса, содержащий ответ на запрос спецификации или ошибку.
    /// </returns>
    public Task<Result<GetSpecificationResponse>> Handle(
        GetSpecificationQuery query,
        CancellationToken cancellationToken);
}
