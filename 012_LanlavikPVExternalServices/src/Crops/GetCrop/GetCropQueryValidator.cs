/*
 * Builds the rules for a single-crop query: the shared contract-code rules, a DomainId above zero,
 * and a non-empty CropId.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Crops.GetCrop;

public class GetCropQueryValidator : AbstractValidator<GetCropQuery>
{
    public GetCropQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
    {
        // Continue keeps checking later rules after one fails, so every failing field is reported
        // together.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);

        RuleFor(x => x.DomainId)
            .GreaterThan(0).WithResultError(Error.Validation("DomainId", "Required"));

        RuleFor(x => x.CropId)
            .NotEmpty().WithResultError(Error.Validation("CropId", "Must not be empty"));
    }
}
