using System;

namespace Lanlavik.PV.ExternalServices.Farms;

/// <summary>
/// Сведения о фермере
/// </summary>
public sealed record GetFarmerResponse
{
    /// <summary>
    ///  Идентификатор
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Имя
    /// </summary>
    public string FirstName { get; init; } = default!;

    /// <summary>
    /// Фамилия
    /// </summary>
    public string LastName { get; init; } = default!;
}
