namespace Lanlavik.PV.Shared.Enums;

/// <summary>
/// How far the external-services strategies load the attachments of an object (domain, farm group,
/// company...). Travels as its name (see <see cref="LoadingLevelJsonConverter"/>), so only the names
/// are part of the contract.
/// </summary>
public enum LoadingLevel
{
    None = 0,
    All,
    AllExceptElements,
    ElementsOnly,
    LimitedToAuthorizations,
    DefaultValue,
    Basic,
    BY_FARM_ID_AND_DATE,
    Chantier,
    Contract,
    ContractCode,
    Corporation,
    Domain,
    EmptyResponse,
    Farm,
    FarmGroups,
    Field,
    FieldIds,
    Filtered,
    GroupsOnly,
    Limited,
    Locked,
    NoLoading,
    Partial,
    Role,
    Self,
    Unlocked,
    WithAttachmentOnly,
    WithLoading,
    WithoutAttachment,
    WorkingFarm
}
