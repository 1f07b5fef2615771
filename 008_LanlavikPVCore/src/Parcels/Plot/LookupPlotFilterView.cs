/*
 * Holds the criteria and display options of a plot lookup filter as a view over an entity of type
 * T derived from LookupPlotFilter. Each public property except the last three is backed by a
 * static descriptor and reads or writes through GetValue and SetValue inherited from
 * EntityViewBase<T>. The class declares no instance fields, so all instance state is reached
 * through those two calls. The descriptors come in four shapes: the view instance itself, single
 * values, lists of primitives (Guid or EntityKey), and one reference pairing
 * LookupPlotModalRightType with its view type. The three short properties at the end have no
 * descriptors; they expose single flags of PVPlotKinds as 0 or 1 and write changes back through
 * the PVPlotKinds property.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The constraint lets this view wrap any subclass of LookupPlotFilter. Static fields of a
    /// generic class exist once per closed type, so LookupPlotFilterView&lt;A&gt; and
    /// LookupPlotFilterView&lt;B&gt; each get their own set of descriptors below.
    /// </summary>
    public class LookupPlotFilterView<T> : EntityViewBase<T> where T : LookupPlotFilter
    {

        /// <summary>
        /// The only descriptor here built without a name string; every other descriptor takes a
        /// string equal to the C# property it backs.
        /// </summary>
        public static readonly EntityInstanceProperty<T, LookupPlotFilterView<T>> LookupPlotFilterViewInstance = new EntityInstanceProperty<T, LookupPlotFilterView<T>>();

        /// <summary>
        /// Single-value descriptor: the third type argument is the value type returned by GetValue
        /// and accepted by SetValue, here string.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, string> FarmNameProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, string>("FarmName");
        public string FarmName
        {
            get { return GetValue(FarmNameProperty); }
            set { SetValue(FarmNameProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, string> PlotNameProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, string>("PlotName");
        public string PlotName
        {
            get { return GetValue(PlotNameProperty); }
            set { SetValue(PlotNameProperty, value); }
        }

        /// <summary>
        /// List descriptors return IList&lt;T&gt; rather than a single value; the setter replaces
        /// the whole list through SetValue, while callers can also change the returned list in
        /// place.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> FarmIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("FarmIds");
        public IList<Guid> FarmIds
        {
            get { return GetValue(FarmIdsProperty); }
            set { SetValue(FarmIdsProperty, value); }
        }

        /// <summary>
        /// A second, separate list of farm Guids kept beside FarmIds; the two are stored under
        /// different names and nothing in this class copies one into the other.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> FarmIdsOnOpeningProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("FarmIdsOnOpening");
        public IList<Guid> FarmIdsOnOpening
        {
            get { return GetValue(FarmIdsOnOpeningProperty); }
            set { SetValue(FarmIdsOnOpeningProperty, value); }
        }

        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> CropIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("CropIds");
        public IList<Guid> CropIds
        {
            get { return GetValue(CropIdsProperty); }
            set { SetValue(CropIdsProperty, value); }
        }

        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> AffectedIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("AffectedIds");
        public IList<Guid> AffectedIds
        {
            get { return GetValue(AffectedIdsProperty); }
            set { SetValue(AffectedIdsProperty, value); }
        }

        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> VarietyIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("VarietyIds");
        public IList<Guid> VarietyIds
        {
            get { return GetValue(VarietyIdsProperty); }
            set { SetValue(VarietyIdsProperty, value); }
        }

        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> FertiVarietyIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("FertiVarietyIds");
        public IList<Guid> FertiVarietyIds
        {
            get { return GetValue(FertiVarietyIdsProperty); }
            set { SetValue(FertiVarietyIdsProperty, value); }
        }

        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> HarvestYearIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("HarvestYearIds");
        public IList<Guid> HarvestYearIds
        {
            get { return GetValue(HarvestYearIdsProperty); }
            set { SetValue(HarvestYearIdsProperty, value); }
        }

        /// <summary>
        /// Nullable int, so unlike the bool and enum properties it can hold no value at all.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, int?> IsletCodeProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, int?>("IsletCode");
        public int? IsletCode
        {
            get { return GetValue(IsletCodeProperty); }
            set { SetValue(IsletCodeProperty, value); }
        }

        /// <summary>
        /// Flag-enum value read and rewritten by IsMainCrop, IsSecondaryCrop and IsUndersownCrop
        /// below; setting it directly changes what those three report.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, PVPlotKinds> PVPlotKindsProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, PVPlotKinds>("PVPlotKinds");
        public PVPlotKinds PVPlotKinds
        {
            get { return GetValue(PVPlotKindsProperty); }
            set { SetValue(PVPlotKindsProperty, value); }
        }

        /// <summary>
        /// Despite the plural name, this holds one nullable int, not a list like the Guid-based Ids
        /// properties.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, int?> BotanicalSpeciesIdsProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, int?>("BotanicalSpeciesIds");
        public int? BotanicalSpeciesIds
        {
            get { return GetValue(BotanicalSpeciesIdsProperty); }
            set { SetValue(BotanicalSpeciesIdsProperty, value); }
        }

        /// <summary>
        /// The bool properties from here on are stored through the same single-value descriptor
        /// shape as the strings, only with bool as the value type.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> IsFilterShownProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("IsFilterShown");
        public bool IsFilterShown
        {
            get { return GetValue(IsFilterShownProperty); }
            set { SetValue(IsFilterShownProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> IsActionHarvestParcelsSelectorProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("IsActionHarvestParcelsSelector");
        public bool IsActionHarvestParcelsSelector
        {
            get { return GetValue(IsActionHarvestParcelsSelectorProperty); }
            set { SetValue(IsActionHarvestParcelsSelectorProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, InputKinds> InputKindProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, InputKinds>("InputKind");
        public InputKinds InputKind
        {
            get { return GetValue(InputKindProperty); }
            set { SetValue(InputKindProperty, value); }
        }

        /// <summary>
        /// Stores a MainFormatState object from Lanlavik.Data.FormatState as a single value,
        /// alongside the plain filter criteria.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, MainFormatState> MainFormatStateProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, MainFormatState>("MainFormatState");
        public MainFormatState MainFormatState
        {
            get { return GetValue(MainFormatStateProperty); }
            set { SetValue(MainFormatStateProperty, value); }
        }

        /// <summary>
        /// Enum value of type PlotInfoLevels, stored like the other single values.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, PlotInfoLevels> PlotInfoLevelsProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, PlotInfoLevels>("PlotInfoLevels");
        public PlotInfoLevels PlotInfoLevels
        {
            get { return GetValue(PlotInfoLevelsProperty); }
            set { SetValue(PlotInfoLevelsProperty, value); }
        }

        /// <summary>
        /// The Display* flags that follow are independent bools; this class sets no relation
        /// between them.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayFertiCropProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayFertiCrop");
        public bool DisplayFertiCrop
        {
            get { return GetValue(DisplayFertiCropProperty); }
            set { SetValue(DisplayFertiCropProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayPlotKindColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayPlotKindColumn");
        public bool DisplayPlotKindColumn
        {
            get { return GetValue(DisplayPlotKindColumnProperty); }
            set { SetValue(DisplayPlotKindColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayIsletNameColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayIsletNameColumn");
        public bool DisplayIsletNameColumn
        {
            get { return GetValue(DisplayIsletNameColumnProperty); }
            set { SetValue(DisplayIsletNameColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayIsletCodeColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayIsletCodeColumn");
        public bool DisplayIsletCodeColumn
        {
            get { return GetValue(DisplayIsletCodeColumnProperty); }
            set { SetValue(DisplayIsletCodeColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayIsletCodeRoColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayIsletCodeRoColumn");
        public bool DisplayIsletCodeRoColumn
        {
            get { return GetValue(DisplayIsletCodeRoColumnProperty); }
            set { SetValue(DisplayIsletCodeRoColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayCropNameColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayCropNameColumn");
        public bool DisplayCropNameColumn
        {
            get { return GetValue(DisplayCropNameColumnProperty); }
            set { SetValue(DisplayCropNameColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplayVarietyNameColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplayVarietyNameColumn");
        public bool DisplayVarietyNameColumn
        {
            get { return GetValue(DisplayVarietyNameColumnProperty); }
            set { SetValue(DisplayVarietyNameColumnProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> DisplaySoilKindColumnProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("DisplaySoilKindColumn");
        public bool DisplaySoilKindColumn
        {
            get { return GetValue(DisplaySoilKindColumnProperty); }
            set { SetValue(DisplaySoilKindColumnProperty, value); }
        }

        /// <summary>
        /// Plain bool stored under its own name; it does not read or change PVPlotKinds or
        /// IsUndersownCrop.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> IsPrintingWithoutUndersownCropProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("IsPrintingWithoutUndersownCrop");
        public bool IsPrintingWithoutUndersownCrop
        {
            get { return GetValue(IsPrintingWithoutUndersownCropProperty); }
            set { SetValue(IsPrintingWithoutUndersownCropProperty, value); }
        }

        /// <summary>
        /// Separate from FertiPlotCropIds; the class does not tie this flag to whether that list
        /// has items.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> IsFertiPlotRequiredProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("IsFertiPlotRequired");
        public bool IsFertiPlotRequired
        {
            get { return GetValue(IsFertiPlotRequiredProperty); }
            set { SetValue(IsFertiPlotRequiredProperty, value); }
        }

        /// <summary>
        /// Guid list of its own, distinct from CropIds and FertiVarietyIds.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> FertiPlotCropIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("FertiPlotCropIds");
        public IList<Guid> FertiPlotCropIds
        {
            get { return GetValue(FertiPlotCropIdsProperty); }
            set { SetValue(FertiPlotCropIdsProperty, value); }
        }

        /// <summary>
        /// String, whereas IsletCode above is a nullable int; the two are stored under different
        /// names.
        /// </summary>
        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, string> IsletANCodeProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, string>("IsletANCode");
        public string IsletANCode
        {
            get { return GetValue(IsletANCodeProperty); }
            set { SetValue(IsletANCodeProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, string> BlockNumberProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, string>("BlockNumber");
        /// <summary>
        /// N° d'Ilot CAP de la parcelle
        /// </summary>
        public string BlockNumber
        {
            get { return GetValue(BlockNumberProperty); }
            set { SetValue(BlockNumberProperty, value); }
        }

        /// <summary>
        /// Guid list stored and replaced the same way as the other Id lists.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid> SpecificationIdsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, Guid>("SpecificationIds");
        public IList<Guid> SpecificationIds
        {
            get { return GetValue(SpecificationIdsProperty); }
            set { SetValue(SpecificationIdsProperty, value); }
        }

        /// <summary>
        /// Reference descriptor: its type arguments pair the stored entity type
        /// LookupPlotModalRightType with the view type LookupPlotModalRightTypeView that the getter
        /// returns.
        /// </summary>
        public static readonly EntityReferenceProperty<T, LookupPlotFilterView<T>, LookupPlotModalRightType, LookupPlotModalRightTypeView> ModalRightTypeProperty = new EntityReferenceProperty<T, LookupPlotFilterView<T>, LookupPlotModalRightType, LookupPlotModalRightTypeView>("ModalRightType");
        public LookupPlotModalRightTypeView ModalRightType
        {
            // Read-only here: the property has no setter, so assigning it is not possible through
            // this property.
            get => GetValue(ModalRightTypeProperty);
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> IsFertiActionSelectorProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("IsFertiActionSelector");
        /// <summary>
        /// True si le sélecteur de parcelle agronomique est utilisé dans action Fumure (affichage spécifiq)
        /// </summary>
        public bool IsFertiActionSelector
        {
            get { return GetValue(IsFertiActionSelectorProperty); }
            set { SetValue(IsFertiActionSelectorProperty, value); }
        }

        public static readonly EntityValueProperty<T, LookupPlotFilterView<T>, bool> KeepPVPlotKindIdsProperty = new EntityValueProperty<T, LookupPlotFilterView<T>, bool>("KeepPVPlotKindIds");
        /// <summary>
        /// True si on considere les parcelles avec le flag affiché sinon on affiche tous les objets.
        /// </summary>
        public bool KeepPVPlotKindIds
        {
            get { return GetValue(KeepPVPlotKindIdsProperty); }
            set { SetValue(KeepPVPlotKindIdsProperty, value); }
        }

        /// <summary>
        /// Unlike the other lists, items are EntityKey values rather than Guid.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, EntityKey> GroupsProperty = new EntityListPrimitiveProperty<T, LookupPlotFilterView<T>, EntityKey>("Groups");
        public IList<EntityKey> Groups
        {
            get { return GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        /// <summary>
        /// Exposes the MainCrop flag of PVPlotKinds as a short, 1 when set and 0 when not, and has
        /// no descriptor of its own.
        /// </summary>
        public short IsMainCrop
        {
            // Masks PVPlotKinds with the flag and compares to the flag, so if the flag had several
            // bits all of them would have to be set; with PVPlotKinds = MainCrop | SecondaryCrop
            // this returns 1.
            get => (short)(((PVPlotKinds & PVPlotKinds.MainCrop) == PVPlotKinds.MainCrop) ? 1 : 0);
            set
            {
                // Only 0 and 1 act: 0 clears the flag, 1 sets it, and any other value such as 2 or
                // -1 leaves PVPlotKinds unchanged. Each compound assignment reads PVPlotKinds,
                // combines it, then writes it back through SetValue, so other flags survive;
                // clearing MainCrop from MainCrop | SecondaryCrop leaves SecondaryCrop.
                if (value == 0)
                    PVPlotKinds &= ~PVPlotKinds.MainCrop;
                else if(value == 1)
                    PVPlotKinds |= PVPlotKinds.MainCrop;
            }
        } 
        
        /// <summary>
        /// Same 0/1 projection as IsMainCrop, applied to the SecondaryCrop flag.
        /// </summary>
        public short IsSecondaryCrop 
        {
            // Returns 1 only when the SecondaryCrop bits are all present in PVPlotKinds, else 0.
            get => (short)(((PVPlotKinds & PVPlotKinds.SecondaryCrop) == PVPlotKinds.SecondaryCrop) ? 1 : 0 );
            set
            {
                // Values other than 0 or 1 are ignored; the write goes through the PVPlotKinds
                // setter, so it lands in the same stored value IsMainCrop reads.
                if (value == 0)
                    PVPlotKinds &= ~PVPlotKinds.SecondaryCrop;
                else if(value == 1)
                    PVPlotKinds |= PVPlotKinds.SecondaryCrop;
            }
        }

        /// <summary>
        /// Same 0/1 projection, applied to the UndersownCrop flag; it is not linked to
        /// IsPrintingWithoutUndersownCrop.
        /// </summary>
        public short IsUndersownCrop
        {
            // With PVPlotKinds = MainCrop | UndersownCrop this returns 1; with only MainCrop it
            // returns 0.
            get => (short)(((PVPlotKinds & PVPlotKinds.UndersownCrop) == PVPlotKinds.UndersownCrop) ? 1 : 0);
            set
            {
                // As in the other two setters, 0 clears, 1 sets, and any other short leaves the
                // enum as it was.
                if (value == 0)
                    PVPlotKinds &= ~PVPlotKinds.UndersownCrop;
                else if (value == 1)
                    PVPlotKinds |= PVPlotKinds.UndersownCrop;
            }
        }
    }
}
