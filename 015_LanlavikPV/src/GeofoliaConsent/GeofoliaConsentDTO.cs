namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Container for the consent request types, which are used as nested types
/// (GeofoliaConsentDTO.SaveConsentIntentRequetDTO and so on); the outer class declares no members
/// of its own. The tree nests root, then farms, then farm-crops, then fields, and every level
/// carries its own Action, CreationDate and ExpiryDate, so a child can state a different action or
/// date range from its parent. The child lists start empty, so a node sent without its children
/// still has an empty list rather than null. None is the first enum member and so the default
/// value: a node whose Action is not set reads as None, which the enum comments reserve for the
/// root node.
/// </summary>
public class GeofoliaConsentDTO
{
    /// <summary>
    /// Carries the consent selections (farm and field trees) for a given contract and harvest year.
    /// </summary>
    public class SaveConsentIntentRequetDTO
    {
        /// <summary>
        /// Farm-level consent tree. Represents which crops on which farms are included in the export.
        /// </summary>
        public RootNodeDTO? FarmTree { get; set; }

        /// <summary>
        /// Field-level consent tree. Represents which specific fields (parcelles) are included in the export.
        /// </summary>
        public RootNodeDTO? FieldTree { get; set; }

        /// <summary>
        /// Identifier of the producer contract this consent applies to.
        /// </summary>
        public Guid ContractId { get; set; }

        /// <summary>
        /// Identifier of the harvest year this consent applies to.
        /// </summary>
        public Guid HarvestYearId { get; set; }
    }

    /// <summary>
    /// Base node shared across farm, crop, and field levels of the consent hierarchy.
    /// Carries the consent action and the dates that define how long the consent applies.
    /// </summary>
    public abstract class NodeBaseDTO
    {
        /// <summary>
        /// Consent action to apply to this node.
        /// </summary>
        public ActionDTO Action { get; set; }

        /// <summary>
        /// Date at which the consent becomes effective. If null, consent is effective immediately.
        /// </summary>
        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// Date at which the consent expires. If null, it never expires.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
    }

    /// <summary>
    /// Root node of the consent tree (not counting the top-level entry node).
    /// </summary>
    public class RootNodeDTO : NodeBaseDTO
    {
        /// <summary>
        /// Collection of farms included in this consent tree.
        /// </summary>
        public List<FarmNodeDTO> FarmNodes { get; set; } = [];
    }

    /// <summary>
    /// Farm node in the consent tree. Represents a single farm and its associated crops and fields.
    /// </summary>
    public class FarmNodeDTO : NodeBaseDTO
    {
        /// <summary>
        /// Identifier of the farm.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Collection of crops available on this farm.
        /// </summary>
        public List<FarmCropNodeDTO> FarmCropNodes { get; set; } = [];
    }

    /// <summary>
    /// Farm-Crop node in the consent tree. Represents a crop available on a given farm and its relevant fields.
    /// </summary>
    public class FarmCropNodeDTO : NodeBaseDTO
    {
        /// <summary>
        /// Identifier of the crop.
        /// </summary>
        public Guid CropId { get; set; }

        /// <summary>
        /// Collection of fields where this crop is present.
        /// </summary>
        public List<FieldNodeDTO> FieldNodes { get; set; } = [];
    }

    /// <summary>
    /// Field node in the consent tree. Represents a single field (parcelle).
    /// </summary>
    public class FieldNodeDTO : NodeBaseDTO
    {
        /// <summary>
        /// Identifier of the field.
        /// </summary>
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Consent action to apply to a node in the consent tree.
    /// </summary>
    public enum ActionDTO
    {
        /// <summary>
        /// This value is used only for the root node which is not related to an existing table in database.
        /// </summary>
        None,
        /// <summary>
        /// Grants consent to export the node's data.
        /// </summary>
        Grant,
        /// <summary>
        /// Revokes consent to export the node's data.
        /// </summary>
        Revoke
    }
}
