/*
 * Command record for regenerating a partner's technical information; its flags choose whether to
 * regenerate the secret and the user, and whether to send the information.
 */
using Lanlavik.PV.Shared;

using Lanlavik.PV.Shared.ErrorHandler;

using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.GeofoliaConsent.Business.Partners.RegenerateTechnicalInformation;

public record RegenerateTechnicalInformationCommand : ICommand {
    
    public required Guid PartnerId { get; init; }

    /// <summary>
    /// Required yet nullable: callers must set it, though they may set it to null.
    /// </summary>
    public required DataConsumptionModes? DataConsumptionModeCode { get; init; }
    
    public required bool RegenerateSecret { get; set; }
    public required bool RegenerateUser { get; set; }
    public required bool SendInformation { get; set; }
}
