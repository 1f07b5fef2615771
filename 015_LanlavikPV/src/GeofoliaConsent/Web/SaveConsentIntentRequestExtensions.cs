using static Lanlavik.PV.GeofoliaConsent.GeofoliaConsentDTO;

namespace Lanlavik.PV.GeofoliaConsent.Web;

/// <summary>
/// Turns the consent trees of the request body into the business trees. Node lists become
/// dictionaries keyed by id: a node sent twice counts once, the later one winning. "None" is the
/// root's "no whole-tree change"; on a farm, crop or field node it reads as NothingChanged.
/// Node dates are not carried: consents start when saved and never expire.
/// </summary>
public static class SaveConsentIntentRequestExtensions
{
    public static SaveConsentIntentRequest ToSaveConsentIntentRequest(this SaveConsentIntentRequetDTO request) =>
        new(ToRootNode(request.FarmTree), ToRootNode(request.FieldTree), request.ContractId, request.HarvestYearId);

    private static RootNode ToRootNode(RootNodeDTO root) => new()
    {
        Action = root.Action == ActionDTO.None ? Action.None : ToAction(root.Action),
        FarmNodes = ById(root.FarmNodes, farm => farm.Id, farm => new FarmNode
        {
            Id = farm.Id,
            Action = ToAction(farm.Action),
            FarmCropNodes = ById(farm.FarmCropNodes, crop => crop.CropId, crop => new FarmCropNode
            {
                CropId = crop.CropId,
                Action = ToAction(crop.Action),
                FieldNodes = ById(crop.FieldNodes, field => field.Id, field => new FieldNode { Id = field.Id, Action = ToAction(field.Action) })
            })
        })
    };

    private static Action ToAction(ActionDTO action) => action switch
    {
        ActionDTO.Grant => Action.Grant,
        ActionDTO.Revoke => Action.Revoke,
        _ => Action.NothingChanged
    };

    private static Dictionary<Guid, TNode> ById<TDto, TNode>(List<TDto> nodes, Func<TDto, Guid> id, Func<TDto, TNode> convert)
    {
        var result = new Dictionary<Guid, TNode>();
        foreach (var node in nodes ?? []) result[id(node)] = convert(node);
        return result;
    }
}
