/*
 * Wraps a FarmLabor entity for editing. It exposes its Description child view, reads the customer
 * id from the farm group lookup, and combines base, global-function and solution-mode rights. It
 * also picks an image from the labor kind and validates dates and required fields. Static
 * descriptors are shared by every view: the static constructor hooks Validating on the instance
 * descriptor once. Each constructed view hooks the kind Changed event, so a kind change runs
 * GetImageId and writes ThirdDescription.ImageId. DefaultPathImage also calls GetImageId each time
 * it is read, then falls back to a fixed icon key.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor
{
    /// <summary>
    /// FarmLaborView class
    /// </summary>
    public class FarmLaborView : ThirdView<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor>
    {
        #region properties

        /// <summary>
        /// Customer Id master data on FarmGroup
        /// </summary>
        [DependOn("Description.FarmGroupId")]
        public string CustomerId
        {
            get
            {
                // Stays empty when no farm group is chosen or the lookup returns null; the value
                // is recomputed from the lookup on every read.
                string customerId = string.Empty;

                //If FarmGroupId is defined with a valid value
                if (this.Description.FarmGroupId != Guid.Empty)
                {
                    //Getting the CustomerId on FarmGroup
                    Lanlavik.PV.Common.Third.Farm.LookupFarmGroup farmGroup =
                        this.Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description)
                        .GetEntity(this.Description.FarmGroupId);

                    if (farmGroup != null)
                    {
                        customerId = farmGroup.CustomerId;
                    }
                }

                return customerId;
            }

            // The getter does not read this stored value; it always derives the id from the
            // current farm group.
            set { this.SetValue(FarmLaborView.CustomerIdProperty, value); }
        }

        #endregion properties

        #region Constructor

        /// <summary>
        /// Static field initializers run before this body, so FarmLaborViewInstance, declared
        /// further down, is already assigned when the handler is attached.
        /// </summary>
        static FarmLaborView()
        {
            // The validating handler acts on e.EntityView, so it is attached once to the static
            // descriptor.
            FarmLaborViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView>>(FarmLaborViewInstance_Validating);
        }

        /// <summary>
        /// Farm Labor Constructor
        /// </summary>
        public FarmLaborView()
        {
            // This handler is attached to a static property descriptor, so every constructed view
            // adds its own subscription to the shared event.
            // The Changed event is raised for any description view, so the handler filters on its
            // own Description.
            FarmLaborDescriptionView.FarmLaborKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Third.FarmLabor.FarmLaborDescription, FarmLaborDescriptionView, FarmLaborKinds>>(FarmLaborKindProperty_Changed);
        }

        /// <summary>
        /// [TFS#402] - Réactivation du contrôle des champs obligatoires en cas de modification d'une ressource existante
        /// Instance validating event
        /// </summary>
        /// <param name="sender">Object which had sent event</param>
        /// <param name="e">EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView>e.</param>
        private static void FarmLaborViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView> e)
        {
            // Collects only the required-field violations from FarmLaborRule; date violations go
            // straight into e.BusinessResult and the two are joined at the end.
            BusinessResult result = new BusinessResult();

            //Check only between date
            if (e.EntityView.Description.UpdatingEntity.EndingDate.HasValue)
            {
                // Traced cases: end set and start missing gives EndDateOnlyError on both fields;
                // both set with start after end gives the date errors; a start with no end, or no
                // dates at all, skips the date check.
                if (e.EntityView.Description.UpdatingEntity.StartingDate.HasValue)
                {
                    // Lifted comparison on two nullable dates that both have values here; equal
                    // dates pass, a start one day after the end is flagged.
                    if (e.EntityView.Description.UpdatingEntity.StartingDate > e.EntityView.Description.UpdatingEntity.EndingDate)
                    {
                        // The path walks entity, Description property, the description child
                        // entity, then the field, so the violation lands on the form field; both
                        // dates are flagged so both show the error.
                        e.BusinessResult.EntitiesRef[e.EntityView.UpdatingEntity].PropertiesRef["Description"].EntityChildRef[e.EntityView.UpdatingEntity.Description].PropertiesRef["StartingDate"].Violations.Add(BusinessErrorKindsPV.FieldRef.DateToDate, BusinessViolationLevel.Error, "Common.Message.StartingDateError");
                        e.BusinessResult.EntitiesRef[e.EntityView.UpdatingEntity].PropertiesRef["Description"].EntityChildRef[e.EntityView.UpdatingEntity.Description].PropertiesRef["EndingDate"].Violations.Add(BusinessErrorKindsPV.FieldRef.DateToDate, BusinessViolationLevel.Error, "Common.Message.EndingDateError");
                    }
                }
                else
                {
                    e.BusinessResult.EntitiesRef[e.EntityView.UpdatingEntity].PropertiesRef["Description"].EntityChildRef[e.EntityView.UpdatingEntity.Description].PropertiesRef["StartingDate"].Violations.Add(BusinessErrorKindsPV.FieldRef.DateToDate, BusinessViolationLevel.Error, "Common.Message.EndDateOnlyError");
                    e.BusinessResult.EntitiesRef[e.EntityView.UpdatingEntity].PropertiesRef["Description"].EntityChildRef[e.EntityView.UpdatingEntity.Description].PropertiesRef["EndingDate"].Violations.Add(BusinessErrorKindsPV.FieldRef.DateToDate, BusinessViolationLevel.Error, "Common.Message.EndDateOnlyError");
                }
            }
            FarmLaborRule flr = new FarmLaborRule();
            // The required fields depend on the farm group resource kind from the function manager
            // display info; violations are added to the local result, not to e.BusinessResult.
            flr.CheckRequiredFields(e.EntityView.UpdatingEntity, FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "21").FarmGroupResourceKind, result);

            FarmLaborCollection farmLaborCollection = new FarmLaborCollection();
            farmLaborCollection.Add(e.EntityView.UpdatingEntity);
            // Merging last adds the required-field violations alongside the date violations
            // already recorded.
            e.BusinessResult.Merge(result);
        }
        #endregion

        #region PropertyDescription view

        /// <summary>
        /// Customer.
        /// </summary>
        public static readonly ViewValueProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView, string> CustomerIdProperty = new ViewValueProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView
            , string>("CustomerId");

        /// <summary>
        /// Farm labor instance
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView> FarmLaborViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView>();

        /// <summary>
        /// Farm labor description.
        /// </summary>
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView, FarmLaborDescription, FarmLaborDescriptionView> DescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor, FarmLaborView
            , FarmLaborDescription, FarmLaborDescriptionView>("Description");

        #endregion PropertyDescription view

        #region ThirdView overrides

        /// <summary>
        /// Gets the user right type on this instance.
        /// </summary>
        [DependOn("ThirdDescription.Name")]
        [DependOn("ThirdDescription.FirstName")]
        [DependOn("Description.FarmGroupId")]
        public override RightType IsUserRight
        {
            get
            {

                // Traced cases: ReadWrite in customer mode returns the global function right;
                // ReadWrite outside it returns ReadWrite with a farm group, else ReadOnly. Below
                // ReadWrite: customer mode with a global other than ReadWrite returns the global;
                // otherwise the base right.
                RightType currentRight = base.IsUserRight;
                // Read on every evaluation of the getter, so a change to the global function right
                // shows up on the next read.
                RightType global = FunctionManager.Instance.GetFunction("139").RightType;
                CustomerKind solutionCustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
                if (currentRight == RightType.ReadWrite)
                {
                    // Customer mode : return right of global function
                    if (solutionCustomerKind == CustomerKind.CustomerMode)
                    {
                        return global;
                    }
                    // Farm mode : verify that the farm group may be updated for the current power user
                    if (Description.FarmGroupId != System.Guid.Empty)
                    {
                        return currentRight;
                    }
                    // Outside customer mode, a labor with no farm group chosen is downgraded to
                    // read-only even when the base right allows writing.
                    return RightType.ReadOnly;
                }
                // Current right is different from ReadWrite
                if (solutionCustomerKind == CustomerKind.CustomerMode && global != RightType.ReadWrite)
                {
                    // For example, a base right of ReadOnly in customer mode with a global right
                    // of Forbidden yields Forbidden.
                    return global;
                }
                return currentRight;
            }
        }

        /// <summary>
        /// Constant Forbidden for every instance, independent of IsUserRight and of the entity's
        /// state.
        /// </summary>
        public override RightType UrlAddressOverrideRightType
        {
            get
            {
                return RightType.Forbidden;
            }
        }

        #endregion ThirdView overrides

        #region Properties

        /// <summary>
        /// Name and first name of the farm labor, used as the image title
        /// </summary>
        [DependOn("ThirdDescription.Name")]
        [DependOn("ThirdDescription.FirstName")]
        public string TitleImage
        {
            get
            {
                // Null parts concatenate as empty, so a missing first name leaves the name
                // followed by a trailing space.
                string titleImage = this.ThirdDescription.Name + " " + this.ThirdDescription.FirstName;
                return titleImage;
            }
        }

        /// <summary>
        /// Default image resource of the farm labor.
        /// Returns the generic farm labor icon when no other resource is found
        /// </summary>
        protected override string DefaultPathImage
        {
            get
            {
                // The third's stored image resource is used only when the kind is set, the kind
                // lookup has no violations and yields an empty id, and ThirdDescription holds an
                // image id; every other case ends on the fallback key below.
                string resForResourcesImageDefaultPath = null;

                if (this.Description != null)
                {
                    if (this.Description.FarmLaborKind != FarmLaborKinds.Undefined)
                    {
                        //Get corresponding ImageId
                        BusinessResult businessResult = new BusinessResult();

                        Guid imageId = GetImageId(this.Description.FarmLaborKind, businessResult);

                        if (CheckBusinessResult(businessResult))
                        {
                            // The null-or-empty test on ThirdDescription.ImageId comes before the
                            // cast, so the cast to Guid runs only on a value that is present.
                            if (GuidHelper.IsNullOrEmpty(imageId) && this.Module != null && !GuidHelper.IsNullOrEmpty(ThirdDescription.ImageId))
                            {
                                resForResourcesImageDefaultPath = this.Module.InstanceFor<Lanlavik.PV.Common.UIEntityForm.ImageDataProvider>(Lanlavik.PV.Common.UIEntityForm.ImageDataProvider.ContextDescription).KeyToImage((Guid)ThirdDescription.ImageId).IdResource;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(resForResourcesImageDefaultPath))
                {
                    // Fallback resource key used whenever no image resource was resolved above,
                    // including when Description is null or the kind is Undefined.
                    resForResourcesImageDefaultPath = "IconeMainDOeuvre";
                }
                return resForResourcesImageDefaultPath;
            }
        }

        /// <summary>
        /// IsUser right in the Resource.
        /// </summary>
        [DependOn("IsUser")]
        public RightType LoginRightType
        {
            get
            {
                RightType rightType;
                // Recomputed when IsUser changes, per the DependOn attribute: a user gets
                // ReadWrite on the login, anyone else ReadOnly.
                if (!IsUser)
                {
                    rightType = RightType.ReadOnly;
                }
                else
                {
                    rightType = RightType.ReadWrite;
                }
                return rightType;
            }
        }

        #endregion Properties

        #region "Image Management"

        private void FarmLaborKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborDescription, FarmLaborDescriptionView, FarmLaborKinds> e)
        {
            // Only changes raised for this view's own Description are handled.
            if (e.EntityView == this.Description)
            {
                Guid imageId;

                BusinessResult businessResult = new BusinessResult();

                imageId = GetImageId(e.CurrentValue, businessResult);

                // The image id is written only when it is non-empty and no violations were
                // recorded; otherwise ThrowBusinessResult is called with the result.
                if (!businessResult.HasViolations() && !GuidHelper.IsNullOrEmpty(imageId))
                {
                    // ThirdDescription is put into edit before ImageId is assigned.
                    ThirdDescription.BeginEdit();
                    ThirdDescription.ImageId = imageId;
                }
                else
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }

        /// <summary>
        /// Returns Guid.Empty when Module is null or loading the kind list reports violations;
        /// otherwise returns the ImageId of the lookup entry keyed by the kind.
        /// </summary>
        public Guid GetImageId(FarmLaborKinds farmLaborKind, BusinessResult businessResult)
        {
            Guid imageId = Guid.Empty;

            if (this.Module != null)
            {

                LookupFarmLaborKindDataProvider lfLKDP = this.Module.InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription);
                LookupFarmLaborKindFilter lfLKF = new LookupFarmLaborKindFilter();
                lfLKF.LoadingLevel = LoadingLevel.Full;
                // The returned entities are discarded; only the business result of this full load
                // decides whether the single lookup below runs.
                lfLKDP.GetEntities(lfLKF, out businessResult);

                if (!businessResult.HasViolations())
                {
                    // The lookup key is the kind's string value parsed as an invariant-culture
                    // integer; a string that is not numeric makes Convert.ToInt32 throw a
                    // FormatException.
                    imageId = this.Module.InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription).GetEntity(Convert.ToInt32(EnumHelperPV.StringValueOf(farmLaborKind), CultureInfo.InvariantCulture)).ImageId;
                }
            }
            return imageId;
        }

        #endregion

        /// <summary>
        /// Description of farm labor.
        /// </summary>
        public FarmLaborDescriptionView Description
        {
            get
            {
                // Read through the shared DescriptionProperty descriptor; DefaultPathImage tests
                // the result for null before using it.
                return this.GetValue(FarmLaborView.DescriptionProperty);
            }
        }
    }
}
