/*
 * Handles a command that regenerates a partner's technical information. It validates the command
 * and checks that the partner exists. Then, through the ACL adapter, it optionally generates a
 * secret, regenerates the user and sends the information, each step gated by its own request flag.
 * The steps run in that order and stop at the first adapter call that returns false, giving
 * business error 0001, 0002 or 0003. Steps that already succeeded are not undone.
 */
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using FluentValidation;

namespace Lanlavik.PV.GeofoliaConsent.Business.Partners.RegenerateTechnicalInformation;

internal class RegenerateTechnicalInformationCommandHandler : ICommandHandler<RegenerateTechnicalInformationCommand>
{
    private IPartnerAdapter partnerAdapter;
    private IACLAdapter aclAdapter;
    private IValidator<RegenerateTechnicalInformationCommand> _commandValidation;

    public RegenerateTechnicalInformationCommandHandler(IPartnerAdapter partnerAdapter, IACLAdapter aclAdapter, IValidator<RegenerateTechnicalInformationCommand> commandValidation)
    {
        this.partnerAdapter = partnerAdapter;
        this.aclAdapter = aclAdapter;
        _commandValidation = commandValidation;
    }


    public async Task<Result> HandleAsync(RegenerateTechnicalInformationCommand request, CancellationToken cancellationToken = default)
    {

        var validationResult = await _commandValidation.ValidateAsync(request);

        // Failing validation returns before any adapter call. The validator's rule 0002 ensures
        // DataConsumptionModeCode is set whenever SendInformation is true, which the later .Value
        // depends on.
        if (!validationResult.IsValid)
            return Result.Failure(validationResult.ToErrors());

        //Check Partner. 
        var Partner = await this.partnerAdapter.GetPartnerAsync(request.PartnerId, cancellationToken);
        // GetPartnerAsync returns a tuple, and a null first item is treated as a missing partner.
        if (Partner.Item1 == null)
        {
            return Result.Failure(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
        }
        // via the adapter : Generer le partnerSecret : ACL

        if (request.RegenerateSecret && !await this.aclAdapter.GeneratePartnerSecret(request.PartnerId, cancellationToken))
            return Result.Failure(Error.Business("0001", "A Business error has occurred."));

        // via the adapter : Generer le user : ACL
        if (request.RegenerateUser && !await this.aclAdapter.RegenerateUser(request.PartnerId, cancellationToken))
            return Result.Failure(Error.Business("0002", "A Business error has occurred."));

        //Send information
        if (request.SendInformation && !await this.aclAdapter.SendPartnerInformation(request.PartnerId, request.DataConsumptionModeCode!.Value, cancellationToken))
            return Result.Failure(Error.Business("0003", "A Business error has occurred."));

        // Reached when every requested step succeeded; with all three flags false, only validation
        // and the partner lookup run.
        return Result.Success();
    }
}
