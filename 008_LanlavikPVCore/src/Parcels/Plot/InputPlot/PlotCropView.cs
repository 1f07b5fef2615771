/*
 * Wraps a PlotCrop entity for editing and adds computed display values: labels, icon ids, access
 * rights, pasture age and sowing week. Crop details come from one LookupCropDataProvider, created
 * lazily and shared by the next-crop getters, GetBotanicalSpeciesCode and GetLookupCrop. DependOn
 * attributes tie each computed property to the stored properties it reads, so a change to one
 * refreshes the other. The constructor wires the property events: a negative objective yield
 * records a business error, dropping the attachment clears the next crop, and changing the next
 * crop moves a Main or Ground attachment to Intermediate. SetPropertiesWithoutEdit copies a whole
 * PlotCrop into the view through SetValueWithoutEdit instead of the public setters.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Data;
using System.Globalization;


namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    /// <summary>
    /// Classe de gestion de la vue sur l'entité 'Culture de la parcelle'
    /// </summary>
    public partial class PlotCropView : EntityViewBase<PlotCrop>
    {
        /// <summary>
        /// Cache for the crop lookup provider. It stays null until the LookupCropDataProvider
        /// property is first read, then holds that instance for the life of the view.
        /// </summary>
        private LookupCropDataProvider _lookupCropDataProvider;

        /// <summary>
        /// Paramètres associés à la parcelle
        /// </summary>
        public static PlotSettings PlotSettings => SettingsManager.GetSettings<PlotSettings>();
        /// <summary>
        /// Aspect de la culture suivante
        /// </summary>
        [DependOn(nameof(NextCropId))]
        public Aspect NextCropAspect
        {
            get
            {
                // A next crop id that is null or empty gives no aspect, and no lookup is made.
                if(NextCropId.IsNullOrEmpty())
                {
                    return null;
                }
                LookupCrop lookupCrop = this.LookupCropDataProvider.GetEntity(NextCropId.Value);
                // An id that matches no lookup crop also gives a null aspect, so callers must
                // handle null in both cases.
                if (lookupCrop != null)
                    return Module.InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).AspectFromId(
                        lookupCrop.AspectId.Value, true);
                return null;
            }
        }
        /// <summary>
        /// Nom de la culture suivante
        /// </summary>
        [DependOn(nameof(NextCropId))]
        public string NextCropName
        {
            get
            {
                LookupCrop lookupCrop = null;
                // Only HasValue is checked here, so a missing id and an id with no matching lookup
                // crop both give an empty name rather than null.
                if (this.NextCropId.HasValue)
                {
                    lookupCrop = this.LookupCropDataProvider.GetEntity(this.NextCropId.Value);
                }
                return lookupCrop != null ? lookupCrop.Name : string.Empty;
            }
        }
        /// <summary>
        /// Libellé de la variété de la culture
        /// </summary>
        public String VarietyName
        {
            get
            {
                // With no variety id the label is an empty string. Otherwise the name comes from
                // the variety provider looked up by its Description context.
                if (!this.VarietyId.IsNullOrEmpty())
                    return Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(this.VarietyId.Value).Name;
                else
                    return "";
            }
        }
        /// <summary>
        /// Détermine si la culture suivante est modifiable ou non en fonction de son état
        /// </summary>
        [DependOn(nameof(AttachmentKind))]
        public RightType NextCropOverrideRightType => (this.AttachmentKind == AttachmentKind.Dropped) ? RightType.Deny : RightType.ReadWrite;

        /// <summary>
        /// Détermine si la culture suivante est modifiable ou non en fonction de son type
        /// </summary>
        [DependOn(nameof(AttachmentKind))]
        [DependOn(nameof(PVPlotKind))]
        public RightType CellNextCropOverrideRightType
        {
            get
            {
                // A Dropped attachment denies editing before the plot kind is read. Otherwise only
                // Main gets ReadWrite: a Secondary crop that is not dropped gets Deny.
                if (AttachmentKind == AttachmentKind.Dropped)
                    return RightType.Deny;

                return PVPlotKind != PVPlotKinds.Main ? RightType.Deny : RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Libellé de la nature (Principale, Secondaire, etc.)
        /// </summary>
        [DependOn(nameof(PVPlotKind))]
        public string PVPlotKindLabel
        {
            get
            {
                // Each listed kind maps to a resource key under Core.Parcels.Plot.InputPlotForm.
                // Any other value gives an empty label.
                switch (this.PVPlotKind)
                {
                    case PVPlotKinds.Main:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.MainCrop");
                    case PVPlotKinds.Secondary:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SecondaryCrop");
                    case PVPlotKinds.PreviousUndersown:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PreviousUndersownCrop");
                    case PVPlotKinds.NextUndersown:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NextUndersownCrop");
                    case PVPlotKinds.Trace:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Trace");
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Libellé de la nature (Principale, Secondaire, etc.) (plus long)
        /// </summary>
        [DependOn(nameof(PVPlotKind))]
        public string LongPVPlotKindLabel
        {
            get
            {
                return PlotRule.GetLongPVPlotKindLabel(this.PVPlotKind);
            }
        }


        /// <summary>
        /// Identifiant de l'image de la nature (Principale, Secondaire, etc.)
        /// </summary>
        [DependOn(nameof(PVPlotKind))]
        public string PVPlotKindImageId
        {
            get
            {
                // Main has no case of its own and falls to the default, so Main and any unlisted
                // kind share the main-plot icon.
                switch (this.PVPlotKind)
                {
                    case PVPlotKinds.Secondary:
                        return "IconeParcelleSecondaire";
                    case PVPlotKinds.PreviousUndersown:
                        return "IconeParcellePrecedente";
                    case PVPlotKinds.NextUndersown:
                        return "IconeParcelleSuivante";
                    case PVPlotKinds.Trace:
                        return "IconeTrace";
                    default:
                        return "IconeParcellePrincipale";
                }
            }
        }

        /// <summary>
        /// Type de  culture
        /// </summary>
        [DependOn(nameof(PVPlotKindId))]
        public PVPlotKinds PVPlotKind
        {
            // Maps the stored integer id onto PVPlotKinds. The properties above depend on
            // PVPlotKind, which in turn depends on PVPlotKindId, so a change to the id reaches all
            // of them.
            get { return (PVPlotKinds)this.PVPlotKindId.Value; }
        }

        [DependOn(nameof(AttachmentKind))]
        public string SowingDateToolTipEnabled
        {
            get
            {
                // The result is the text "True" or "False", not a bool. It is "True" only when the
                // attachment is Dropped and the rights entry with code "196" is not Deny.
                if (AttachmentKind == AttachmentKind.Dropped && FunctionManager.Instance.GetFunction("196").RightType != RightType.Deny)
                    return "True";
                else
                    return "False";
            }
        }

        [DependOn(nameof(CropId))]
        public RightType PastureAgeRightType
        {
            get
            {
                // With no crop the pasture age field is denied. With a crop it is editable only
                // when the botanical species code equals "ZDU". An unknown crop gives a null code,
                // which does not match, so it is also denied.
                if (CropId.IsNullOrEmpty())
                    return RightType.Deny;

                if (this.GetBotanicalSpeciesCode() == "ZDU")
                    return RightType.ReadWrite;
                else
                    return RightType.Deny;
            }
        }

        [DependOn(nameof(SowingDate))]
        public string PastureAge
        {
            get
            {
                // No sowing date, or one later than today when compared by day, gives an empty
                // string, so an age is never shown for a future sowing.
                if (this.SowingDate == null || this.SowingDate.Value.IsGreaterThan(DateTime.Now,DateComparisonType.Day))
                    return String.Empty;
                int pastureAge = PlotRule.CalculatePastureAge(this.SowingDate.Value, DateTime.Now);
                // Ages below 1 and exactly 1 use the singular resource with a text argument ("< 1"
                // or "1"). Larger ages use the plural resource with the integer: an age of 3
                // formats PastureAgePlural with 3.
                if (pastureAge < 1)
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PastureAge", "< 1");
                if (pastureAge == 1)
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PastureAge", "1");
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PastureAgePlural", pastureAge);
            }
        }

        [DependOn(nameof(CropId))]
        [DependOn(nameof(PVPlotKind))]
        [DependOn(nameof(AttachmentKind))]
        public RightType GrazedByDairyCowsRightType
        {
            get
            {

                // The checks run in order and the first Deny wins: a Dropped attachment, a plot
                // kind other than Main or Secondary, the rights entry with code "10486" set to
                // Deny, then the dairy-cow grazing setting turned off.
                if (this.AttachmentKind == AttachmentKind.Dropped)
                    return RightType.Deny;

                if ((this.PVPlotKind != PVPlotKinds.Main) && (this.PVPlotKind != PVPlotKinds.Secondary))
                    return RightType.Deny;

                if (FunctionManager.Instance.GetFunction("10486").RightType == RightType.Deny)               
                    return RightType.Deny;

                if (!PlotSettings.IsDairyCowsGrazingPressureManaged)
                    return RightType.Deny;

                // Once past the Deny checks, a missing crop or a Ground attachment allows only
                // reading. Example: a Main plot with a crop, an Intermediate attachment, the right
                // granted and the setting on gives ReadWrite, while the same plot with a Ground
                // attachment gives Read.
                if (!CropId.HasValue || (AttachmentKind == AttachmentKind.Ground))
                {
                    return RightType.Read;
                }
                else
                {
                    return RightType.ReadWrite;
                }
            }
        }

        /// <summary>
        /// The margin follows GrazedByDairyCowsRightType. It is zero when that right is Deny and
        /// otherwise pulls the panel 20 units to the left.
        /// </summary>
        [DependOn(nameof(CropId))]
        [DependOn("PlotSettings.IsDairyCowsGrazingPressureManaged")]
        [DependOn(nameof(AttachmentKind))]
        public Thickness MainAndSecondaryPlotTabPanelMargin
        {
            get
            {
                if (GrazedByDairyCowsRightType == RightType.Deny)
                    return new Thickness(0, 0, 0, 0);
                else return new Thickness(-20, 0, 0, 0);
            }
        }

        [DependOn(nameof(SowingDate))]
        public string SowingWeek
        {
            get
            {
                // The week number comes from DateHelper using the current culture. It is then
                // padded to two digits with the invariant culture, so week 7 is passed to the Week
                // resource as "07".
                if (!this.SowingDate.HasValue)
                    return String.Empty;
                else
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Week", String.Format(CultureInfo.InvariantCulture, "{0:00}", DateHelper.GetWeekOfYear(this.SowingDate.Value, CultureInfo.CurrentCulture)));
            }
        }
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public PlotCropView()
        {
            // The handler checks each proposed objective yield before it is applied.
            ObjectiveYieldProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<PlotCrop, PlotCropView, decimal?>>(ObjectiveYieldProperty_Changing);
            // YieldUnitId and ResidueYieldUnitId are marked as not nullable on their shared
            // property descriptors.
            YieldUnitIdProperty.IsNullable = false;
            ResidueYieldUnitIdProperty.IsNullable = false;
            // These two handlers work together. Setting AttachmentKind to Dropped clears
            // NextCropId. If that raises the NextCropId handler, it sees Dropped, which is neither
            // Main nor Ground, so the attachment is left as it is and the handlers do not undo
            // each other.
            NextCropIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?>>(NextCropIdProperty_Changed);
            AttachmentKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, AttachmentKind>>(AttachmentKindProperty_Changed);
        }

        private void ObjectiveYieldProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotCrop, PlotCropView, decimal?> e)
        {
            decimal? proposedValue = e.ProposedValue;
            // Only a negative value is flagged. Null and zero pass, while -5 adds an Error-level
            // violation under ObjectiveYield for this entity in the business result.
            if (proposedValue.HasValue && proposedValue.Value < 0)
            {
                TranslatableBusinessViolationCollection violations = e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["ObjectiveYield"].Violations;
                violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Parcels.Plot.Message.NegativeObjectiveYieldError");
            }
        }


        private void AttachmentKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, AttachmentKind> e)
        {
            // A dropped crop keeps no next crop.
            if (AttachmentKind == AttachmentKind.Dropped)
                NextCropId = null;
        }

        private void NextCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?> e)
        {
            // Any change to the next crop, including clearing it, moves a Main or Ground
            // attachment to Intermediate. Other attachment kinds are left as they are.
            if (this.AttachmentKind == AttachmentKind.Main || this.AttachmentKind == AttachmentKind.Ground)
            {
                this.AttachmentKind = AttachmentKind.Intermediate;
            }
        }

        /// <summary>
        /// Code de l'espèce botanique de la culture associée à la vue
        /// </summary>
        public string GetBotanicalSpeciesCode()
        {
            // Returns null for a null or empty crop id, and also when the lookup finds no crop.
            if (GuidHelper.IsNullOrEmpty(this.CropId))
                return null;

            LookupCrop lookupCrop = this.LookupCropDataProvider.GetEntity(this.CropId.Value);

            return lookupCrop == null ? null : lookupCrop.BotanicalSpeciesCode;
        }

        public LookupCrop GetLookupCrop()
        {

            // Only null is rejected here. Unlike GetBotanicalSpeciesCode, an empty Guid still goes
            // on to a lookup.
            if (this.CropId == null) return null;

            var lookupCropDataProvider = this.LookupCropDataProvider;
            // Loads the one crop through a filtered query with full loading, available data only
            // and crop-family information. This differs from the single-id GetEntity calls used by
            // the other getters.
            BusinessResult<IEnumerable<LookupCrop>> result =
                lookupCropDataProvider.GetEntities(
                    new LookupCropFilter
                    {
                        IdsToLoad = new HashSet<Guid>() {this.CropId.Value},
                        LoadingLevel = LoadingLevel.Full,
                        DataKinds = DataKinds.Available,
                        CropInfoLevels = LookupCropInfoLevels.CropFamily
                    });
            this.CheckBusinessResult(result);

            // An empty or null result gives null. Otherwise the first loaded crop is returned.
            if (!result.Value.IsNullOrEmpty())
            {
                return result.Value.First();
            }

            return null;
        }

        /// <summary>
        /// CropDataProvider associé LookupCropDataProvider.Description
        /// </summary>
        public LookupCropDataProvider LookupCropDataProvider
        {
            // The provider is created on first access through Module.InstanceFor and then reused
            // for every later lookup by this view.
            get => _lookupCropDataProvider ??= Module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
        }

        /// <summary>
        /// Affecte les valeurs de PlotCrop dans la vue en évitant de déclencher la recalculation de cette dernière.
        /// Celle-ci devrait déjà avoir été faite dans l'entité passée en paramètre.
        /// </summary>
        /// <param name="crop"></param>
        public void SetPropertiesWithoutEdit(PlotCrop crop)
        {
            // The crop must not be null, since each of its members is read. Thirty values are
            // copied. AspectId, MainPlotId, PVPlotKindId and YieldHistory are not, so the view
            // keeps its own values for those.
            this.SetValueWithoutEdit(AttachmentKindProperty, crop.AttachmentKind);
            this.SetValueWithoutEdit(CropIdProperty, crop.CropId);
            this.SetValueWithoutEdit(VarietyIdProperty, crop.VarietyId);
            this.SetValueWithoutEdit(CropNameProperty, crop.CropName);
            this.SetValueWithoutEdit(NextCropIdProperty, crop.NextCropId);
            this.SetValueWithoutEdit(FertiCropIdProperty, crop.FertiCropId);
            this.SetValueWithoutEdit(IsCropPerennialProperty, crop.IsCropPerennial);
            this.SetValueWithoutEdit(PVPlotKindImageResourceIdProperty, crop.PVPlotKindImageResourceId);
            this.SetValueWithoutEdit(IsSowingDateLockedProperty, crop.IsSowingDateLocked);
            this.SetValueWithoutEdit(IsHarvestingDateLockedProperty, crop.IsHarvestingDateLocked);
            this.SetValueWithoutEdit(SowingDateProperty, crop.SowingDate);
            this.SetValueWithoutEdit(EstimatedSowingDateProperty, crop.EstimatedSowingDate);
            this.SetValueWithoutEdit(DestructionDateProperty, crop.DestructionDate);
            this.SetValueWithoutEdit(EstimatedDestructionDateProperty, crop.EstimatedDestructionDate);
            this.SetValueWithoutEdit(HarvestingDateProperty, crop.HarvestingDate);
            this.SetValueWithoutEdit(EstimatedHarvestingDateProperty, crop.EstimatedHarvestingDate);
            this.SetValueWithoutEdit(IsRealizedYieldLockedProperty, crop.IsRealizedYieldLocked);
            this.SetValueWithoutEdit(RealizedYieldProperty, crop.RealizedYield);
            this.SetValueWithoutEdit(RealizedYieldUnitIdProperty, crop.RealizedYieldUnitId);
            this.SetValueWithoutEdit(YieldUnitIdProperty, crop.YieldUnitId);
            this.SetValueWithoutEdit(ObjectiveYieldProperty, crop.ObjectiveYield);
            this.SetValueWithoutEdit(CropDestinationIdProperty, crop.CropDestinationId);
            this.SetValueWithoutEdit(BotanicalSpeciesIdProperty, crop.BotanicalSpeciesId);
            this.SetValueWithoutEdit(RegrowthIdProperty, crop.RegrowthId);
            this.SetValueWithoutEdit(ResiduesIdProperty, crop.ResiduesId);
            this.SetValueWithoutEdit(DestructionModeIdProperty, crop.DestructionModeId);
            this.SetValueWithoutEdit(IsGrazedByDairyCowsProperty, crop.IsGrazedByDairyCows);
            this.SetValueWithoutEdit(ResidueYieldProperty, crop.ResidueYield);
            this.SetValueWithoutEdit(ResidueYieldUnitIdProperty, crop.ResidueYieldUnitId);
            this.SetValueWithoutEdit(IsExportedGrapeStalksProperty, crop.IsExportedGrapeStalks);
        }
    }
}
