namespace Lanlavik.PV.ExternalServices.Farms;

/// <summary>
/// Сведения о ферме
/// </summary>
public sealed record GetFarmResponse
{
    /// <summary>
    ///  Идентификатор
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Национальный код фермы
    /// </summary>
    public string NationalCode { get; init; } = default!;

    /// <summary>
    /// Идентификатор группы ферм
    /// </summary>
    public Guid FarmGroupId { get; init; }

    /// <summary>
    /// Наименование группы ферм
    /// </summary>
    public string FarmGroupName { get; init; } = default!;

    /// <summary>
    /// Наименование фермы
    /// </summary>
    public string SocialReason { get; init; } = default!;

    /// <summary>
    /// Идентификатор компании
    /// </summary>
    public Guid CompanyId { get; init; }

    /// <summary>
    /// Наименование компании
    /// </summary>
    public string CompanyName { get; init; } = default!;

    /// <summary>
    /// Номер ферма электронной декларации
    /// </summary>
    public string ElectronicDeclarationNumber { get; init; } = default!;

    /// <summary>
    /// Код.
    /// </summary>
    public string Code { get; init; } = default!;

    /// <summary>
    /// Идентификатор статуса.
    /// </summary>
    public int StatusId { get; init; }

    /// <summary>
    /// Есть ли органическое сельское хозяйство.
    /// </summary>
    public bool IsOrganicAgriculture { get; init; } = default!;

    /// <summary>
    /// Есть ли у фермы сертификат экологичности.
    /// </summary>
    public int EnvironmentalCertification { get; init; } = default!;

    /// <summary>
    /// Идентификатор клиента.
    /// </summary>
    public string ClientId { get; init; } = default!;

    /// <summary>
    /// Тип клиента.
    /// </summary>
    public int ClientType { get; init; } = default!;

    /// <summary>
    /// Фарм покупка.
    /// </summary>
    public string PurchaseFarm { get; init; } = default!;

    /// <summary>
    /// Комментарий.
    /// </summary>
    public string Comment { get; init; } = default!;

    /// <summary>
    /// является ли фермер в связке для DecisionTool
    /// </summary>
    public bool IsDecisionToolLink { get; init; }

    /// <summary>
    /// Имя статуса компании
    /// </summary>
    public string CompanyStatusName { get; init; } = default!;

    /// <summary>
    /// Информации фермеров.
    /// </summary>
    public List<GetFarmerResponse> FarmerDetails { get; init; } = default!;

    /// <summary>
    /// Инфомации decisions фермы.
    /// </summary>
    public List<GetDecisionToolResponse> DecisionToolDetails { get; init; } = default!;
}
