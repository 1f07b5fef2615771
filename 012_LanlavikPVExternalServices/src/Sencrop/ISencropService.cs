using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Sencrop;

/// <summary>
/// Интерфейс для работы с сервисом Sencrop.
/// </summary>
public interface ISencropService
{
    /// <summary>
    /// Получает API ключ от сервиса Sencrop.
    /// </summary>
    /// <returns>Результат выполнения операции, содержащий API ключ или ошибку.</returns>
    public Result<SencropResult> GetApiKey();
}
