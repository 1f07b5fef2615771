using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Specification.Abstractions;

/// <summary>
/// Адаптер для получения спецификаций.
/// </summary>
public interface IInternalSpecificationAdapter
{
    /// <summary>
    /// Получает спецификации с использованием указанных параметров фильтрации.
    /// </summary>
    /// <param name="apiFilter">Параметры фильтрации.</param>
    /// <param name="cancellationToken">Токен отмены асинхронной операции.</param>
    /// <returns>
    /// Задача, возвращающая результат выполнения операции с пагинированными результатами или ошибкой.
    /// </returns>
    public Task<Result<IPaginationOffset<GetSpecificationResponse>>> GetSpecificationsAsync(
        InternalSpecificationsFilters apiFilter,
        CancellationToken cancellationToken);
}
