using System;



using System.Text;


using Lanlavik.Windows;

using Lanlavik.Windows.Data;

using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common;

using Lanlavik.PV.Common.Third.Farm;

using Lanlavik.Windows.Controls;

using Lanlavik.PV.Common.Right;

using System.Windows;

using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm

{
    /// <summary>

    /// FarmDescriptionView class.

    /// </summary>

    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

    public class FarmDescriptionView : EntityViewBase<FarmDescription>

    {

        /// <summary>

        /// EntityInstance property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityInstanceProperty<FarmDescription, FarmDescriptionView> FarmDescriptionViewInstance = new EntityInstanceProperty<FarmDescription, FarmDescriptionView>();



        /// <summary>

        /// FarmCode property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> FarmCodeProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("FarmCode");

        /// <summary>

        /// CompanyId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, Guid> CompanyIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, Guid>("CompanyId");

        /// <summary>

        /// FarmGroupId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, Guid> FarmGroupIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, Guid>("FarmGroupId");

        /// <summary>

        /// FarmGroupName property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> FarmGroupNameProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("FarmGroupName");

        /// <summary>

        /// PACIdentification property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> PACIdentificationProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("PACIdentification");

        /// <summary>

        /// SupportId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, Guid> SupportIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, Guid>("SupportId");

        /// <summary>

        /// Aspect property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityReferenceProperty<FarmDescription, FarmDescriptionView, Lanlavik.PV.Common.Map.Representation.Aspect, Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView> AspectProperty = new EntityReferenceProperty<FarmDescription, FarmDescriptionView, Lanlavik.PV.Common.Map.Representation.Aspect, Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView>("Aspect");

        /// <summary>

        /// NationalRegisterNumber property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> NationalRegisterNumberProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("NationalRegisterNumber");

        /// <summary>

        /// ProvincialRegisterNumber property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> ProvincialRegisterNumberProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("ProvincialRegisterNumber");

        /// <summary>

        /// FarmGroupCustomerId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> FarmGroupCustomerIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("FarmGroupCustomerId");

        /// <summary>

        /// RegionalOfficeKindId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, int?> RegionalOfficeKindIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, int?>("RegionalOfficeKindId");

        /// <summary>

        /// OrganicFarmingControlsOrganism property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> OrganicFarmingControlsOrganismProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("OrganicFarmingControlsOrganism");

        /// <summary>

        /// IntegratedProductionControlsOrganism property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> IntegratedProductionControlsOrganismProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("IntegratedProductionControlsOrganism");

        /// <summary>

        /// OrganicFarmingControlsThird property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> OrganicFarmingControlsThirdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("OrganicFarmingControlsThird");

        /// <summary>

        /// IntegratedProductionControlsThird property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> IntegratedProductionControlsThirdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("IntegratedProductionControlsThird");

        /// <summary>

        /// IrrigationClassKindId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, int?> IrrigationClassKindIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, int?>("IrrigationClassKindId");

        /// <summary>

        /// IrrigationControlsOrganism property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> IrrigationControlsOrganismProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("IrrigationControlsOrganism");

        /// <summary>

        /// IrrigationCertificateNumber property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, string> IrrigationCertificateNumberProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, string>("IrrigationCertificateNumber");

        /// <summary>

        /// IsBioProduction property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, short?> IsBioProductionProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, short?>("IsBioProduction");

        /// <summary>

        /// PurchaseFarmId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, Guid?> PurchaseFarmIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, Guid?>("PurchaseFarmId");

        /// <summary>

        /// PurchaseFarmIdLastChange property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, DateTime?> PurchaseFarmIdLastChangeProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, DateTime?>("PurchaseFarmIdLastChange");

        /// <summary>

        /// IsOADPaperOption property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, short?> IsOADPaperOptionProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, short?>("IsOADPaperOption");

        /// <summary>

        /// FarmGroupOrganismClientKind property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, OrganismClientKinds> FarmGroupOrganismClientKindProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, OrganismClientKinds>("FarmGroupOrganismClientKind");

        /// <summary>

        /// SyncBasketCount property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, int?> SyncBasketCountProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, int?>("SyncBasketCount");

        /// <summary>

        /// SyncBasketDetails property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityListProperty<FarmDescription, FarmDescriptionView, SyncBasketDetail, SyncBasketDetailView> SyncBasketDetailsProperty = new EntityListProperty<FarmDescription, FarmDescriptionView, SyncBasketDetail, SyncBasketDetailView>("SyncBasketDetails");

        /// <summary>

        /// EnvironmentalCertificationId property.

        /// </summary>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<FarmDescription, FarmDescriptionView, short?> EnvironmentalCertificationIdProperty = new EntityValueProperty<FarmDescription, FarmDescriptionView, short?>("EnvironmentalCertificationId");

#region Propri?t?s complexes



        /// <summary>

        /// Libell? de la derni?re modification d'identifiant d'exploitation de g?n?ration

        /// </summary>

        public string PurchaseFarmLastChangeToolTip

        {

            get

            {

                if (this.PurchaseFarmIdLastChange.HasValue)

                    return ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.PurchaseFarmLastChangeToolTipLabel", this.PurchaseFarmIdLastChange);

                else

                    return ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.NoPurchaseFarmLastChangeToolTipLabel");

            }

        }



#endregion



#region Initialisation

        /// <summary>

        /// Initialise la classe FarmDescriptionView

        /// </summary>

        static FarmDescriptionView()

        {

            // Modification de la longueur maximum de saisie des num?ro de registre national et provincial

            NationalRegisterNumberProperty.MaxLength = 20;

            ProvincialRegisterNumberProperty.MaxLength = 20;



            // Suivant le pays, la longueur maximum de saisie est diff?rente pour l'identifiant PAC

            switch (EnumHelperPV.EnumValueOf<TargetCountries>(FunctionManagerClientHelper.GetSolutionCountryCode()))

            {

                case TargetCountries.FR:

                case TargetCountries.EG:

                    PACIdentificationProperty.MaxLength = 20;

                    break;

                case TargetCountries.TZ:

                    PACIdentificationProperty.MaxLength = 11;

                    break;

                default :

                    PACIdentificationProperty.MaxLength = 9;

                    break;

            }

        }
        #endregion


        /// <summary>

        /// Initialise une instance de la classe FarmDescriptionView.

        /// </summary>

        public FarmDescriptionView() : base()

        {

            // Controle la validit? de la donn?e saisie

            ((UpdatablePropertyDescriptor<FarmDescription, FarmDescriptionView, string>)PACIdentificationProperty).Changing += new EventHandler<UpdatablePropertyChangingEventArgs<FarmDescription, FarmDescriptionView, string>>(PACIdentificationProperty_Changing);

            ((UpdatablePropertyDescriptor<FarmDescription, FarmDescriptionView, Guid?>)PurchaseFarmIdProperty).Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Third.Farm.FarmDescription, Lanlavik.PV.Core.Third.Farm.InputFarm.FarmDescriptionView, System.Nullable<System.Guid>>>(PurchaseFarmIdProperty_Changing);

        }



        /// <summary>

        /// BeforeUpdate

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void PurchaseFarmIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<FarmDescription, FarmDescriptionView, Guid?> e)

        {

            if (DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.Third.Farm.Message.ConfirmChangeKind"), MessageBoxButton.YesNo) == MessageBoxResult.No)

            {

                e.CancelValue = true;

            }

        }



        /// <summary>

        /// BeforeUpdate

        /// </summary>

        /// <param name="sender"></param>

        /// <param name="e"></param>

        private void PACIdentificationProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<FarmDescription, FarmDescriptionView, string> e)

        {

            // R?cup?ration du pays courant

            ManagedCountry country = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance);

            e.BusinessResult.Merge(FarmRule.CheckPACIdentification(e.EntityView.UpdatingEntity, e.ProposedValue, country));

        }



