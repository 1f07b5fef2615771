/*
 * Manages partners through two paths: older synchronous methods that use BusinessResult and the
 * data access object, and newer asynchronous reads through the repository that return Result.
 * LoadWithCreation checks name lengths, loads every partner, keeps the requested ones that already
 * exist and inserts the rest with fresh ids and codes. Delete and Update check contracts and name
 * rules before they write.
 */
using Lanlavik.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent;

public class PartnerService(IPartnerDataAccess partnerDataAccess, IContractDataAccess contractDataAccess, IPartnerRepository partnerRepository) : IPartnerService
{

    private IPartnerDataAccess _partnerDataAccess = partnerDataAccess;
    private IContractDataAccess _contractDataAccess = contractDataAccess;
    private IPartnerRepository _partnerRepository = partnerRepository;

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    public BusinessResult<List<Partner>> Load()
    {
        return _partnerDataAccess.Load(null);
    }

    [Obsolete("il faut maintenant passer par le pattern Result , asynchronicité + passer par EF")]
    public BusinessResult<List<Partner>> LoadWithCreation(List<Partner> partners)
    {
        List<Partner> toInsert = new List<Partner>();
        BusinessResult<List<Partner>> result = new BusinessResult<List<Partner>>();
        result.Value = new List<Partner>();

        // Length is checked across the whole batch before anything is loaded, so one long name
        // rejects all of them.
        foreach (Partner item in partners)
        {
            if (IsNameTooManyLetters(item)) {
                result.AddError(BusinessErrorKinds.Rule.InvalidLength, "Invalid length");
                return result;
            }
        }

        BusinessResult<List<Partner>> resultAll = Load();
        // Merging folds any load errors into the result, so the early return reports them.
        result.Merge(resultAll);
        if (!result.IsSuccess) {
            return result;
        }

        foreach (Partner partner in partners) {
            // Existing partners are returned as stored, not as they were passed in.
            Partner? first = resultAll.Value.FirstOrNull((x) => object.Equals(x.Id, partner.Id));
            if (first != null){
                result.Value.Add(first);
            }
        }

        // Holds the codes already taken; each newly assigned code is appended before the next
        // request, so the next lookup sees it as taken.
        List<short> codes = resultAll.Value.Select((x) => x.Code).ToList();

        foreach (Partner p in partners.Where((y) => !resultAll.Value.Exists((x) => GuidHelper.IsEqual(x.Id, y.Id))).ToList()) {
            // An incoming partner not found by Id gets a fresh Guid, replacing whatever Id it
            // carried.
            p.Id = Guid.NewGuid();
            // Names are compared with stored partners; a clash stops the batch before any insert.
            if (resultAll.Value.Exists((x) => object.Equals(x.Name, p.Name))) {
                result.AddError(BusinessErrorKinds.EntityRef.EntityRefBase, "Name already exist");
                return result;
            }

            BusinessResult<short> codeResult = _partnerDataAccess.GetMinCodeAvailable(codes);
            result.Merge(codeResult);
            if (!codeResult.IsSuccess) {
                return result;
            }

            p.Code = codeResult.Value;
            codes.Add(codeResult.Value);
            toInsert.Add(p);
        }

        // All new partners are inserted in one call, and they join the result only if that call
        // succeeds.
        if (toInsert.Count > 0) {
            result.Merge(_partnerDataAccess.Insert(toInsert));
            if (result.IsSuccess) {
                result.Value.AddRange(toInsert);
            }
        }

        return result;
    }

    public async Task<Result<Partner>> GetPartnerByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        var partnerFromEf = await _partnerRepository.GetPartnerWithJoinsAsync(id, cancellationToken);
        if (partnerFromEf == null)
        {
            return Result.Failure<Partner>(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
        }
        return Result.Success(partnerFromEf.ToPartner());
    }
    
    public async Task<Result<List<Partner>>> GetPartnersAsync(List<Guid> partnerIds, CancellationToken cancellationToken)
    {
        // The result is Success whatever the repository returns, so unmatched ids produce no
        // error.
        var partnerEntities = await _partnerRepository.GetPartnersWithJoinsAsync(partnerIds, cancellationToken);

        var partners = partnerEntities.Select(partnerEntity => partnerEntity.ToPartner()).ToList();

        return Result.Success(partners);
    }

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    public BusinessResult Delete(Guid id)
    {
        List<Contract> contracts = _contractDataAccess.GetContract(new ContractEntityParameter { PartnerId = (true, id) });

        // Any contract on the partner blocks deletion.
        if (contracts is not null && contracts.Count > 0)
        {
            var errors = new BusinessResult();
            errors.AddError(BusinessErrorKinds.EntityRef.EntityRefBase, "The partner cannot be deleted because it contains contracts.");
            return errors;
        }

        BusinessResult<int> result = _partnerDataAccess.Delete(id);
        // Zero deleted rows means no partner had that id.
        if (result.IsSuccess && result.Value == 0) {
            result.AddError(BusinessErrorKinds.DatabaseRef.PrimaryKeyError, "Partner doesn't exist");
        }
        return result;
    }

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    public BusinessResult<Partner> Update(Partner partner)
    {
        BusinessResult<Partner> result = new BusinessResult<Partner>();
        if (IsNameTooManyLetters(partner)) {
            result.AddError(BusinessErrorKinds.Rule.InvalidLength, "Invalid length");
            return result;
        }

        // A data access failure is merged and returned before the name answer is read.
        BusinessResult<bool> nameResult = _partnerDataAccess.IsParnterNameAlreadyExist(partner);
        result.Merge(nameResult);
        if (!result.IsSuccess) {
            return result;
        }

        if (nameResult.Value) {
            result.AddError(BusinessErrorKinds.EntityRef.EntityRefBase, "Name already exist");
            return result;
        }

        result.Merge(_partnerDataAccess.Update(partner));
        // Value is set to the input partner after the update result is merged.
        result.Value = partner;
        return result;
    }

    private static bool IsNameTooManyLetters(Partner partner)
    {
        // Names of 35 characters or more are too long, so 34 is the maximum; a null name throws.
        return partner.Name!.Length >= 35;
    }
}
