/*
 * Binding view over an other-supply entity. It adds a read-only reference to its description view
 * and three computed values for the form: whether risk and toxicity overrides are editable or
 * hidden, whether phrase and toxicity overrides are read-only, and a display title. Each computed
 * value carries DependOn attributes naming the property paths it is computed from. The values are
 * rebuilt on every read and nothing is cached.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply {
    /// <summary>
    /// Entité autre produits.
    /// </summary>
    public class OtherSupplyView : SupplyView<Common.Supply.OtherSupply.OtherSupply> {
        #region Descriptors

        public static readonly EntityInstanceProperty<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView> OtherSupplyViewInstance =
            new EntityInstanceProperty<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView>();

        /// <summary>
        /// Reference descriptor that links the entity's "OtherSupplyDescription" member to an
        /// OtherSupplyDescriptionView, so the getter below returns a view and not the raw entity.
        /// </summary>
        public static readonly EntityReferenceProperty<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView, Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView> OtherSupplyDescriptionProperty =
            new EntityReferenceProperty<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView, Common.Supply.OtherSupply.OtherSupplyDescription, OtherSupplyDescriptionView>("OtherSupplyDescription");

        #endregion

        #region Constructors

        #endregion
        
        #region Properties

        #region Public

        #region OtherSupplyDescription

        public OtherSupplyDescriptionView OtherSupplyDescription {
            get { return GetValue<OtherSupplyDescriptionView>(OtherSupplyDescriptionProperty); }
        }

        #endregion OtherSupplyDescription

        #region RiskAndToxicityOverrideRightType

        /// <summary>
        /// Only the Protect, PharmaceuticalProtect and OrganicFarmingBiocontrolSubstance kinds give
        /// Write, and every other kind gives Hidden. Each enum is turned into its string value and
        /// parsed as an int so it can be compared with the numeric SupplyKindId. This means the
        /// string value of each enum must be an integer.
        /// </summary>
        [DependOn("SupplyDescription.SupplyKindId")]
        public RightType RiskAndToxicityOverrideRightType {
            get {
                return SupplyDescription.SupplyKindId == int.Parse(EnumHelperPV.StringValueOf(SupplyKinds.Protect)) || 
                       SupplyDescription.SupplyKindId == int.Parse(EnumHelperPV.StringValueOf(SupplyKinds.PharmaceuticalProtect)) || 
                       SupplyDescription.SupplyKindId == int.Parse(EnumHelperPV.StringValueOf(SupplyKinds.OrganicFarmingBiocontrolSubstance))
                    ? RightType.Write : RightType.Hidden;
            }
        }

        #endregion RiskAndToxicityOverrideRightType

        #region PhrasesAndToxicitiesOverrideRightType

        /// <summary>
        /// These overrides stay visible in all cases and only switch between read and write,
        /// following IsReadOnly.
        /// </summary>
        [DependOn("IsReadOnly")]
        public RightType PhrasesAndToxicitiesOverrideRightType {
            get { return IsReadOnly ? RightType.Read : RightType.Write; }
        }

        #endregion PhrasesAndToxicitiesOverrideRightType

        #region OtherSupplyPictureName

        /// <summary>
        /// Builds a title from the name and the unit symbol. For example, the name "Twine" with a
        /// unit whose symbol is "kg" gives "Twine (kg)". With no unit, or an empty symbol, it gives
        /// just "Twine".
        /// </summary>
        [DependOn("SupplyDescription.Name")]
        [DependOn("SupplyDescription.UnitId")]
        public string OtherSupplyPictureName {
            get {
                var title = string.Empty;
                // A missing description gives an empty string, not null.
                if (SupplyDescription != null) {
                    if (!string.IsNullOrEmpty(SupplyDescription.Name)) {
                        title += SupplyDescription.Name;
                    }
                    // Both the unit id and the symbol must be set. An empty name with a unit still
                    // gives " (kg)", with a leading space.
                    if (!GuidHelper.IsNullOrEmpty(SupplyDescription.UnitId) && !string.IsNullOrEmpty(SupplyDescription.UnitSymbol)) {
                        title += " (" + SupplyDescription.UnitSymbol + ")";
                    }
                }
                return title;
            }
        }

        #endregion OtherSupplyPictureName

        #endregion
        #endregion
    }
}