#region Getters/Setters

        /// <summary>

        /// Gets or sets the value to FarmCode property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string FarmCode

        {

            get

            {

                return this.GetValue<string>(FarmCodeProperty);

            }

            set

            {

                this.SetValue<string>(FarmCodeProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to CompanyId property.

        /// </summary>

        /// <value>A <see cref="Guid"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public Guid CompanyId

        {

            get

            {

                return this.GetValue<Guid>(CompanyIdProperty);

            }

            set

            {

                this.SetValue<Guid>(CompanyIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to FarmGroupId property.

        /// </summary>

        /// <value>A <see cref="Guid"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public Guid FarmGroupId

        {

            get

            {

                return this.GetValue<Guid>(FarmGroupIdProperty);

            }

            set

            {

                this.SetValue<Guid>(FarmGroupIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to FarmGroupName property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string FarmGroupName

        {

            get

            {

                return this.GetValue<string>(FarmGroupNameProperty);

            }

            set

            {

                this.SetValue<string>(FarmGroupNameProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to PACIdentification property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string PACIdentification

        {

            get

            {

                return this.GetValue<string>(PACIdentificationProperty);

            }

            set

            {

                this.SetValue<string>(PACIdentificationProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to SupportId property.

        /// </summary>

        /// <value>A <see cref="Guid"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public Guid SupportId

        {

            get

            {

                return this.GetValue<Guid>(SupportIdProperty);

            }

            set

            {

                this.SetValue<Guid>(SupportIdProperty, value);

            }

        }

        /// <summary>

        /// Gets the value to Aspect property.

        /// </summary>

        /// <value>A <see cref="Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView Aspect

        {

            get

            {

                return this.GetValue<Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView>(AspectProperty);

            }

        }

        /// <summary>

        /// Gets or sets the value to NationalRegisterNumber property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string NationalRegisterNumber

        {

            get

            {

                return this.GetValue<string>(NationalRegisterNumberProperty);

            }

            set

            {

                this.SetValue<string>(NationalRegisterNumberProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to ProvincialRegisterNumber property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string ProvincialRegisterNumber

        {

            get

            {

                return this.GetValue<string>(ProvincialRegisterNumberProperty);

            }

            set

            {

                this.SetValue<string>(ProvincialRegisterNumberProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to FarmGroupCustomerId property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string FarmGroupCustomerId

        {

            get

            {

                return this.GetValue<string>(FarmGroupCustomerIdProperty);

            }

            set

            {

                this.SetValue<string>(FarmGroupCustomerIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to RegionalOfficeKindId property.

        /// </summary>

        /// <value>A <see cref="int?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public int? RegionalOfficeKindId

        {

            get

            {

                return this.GetValue<int?>(RegionalOfficeKindIdProperty);

            }

            set

            {

                this.SetValue<int?>(RegionalOfficeKindIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to OrganicFarmingControlsOrganism property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string OrganicFarmingControlsOrganism

        {

            get

            {

                return this.GetValue<string>(OrganicFarmingControlsOrganismProperty);

            }

            set

            {

                this.SetValue<string>(OrganicFarmingControlsOrganismProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IntegratedProductionControlsOrganism property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string IntegratedProductionControlsOrganism

        {

            get

            {

                return this.GetValue<string>(IntegratedProductionControlsOrganismProperty);

            }

            set

            {

                this.SetValue<string>(IntegratedProductionControlsOrganismProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to OrganicFarmingControlsThird property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string OrganicFarmingControlsThird

        {

            get

            {

                return this.GetValue<string>(OrganicFarmingControlsThirdProperty);

            }

            set

            {

                this.SetValue<string>(OrganicFarmingControlsThirdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IntegratedProductionControlsThird property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string IntegratedProductionControlsThird

        {

            get

            {

                return this.GetValue<string>(IntegratedProductionControlsThirdProperty);

            }

            set

            {

                this.SetValue<string>(IntegratedProductionControlsThirdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IrrigationClassKindId property.

        /// </summary>

        /// <value>A <see cref="int?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public int? IrrigationClassKindId

        {

            get

            {

                return this.GetValue<int?>(IrrigationClassKindIdProperty);

            }

            set

            {

                this.SetValue<int?>(IrrigationClassKindIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IrrigationControlsOrganism property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string IrrigationControlsOrganism

        {

            get

            {

                return this.GetValue<string>(IrrigationControlsOrganismProperty);

            }

            set

            {

                this.SetValue<string>(IrrigationControlsOrganismProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IrrigationCertificateNumber property.

        /// </summary>

        /// <value>A <see cref="string"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public string IrrigationCertificateNumber

        {

            get

            {

                return this.GetValue<string>(IrrigationCertificateNumberProperty);

            }

            set

            {

                this.SetValue<string>(IrrigationCertificateNumberProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IsBioProduction property.

        /// </summary>

        /// <value>A <see cref="short?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public short? IsBioProduction

        {

            get

            {

                return this.GetValue<short?>(IsBioProductionProperty);

            }

            set

            {

                this.SetValue<short?>(IsBioProductionProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to PurchaseFarmId property.

        /// </summary>

        /// <value>A <see cref="Guid?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public Guid? PurchaseFarmId

        {

            get

            {

                return this.GetValue<Guid?>(PurchaseFarmIdProperty);

            }

            set

            {

                this.SetValue<Guid?>(PurchaseFarmIdProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to PurchaseFarmIdLastChange property.

        /// </summary>

        /// <value>A <see cref="DateTime?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public DateTime? PurchaseFarmIdLastChange

        {

            get

            {

                return this.GetValue<DateTime?>(PurchaseFarmIdLastChangeProperty);

            }

            set

            {

                this.SetValue<DateTime?>(PurchaseFarmIdLastChangeProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to IsOADPaperOption property.

        /// </summary>

        /// <value>A <see cref="short?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public short? IsOADPaperOption

        {

            get

            {

                return this.GetValue<short?>(IsOADPaperOptionProperty);

            }

            set

            {

                this.SetValue<short?>(IsOADPaperOptionProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to FarmGroupOrganismClientKind property.

        /// </summary>

        /// <value>A <see cref="OrganismClientKinds"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public OrganismClientKinds FarmGroupOrganismClientKind

        {

            get

            {

                return this.GetValue<OrganismClientKinds>(FarmGroupOrganismClientKindProperty);

            }

            set

            {

                this.SetValue<OrganismClientKinds>(FarmGroupOrganismClientKindProperty, value);

            }

        }

        /// <summary>

        /// Gets or sets the value to SyncBasketCount property.

        /// </summary>

        /// <value>A <see cref="int?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public int? SyncBasketCount

        {

            get

            {

                return this.GetValue<int?>(SyncBasketCountProperty);

            }

            set

            {

                this.SetValue<int?>(SyncBasketCountProperty, value);

            }

        }

        /// <summary>

        /// Gets the value to SyncBasketDetails property.

        /// </summary>

        /// <value>A <see cref="ListView{SyncBasketDetailView}"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public ListView<SyncBasketDetailView> SyncBasketDetails

        {

            get

            {

                return this.GetValue<ListView<SyncBasketDetailView>>(SyncBasketDetailsProperty);

            }

        }

        /// <summary>

        /// Gets or sets the value to EnvironmentalCertificationId property.

        /// </summary>

        /// <value>A <see cref="short?"/> value.</value>

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public short? EnvironmentalCertificationId

        {

            get

            {

                return this.GetValue<short?>(EnvironmentalCertificationIdProperty);

            }

            set

            {

                this.SetValue<short?>(EnvironmentalCertificationIdProperty, value);

            }

        }

#endregion

    }
}
