namespace Lanlavik.PV.ExternalServices.Farms;

/// <summary>
/// Сведения об инструменте принятия решений фермы
/// </summary>
public sealed record GetDecisionToolResponse
{
    /// <summary>
    /// Год урожая
    /// </summary>
    public int HarvestYear { get; init; }

    /// <summary>
    /// Партнёр
    /// </summary>
    public string Partner { get; init; }

    /// <summary>
    /// Договор на инструмент принятия решений
    /// </summary>
    public string DecisionToolContract { get; init; }

    /// <summary>
    /// Электронная почта основного сотрудника компании
    /// </summary>
    public string MailAddressPrimaryEmployeeCompany { get; init; }

    /// <summary>
    /// Электронная почта дополнительного сотрудника компании
    /// </summary>
    public string MailAddressSecondaryEmployeeCompany { get; init; }

    /// <summary>
    /// Другие инфомации
    /// </summary>
    public string OtherInformationsDecisionTool { get; init; }
}
