/*
 * Wraps a farm entity for display and editing. Its description, farmers, PER, benefit, OAD,
 * characteristic, cuaderno and specification data are exposed through static property descriptors
 * and read with GetValue. Most computed getters turn function rights, the mobility mode, the farm
 * group size or the group's client kind into a RightType of None, Read or Write. The constructor
 * hooks the current-item events of the PER, benefit and OAD lists, so selecting a row copies its
 * harvest year id into the matching Current*HarvestYearId value. It also hooks instance
 * initialization to build CharacteristicValuesToDisplay. Getters that query lookup data providers
 * through the Module pass the BusinessResult to CheckBusinessResult and fall back to None or an
 * empty string when it failed.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm.OAD;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
    public class FarmView : ThirdView<Common.Third.Farm.Farm>
    {
        /// <summary>
        /// Registered with a literal name equal to the FarmGroupNameCellOverrideRightType property
        /// declared below, whereas the harvest year values use nameof, so renaming that property
        /// leaves this string unchanged.
        /// </summary>
        public static readonly ViewValueProperty<Common.Third.Farm.Farm, FarmView, RightType> FarmGroupNameCellOverrideRightTypeProperty = new ViewValueProperty<Common.Third.Farm.Farm, FarmView, RightType>("FarmGroupNameCellOverrideRightType");

        /// <summary>
        /// Holds the harvest year of the selected FarmPERs row; in this class it is written by
        /// FarmPERsProperty_CurrentItemChange.
        /// </summary>
        public static readonly ViewValueProperty<FarmView, System.Guid> CurrentHarvestYearIdProperty = new ViewValueProperty<FarmView, System.Guid>(nameof(CurrentHarvestYearId));

        /// <summary>
        /// Same pattern for the FarmBenefits list, written by
        /// FarmBenefitsProperty_CurrentItemChange.
        /// </summary>
        public static readonly ViewValueProperty<FarmView, System.Guid> CurrentBenefitHarvestYearIdProperty = new ViewValueProperty<FarmView, System.Guid>(nameof(CurrentBenefitHarvestYearId));

        /// <summary>
        /// Same pattern for the FarmOADs list, written by FarmOADsProperty_CurrentItemChange.
        /// </summary>
        public static readonly ViewValueProperty<FarmView, System.Guid> CurrentOADHarvestYearIdProperty = new ViewValueProperty<FarmView, System.Guid>(nameof(CurrentOADHarvestYearId));

        /// <summary>
        /// Its Initialized event, subscribed in the constructor, triggers the build of
        /// CharacteristicValuesToDisplay.
        /// </summary>
        public static readonly EntityInstanceProperty<Common.Third.Farm.Farm, FarmView> FarmViewInstance = new EntityInstanceProperty<Common.Third.Farm.Farm, FarmView>();

        /// <summary>
        /// Reference descriptors map one related entity to one view and list descriptors map a
        /// collection to a ListView; the string names the entity member each descriptor is bound
        /// to.
        /// </summary>
        public static readonly EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, FarmDescription, FarmDescriptionView> FarmDescriptionProperty = new EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, FarmDescription, FarmDescriptionView>("Description");

        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, Farmer, FarmerView> FarmerIdsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, Farmer, FarmerView>("FarmerIds");

        /// <summary>
        /// FarmPERs, FarmBenefits and FarmOADs are the three lists whose CurrentItemChange events
        /// the constructor subscribes to.
        /// </summary>
        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmPER, FarmPERView> FarmPERsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmPER, FarmPERView>("FarmPERs");

        public static readonly EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, FarmPLVH, FarmPLVHView> FarmPLVHProperty = new EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, FarmPLVH, FarmPLVHView>("FarmPLVH");

        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmBenefit, FarmBenefitView> FarmBenefitsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmBenefit, FarmBenefitView>("FarmBenefits");

        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmOAD, FarmOADView> FarmOADsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmOAD, FarmOADView>("FarmOADs");

        /// <summary>
        /// Source of the characteristic values that FarmViewInstance_Initialized hands to
        /// DataCharacteristicViewHelper.
        /// </summary>
        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, Common.Characteristic.DataCharacteristic, DataCharacteristicView> DataCharacteristicsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, Common.Characteristic.DataCharacteristic, DataCharacteristicView>(nameof(DataCharacteristics));

        public static readonly EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, CuadernoInfo, Core.Third.Farm.InputFarm.Cuaderno.CuadernoInfoView> CuadernoInfoProperty = new EntityReferenceProperty<Common.Third.Farm.Farm, FarmView, CuadernoInfo, Core.Third.Farm.InputFarm.Cuaderno.CuadernoInfoView>(nameof(CuadernoInfo));

        /// <summary>
        /// Each item's SpecificationId feeds the lookup in SpecificationNames.
        /// </summary>
        public static readonly EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmSpecification, FarmSpecificationView> SpecificationsProperty = new EntityListProperty<Common.Third.Farm.Farm, FarmView, FarmSpecification, FarmSpecificationView>(nameof(Specifications));

        /// <summary>
        /// A plain auto-property rather than a registered view value, so it stays null until the
        /// Initialized handler has run, unless it is set from outside.
        /// </summary>
        public Dictionary<System.Guid, DataCharacteristicView> CharacteristicValuesToDisplay { get; set; }

        /// <summary>
        /// Rebuilds the dictionary each time the instance raises Initialized; changes to
        /// DataCharacteristics between those events are not reflected in it.
        /// </summary>
        private void FarmViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Third.Farm.Farm, FarmView> e)
        {
            //Load read only values of characteristic to display
            this.CharacteristicValuesToDisplay = DataCharacteristicViewHelper.GetCharacteristicValuesToDisplay(this.DataCharacteristics);
        }

        /// <summary>
        /// True once the description reports at least one sync basket entry: a count of 0 gives
        /// false and a count of 3 gives true. It is declared dependent on that count.
        /// </summary>
        [DependOn("Description.SyncBasketCount")]
        public bool SyncBasketDetailsVisibility
        {
            get { return this.Description.SyncBasketCount > 0; }
        }

        /// <summary>
        /// Takes the right type of function "20" from the function manager and falls back to None
        /// when no function is registered under that key.
        /// </summary>
        public override RightType UrlAddressOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("20") != null)
                {
                    return FunctionManager.Instance.GetFunction("20").RightType;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Returns the third's name unchanged and is declared dependent on ThirdDescription.Name.
        /// </summary>
        [DependOn("ThirdDescription.Name")]
        public string TitleImage
        {
            get
            {
                return this.ThirdDescription.Name;
            }
        }

        /// <summary>
        /// Fixed image key returned as this view's default picture.
        /// </summary>
        protected override string DefaultPathImage
        {
            get { return "IconeExploitation"; }
        }

        /// <summary>
        /// Write only when the module reports exactly one farm in this farm's group; a group of
        /// three farms gives Read. It requires Module to implement IFarmsInfo, since the as cast
        /// otherwise yields null. It is declared dependent on IsSelected rather than on the group.
        /// </summary>
        [DependOn("IsSelected")]
        public RightType FarmGroupNameCellOverrideRightType
        {
            get
            {
                if ((this.Module as IFarmsInfo).GetFarmsCountInSameGroup(this.Description.FarmGroupId) == 1)
                {
                    return RightType.Write;
                }
                else
                {
                    return RightType.Read;
                }
            }
        }

        /// <summary>
        /// Could we change a customer (Fixed|Floating Fixed).
        /// 
        /// Do not consider nothing in condition.
        /// 
        /// Only consider condition on read. Condition of edit is dealted on transform.
        /// </summary>
        public static RightType OrganismClientKindRightType
        {
            // Static, so it reads only global state. A None right on function "139" wins first;
            // then the mobility mode decides: the advisor and farmer application modes give Read,
            // Idle gives Write and every other mode gives None.
            get
            {
                //Check only if user has able to modify farm
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "139"))
                {
                    return RightType.None;
                }

                if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ApplicationAdvisor ||
                   OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ApplicationFarmer)
                {
                    return RightType.Read;
                }
                else if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.Idle)
                {
                    return RightType.Write;
                }
                else
                {
                    return RightType.None;
                }
            }
        }


        [DependOn("Description.FarmGroupOrganismClientKind")]
        public RightType CustomerIdRightType
        {
            // The function right is tested before the description is read, so a user with no right
            // on function "139" gets None without FarmGroupOrganismClientKind being consulted.
            get
            {
                // #172037 - PV5 : Droit sur le client d'une fiche exploitation
                /* Droit sur "Propriétaire" (V2.0)
                 * Fonctionnement général : le mode "floating-fixed" est le mode standard dans TB ; le mode "fixed" sera un mode particulier, accessible avec des droits privilèges sur l'item de menu concerné.
                         * 
                 * Conditions :
                    0 - Droit d'afficher l'importateur
                    1 - TiersRecolte::OrganismClientKind = FixedFloatingFixed ou FixedFloatingOrganism ou CompleteFloatingOrganism
                    2 - TiersRecolte::OrganismClientKind = FixedFloatingOrganism ou CompleteFloatingOrganism
                    3 - TiersRecolte::OrganismClientKind = StandardFixed
                 * 
                 * Actions et états :
                    Bloqué - Condition 0 non satisfaite
                    Bloqué - Condition 0 satisfaite et Condition 1 non satisfaite
                    Autorisé - Condition 0 satisfaite et Condition 1 satisfaite
                 */
                if(FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "139"))
                {
                    return RightType.None;
                }

                // The three floating kinds allow Write and Standard_Fixed allows Read; any other
                // value makes this getter throw NotImplementedException.
                switch (this.Description.FarmGroupOrganismClientKind)
                {
                    case OrganismClientKinds.Complete_Fixed_Floating_Organism:
                    case OrganismClientKinds.Fixed_Floating_Fixed:
                    case OrganismClientKinds.Fixed_Floating_Organism:
                        return RightType.Write;
                    case OrganismClientKinds.Standard_Fixed:
                        return RightType.Read;
                    default:
                        throw new System.NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Loads lookup specifications with a default filter on each read, then asks
        /// FieldViewConsentHelper whether the third's national identification may consent. The
        /// result is Write if so, and None if not or if the lookup failed.
        /// </summary>
        [DependOn("ThirdDescription.NationalIdentification")]
        public RightType FieldViewConsentRightType
        {
            get
            {
                // FieldViewConsent 
                BusinessResult<IEnumerable<LookupSpecification>> result = this.Module.InstanceFor<LookupSpecificationDataProvider>().GetEntities(new LookupSpecificationFilter());
                this.CheckBusinessResult(result);
                if (!result.IsSuccess)
                {
                    return RightType.None;
                }

                if (new FieldViewConsentHelper(result.Value.ToList()).CanConsent(this.ThirdDescription.NationalIdentification))
                {
                    return RightType.Write;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Gets or sets the current PER harvest year identifier.
        /// </summary>
        public System.Guid CurrentHarvestYearId
        {
            get
            {
                return this.GetValue(CurrentHarvestYearIdProperty);
            }

            set
            {
                this.SetValue(CurrentHarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current harvest year identifier for benefits indicators.
        /// </summary>
        public System.Guid CurrentBenefitHarvestYearId
        {
            get
            {
                return this.GetValue(CurrentBenefitHarvestYearIdProperty);
            }

            set
            {
                this.SetValue(CurrentBenefitHarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current harvest year identifier for OAD indicators.
        /// </summary>
        public System.Guid CurrentOADHarvestYearId
        {
            get
            {
                return this.GetValue(CurrentOADHarvestYearIdProperty);
            }

            set
            {
                this.SetValue(CurrentOADHarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Each descriptor is cast to the ListPropertyDescriptor type carrying its ListView to
        /// reach CurrentItemChange. The generic arguments must match how the descriptor was
        /// created, because a failed as cast yields null and the += then throws.
        /// </summary>
        public FarmView()
            : base()
        {
            (FarmPERsProperty as ListPropertyDescriptor<Common.Third.Farm.Farm, FarmView, FarmPER, FarmPERView, ListView<FarmPERView>>).CurrentItemChange += this.FarmPERsProperty_CurrentItemChange;
            (FarmBenefitsProperty as ListPropertyDescriptor<Common.Third.Farm.Farm, FarmView, FarmBenefit, FarmBenefitView, ListView<FarmBenefitView>>).CurrentItemChange += this.FarmBenefitsProperty_CurrentItemChange;
            (FarmOADsProperty as ListPropertyDescriptor<Common.Third.Farm.Farm, FarmView, FarmOAD, FarmOADView, ListView<FarmOADView>>).CurrentItemChange += this.FarmOADsProperty_CurrentItemChange;
            FarmViewInstance.Initialized += this.FarmViewInstance_Initialized;
        }

        /// <summary>
        /// A null new current item leaves the previous benefit harvest year in place rather than
        /// resetting it.
        /// </summary>
        private void FarmBenefitsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FarmBenefitView> e)
        {
            //Set selected harvest year to load selected benefit indicators
            if (e.NewCurrentItem != null)
            {
                this.CurrentBenefitHarvestYearId = e.NewCurrentItem.HarvestYearId;
            }
        }

        /// <summary>
        /// Likewise a null new item keeps the last OAD harvest year.
        /// </summary>
        private void FarmOADsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FarmOADView> e)
        {
            //Set selected harvest year to load selected OAD indicators
            if (e.NewCurrentItem != null)
            {
                this.CurrentOADHarvestYearId = e.NewCurrentItem.HarvestYearId;
            }
        }

        /// <summary>
        /// Likewise a null new item keeps the last PER harvest year.
        /// </summary>
        private void FarmPERsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FarmPERView> e)
        {
            //Set selected harvest year to load selected PER values
            if (e.NewCurrentItem != null)
            {
                this.CurrentHarvestYearId = e.NewCurrentItem.HarvestYearId;
            }
        }

        /// <summary>
        /// Returns an empty string without querying when there are no specifications. Otherwise it
        /// loads their lookup entries and joins the names alphabetically with semicolons, so
        /// specifications named B and A give "A;B". A failed lookup also yields an empty string.
        /// </summary>
        [DependOn("Specifications[AnyItems].SpecificationId")]
        public string SpecificationNames
        {
            //Load read only values and not proxies, otherwise infinite loop on FarmCellTemplate!! (LOADING => VALUES => DEPENDON => LOADING ...)
            get
            {
                string stringSpecificationNames = string.Empty;

                //get farm specification names
                if (this.Specifications == null || this.Specifications.Count == 0)
                {
                    return stringSpecificationNames;
                }

                LookupSpecificationFilter filter = new LookupSpecificationFilter();
                // The HashSet requests each distinct id once, so rows sharing a SpecificationId
                // are asked for only once.
                filter.IdsToLoad = new HashSet<System.Guid>(this.Specifications.Select(item => item.SpecificationId));

                // The provider is resolved from the module on every read, and the getter keeps no
                // cached result.
                BusinessResult<IEnumerable<LookupSpecification>> result = this.Module.InstanceFor<LookupSpecificationDataProvider>().GetEntities(filter);
                this.CheckBusinessResult(result);
                if (!result.IsSuccess)
                {
                    return stringSpecificationNames;
                }

                //OrderBy to sort the sting
                stringSpecificationNames = string.Join(";", result.Value.OrderBy(item => item.Name).Select(item => item.Name));

                return stringSpecificationNames;
            }
        }

        /// <summary>
        /// Supplies FarmGroupId, FarmGroupOrganismClientKind and SyncBasketCount to the right and
        /// visibility getters above.
        /// </summary>
        public FarmDescriptionView Description
        {
            get
            {
                return this.GetValue(FarmDescriptionProperty);
            }
        }

        public ListView<FarmerView> FarmerIds
        {
            get
            {
                return this.GetValue(FarmerIdsProperty);
            }
        }

        /// <summary>
        /// Its current item drives CurrentHarvestYearId through the handler registered in the
        /// constructor.
        /// </summary>
        public ListView<FarmPERView> FarmPERs
        {
            get
            {
                return this.GetValue(FarmPERsProperty);
            }
        }

        public FarmPLVHView FarmPLVH
        {
            get
            {
                return this.GetValue(FarmPLVHProperty);
            }
        }

        /// <summary>
        /// Its current item drives CurrentBenefitHarvestYearId through the constructor's handler.
        /// </summary>
        public ListView<FarmBenefitView> FarmBenefits
        {
            get
            {
                return this.GetValue(FarmBenefitsProperty);
            }
        }

        /// <summary>
        /// Its current item drives CurrentOADHarvestYearId through the constructor's handler.
        /// </summary>
        public ListView<FarmOADView> FarmOADs
        {
            get
            {
                return this.GetValue(FarmOADsProperty);
            }
        }

        public ListView<DataCharacteristicView> DataCharacteristics
        {
            get
            {
                return this.GetValue(DataCharacteristicsProperty);
            }
        }

        public Core.Third.Farm.InputFarm.Cuaderno.CuadernoInfoView CuadernoInfo
        {
            get
            {
                return this.GetValue(CuadernoInfoProperty);
            }
        }

        /// <summary>
        /// Gets the farm specifications.
        /// </summary>
        public ListView<FarmSpecificationView> Specifications
        {
            get
            {
                return this.GetValue(SpecificationsProperty);
            }
        }
    }
}
