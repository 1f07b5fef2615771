/*
 * Binds a Variety entity to an editable view and links a local variety to a national one. A static
 * constructor subscribes three handlers. Validation runs the crop rule for required fields. A Name
 * change with no NationalId looks up a public variety by name and species, then adopts its id,
 * code, species and default PAC specification. A NationalId change fills in Name or Code when
 * either is still empty. SiexCode and ReferentialForeground are computed on each read, and each
 * queries LookupVarietyDataProvider through Module for the national variety.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class VarietyView : EntityViewBase<Variety>
    {
        /// <summary>
        /// Descriptor for the view instance as a whole; its Validating event is where the static
        /// constructor attaches the entity-level checks.
        /// </summary>
        public static readonly EntityInstanceProperty<Variety, VarietyView> VarietyViewInstance = new EntityInstanceProperty<Variety, VarietyView>();

        public static readonly EntityValueProperty<Variety, VarietyView, Guid> IdProperty = new EntityValueProperty<Variety, VarietyView, Guid>("Id");

        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public static readonly EntityValueProperty<Variety, VarietyView, int> BotanicalSpeciesIdProperty = new EntityValueProperty<Variety, VarietyView, int>("BotanicalSpeciesId");

        public int BotanicalSpeciesId
        {
            get { return GetValue(BotanicalSpeciesIdProperty); }
            set { SetValue(BotanicalSpeciesIdProperty, value); }
        }

        public static readonly EntityValueProperty<Variety, VarietyView, string> CodeProperty = new EntityValueProperty<Variety, VarietyView, string>("Code");

        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        public static readonly EntityValueProperty<Variety, VarietyView, short> IsVisibleProperty = new EntityValueProperty<Variety, VarietyView, short>("IsVisible");

        public short IsVisible
        {
            get { return GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public static readonly EntityValueProperty<Variety, VarietyView, string> NameProperty = new EntityValueProperty<Variety, VarietyView, string>("Name");

        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// C# runs all static field initializers before this body, so NationalIdProperty, declared
        /// further down, already exists when its Changed event is subscribed here. Each handler is
        /// static and attached once per type, so it acts only through e.EntityView.
        /// </summary>
        static VarietyView()
        {
            VarietyViewInstance.Validating += VarietyViewInstance_Validating;
            NameProperty.Changed += NameProperty_Changed;
            NationalIdProperty.Changed += NationalIdProperty_Changed;
        }

        static void VarietyViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Variety, VarietyView> e)
        {

            // A fresh result holds only this rule's findings. It is merged into the event's result
            // only when it has violations, so a clean check adds nothing.
            BusinessResult verificationResult = new BusinessResult();

            //Vérfication des champs obligatoires d'une variété
            new CropRule().CheckRequiredVarietyField(e.EntityView.UpdatingEntity, verificationResult);
            if (verificationResult.HasViolations())
            {
                e.BusinessResult.Merge(verificationResult);
            }
        }
        /// <summary>
        /// Changed on this descriptor is handled by NationalIdProperty_Changed, and the Name
        /// handler sets the property from a lookup result.
        /// </summary>
        public static readonly EntityValueProperty<Variety, VarietyView, Guid?> NationalIdProperty = new EntityValueProperty<Variety, VarietyView, Guid?>("NationalId");

        // Evénement déclenché à la modification de la propriété Name
        // PV20-98 Si on a un nom et que l'on n'est pas en monosite on filtre les variétés sur le nom.
        // On affecte a la variété nationale correspondante.
        static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Variety, VarietyView, string> e)
        {
            // The lookup runs only when the solution is not MONOSITE, no national variety is
            // linked yet and the new name is non-empty. Clearing the name, or editing it after a
            // link exists, does nothing.
            if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.MONOSITE &&
                e.EntityView.NationalId.IsNullOrEmpty() &&
                !string.IsNullOrEmpty(e.CurrentValue))
            {
                LookupVarietyDataProvider provider = e.EntityView.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);

                LookupVarietyFilter varietyFilter = new LookupVarietyFilter();
                // The filter asks for public data at the ALL loading level, matching the typed
                // name within the view's current botanical species.
                varietyFilter.LoadingLevel = LoadingLevel.ALL;
                varietyFilter.DataKinds = DataKinds.Public;
                varietyFilter.FilterValue = e.CurrentValue;
                varietyFilter.BotanicalSpeciesId = e.EntityView.BotanicalSpeciesId;

                BusinessResult<List<LookupVariety>> result = provider.GetEntities(varietyFilter);
                // CheckBusinessResult is called on the result before its Value is read.
                e.EntityView.CheckBusinessResult(result);

                // Only the first returned match is used, and when none is found the view is left
                // unchanged.
                LookupVariety variety = result.Value.FirstOrDefault();

                if (variety != null)
                {
                    // The match's id, code, species and default PAC specification are copied
                    // together, so the local variety mirrors the national one it is now linked to.
                    e.EntityView.NationalId = variety.Id;
                    e.EntityView.Code = variety.Code;
                    e.EntityView.BotanicalSpeciesId = variety.BotanicalSpecies.Id;
                    e.EntityView.DefaultPACSpecificationId = variety.DefaultPACSpecificationId;
                }
            }
        }
        //PV20-98 Si l'on a une variété nationale on affecte la variété locale
        static void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Variety, VarietyView, Guid?> e)
        {
            // Clearing NationalId leaves the other fields as they are.
            if (!e.CurrentValue.IsNullOrEmpty())
            {
                // The national variety is fetched only if Name or Code is missing, so a fully
                // filled variety keeps its own values.
                if (string.IsNullOrEmpty(e.EntityView.Name) || string.IsNullOrEmpty(e.EntityView.Code))
                {
                    LookupVariety nationalVariety = e.EntityView.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity((Guid)e.CurrentValue);
                    if (nationalVariety != null)
                    {
                        // With no name, every field is taken from the national variety. When a
                        // name exists but the code is missing, the name is kept and the code,
                        // species and default PAC specification are copied. For example, Name set
                        // with Code empty gives the user's name with the national code.
                        if (string.IsNullOrEmpty(e.EntityView.Name))
                        {
                            e.EntityView.Name = nationalVariety.Name;
                            e.EntityView.Code = nationalVariety.Code;
                            e.EntityView.BotanicalSpeciesId = nationalVariety.BotanicalSpecies.Id;
                            e.EntityView.DefaultPACSpecificationId = nationalVariety.DefaultPACSpecificationId;
                        }
                        else if (string.IsNullOrEmpty(e.EntityView.Code))
                        {
                            e.EntityView.Code = nationalVariety.Code;
                            e.EntityView.BotanicalSpeciesId = nationalVariety.BotanicalSpecies.Id;
                            e.EntityView.DefaultPACSpecificationId = nationalVariety.DefaultPACSpecificationId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declared as depending on NationalId. A non-empty code on CuadernoInfo wins; otherwise
        /// the linked national variety is fetched and its SiexCode is used. The result is never
        /// null: it falls back to an empty string when neither source has a code or when Module is
        /// null.
        /// </summary>
        [DependOn("NationalId")]
        public string SiexCode
        {
            get
            {
                string siex = string.Empty;
                if (!string.IsNullOrEmpty(CuadernoInfo?.SiexCode))
                    siex = CuadernoInfo?.SiexCode;
                else if (!NationalId.IsNullOrEmpty() && Module != null)
                {
                    // This provider lookup runs again on every read of the property.
                    LookupVariety reference = Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity((Guid)NationalId);
                    if (!string.IsNullOrEmpty(reference?.SiexCode))
                        siex = reference.SiexCode;
                }
                return siex;
            }
        }

        /// <summary>
        /// Both change handlers fill this from the national variety, alongside Code and
        /// BotanicalSpeciesId.
        /// </summary>
        public static readonly EntityValueProperty<Variety, VarietyView, Guid?> DefaultPACSpecificationIdProperty = new EntityValueProperty<Variety, VarietyView, Guid?>("DefaultPACSpecificationId");

        public Guid? NationalId
        {
            get { return GetValue(NationalIdProperty); }
            set { SetValue(NationalIdProperty, value); }
        }
        public Guid? DefaultPACSpecificationId
        {
            get { return GetValue(DefaultPACSpecificationIdProperty); }
            set { SetValue(DefaultPACSpecificationIdProperty, value); }
        }
        public static readonly EntityReferenceProperty<Variety, VarietyView, VarietyCuadernoInfo, VarietyCuadernoInfoView> CuadernoInfoProperty = new EntityReferenceProperty<Variety, VarietyView, VarietyCuadernoInfo, VarietyCuadernoInfoView>("CuadernoInfo");

        public VarietyCuadernoInfoView CuadernoInfo
        {
            get { return GetValue(CuadernoInfoProperty); }
        }

        /// <summary>
        /// Returns the colour PVLookupHelper picks from the linked national variety's IsReferential
        /// and IsVisible flags. It returns "Black" when no NationalId is set or the lookup returns
        /// null, and it queries the provider on every read.
        /// </summary>
        public string ReferentialForeground
        {
            get {
                LookupVariety referential = null;
                if (!NationalId.IsNullOrEmpty())
                    referential = Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity((Guid)NationalId);
                if (referential != null)
                {
                    return PVLookupHelper.GetForeground(referential.IsReferential, referential.IsVisible);
                }
                else
                    return "Black";
            }
        }
    }
}
