using Lanlavik.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List.Unit;
using System;
using Lanlavik.PV.Core.Parcels.Plot;
using System.Collections.Generic;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.List.Unit;
namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
       /// <summary>
      /// Vue des infos de produit du produit
      /// </summary>
      public class PhytoUseView : EntityViewBase<PhytoUse> // #333266
      {
            #region ViewValueProperties
            /// <summary>
            /// Symbole d'unité
            /// </summary>
            public static readonly ViewValueProperty<PhytoUse, PhytoUseView, string> UnitSymbolValueProperty =
                  new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<PhytoUse, PhytoUseView, string>(
                        "NumeratorUnitSymbol", null);
            #endregion

            #region ViewProperties

            /// <summary>
            /// Symbole de l'unité du numérateur
            /// </summary>
            public string NumeratorUnitSymbol
            {
                  get
                  {
                        return ((PhytoView)ParentView).UnitSymbol + " /";
                  }
            }

            /// <summary>
            /// Image à afficher au niveau de l'autorisation du produit de soin
            /// </summary>
            [DependOn("WithdrawalDate")]
            public string PhytoUseAuthorizedImageId
            {
                  get
                  {
                        if (WithdrawalDate < System.DateTime.Today)
                              //La date de retrait est dépassée, le produit a été retiré de la vente
                              return "IconeNonAutoriser";

                        return "IconeValiderVert";
                  }
            }

            /// <summary>
            /// Toop-Tip à afficher lors du survol de l'image de l'autorisation du produit de soin
            /// </summary>
            [DependOn("WithdrawalDate")]
            public string PhytoUseAuthorizedToolTip
            {
                  get
                  {
                        if (WithdrawalDate < System.DateTime.Today)
                              //La date de retrait est dépassée, le produit a été retiré de la vente
                              return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseRetired");

                        return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseAuthorized");
                  }
            }

            /// <summary>
            /// Toop-Tip à afficher lors du survol de l'image de la condition de traçabilité par émiettement
            /// </summary>
            [DependOn("IsSplitPhyto")]
            public string PhytoUseSplitableToolTip
            {
                  get
                  {
                        if (IsSplitPhyto.HasValue)
                        {
                              if (IsSplitPhyto.Value)
                                    //Recherche forcee possible, use disponible, application fractionnable
                                    return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseSplitable");
                        }

                        return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseUnsplitable");
                  }
            }

            /// <summary>
            /// Commande de passage de SplitPhyto à True/False
            /// </summary>
            public DelegateCommand PhytoUseSplitCommand
            {
                  get
                  {
                        if (_phytoUseSplitCommand == null)
                        {
                              _phytoUseSplitCommand = new DelegateCommand("PhytoUseSplitCommand", typeof(PhytoUseView),
                                    PhytoUseSplitCommand_Execute);
                        }

                        return _phytoUseSplitCommand;
                  }
            }

            private DelegateCommand _phytoUseSplitCommand;
            private void PhytoUseSplitCommand_Execute(object parameter)
            {
                  if (!IsEditing)
                        BeginEdit();
                  IsSplitPhyto = !IsSplitPhyto.GetValueOrDefault();
            }

            /// <summary>
            /// Commande d'autorisation exceptionnelle
            /// </summary>
            public DelegateCommand ExceptionalAuthorizationCommand
            {
                  get
                  {
                        if (_exceptionalAuthorizationCommand == null)
                        {
                              _exceptionalAuthorizationCommand = new DelegateCommand("ExceptionalAuthorizationCommand", typeof(PhytoUseView),
                                    ExceptionalAuthorizationCommand_Execute);
                        }

                        return _exceptionalAuthorizationCommand;
                  }
            }

            private DelegateCommand _exceptionalAuthorizationCommand;
            private void ExceptionalAuthorizationCommand_Execute(object parameter)
            {
                  if (!IsEditing)
                        BeginEdit();
                  IsExceptionalAuthorization = !IsExceptionalAuthorization.GetValueOrDefault();
                  EndEdit();
            }

            #endregion

            #region EntityViewProperties

            #region EntityInstanceProperties
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityInstanceProperty<PhytoUse, PhytoUseView> PhytoUseViewInstance = new EntityInstanceProperty<PhytoUse, PhytoUseView>();
            #endregion

            #region EntityValueProperties
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> IdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("Id");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> PhytoIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("PhytoId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> PhytoUseTargetIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("PhytoUseTargetId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> PhytoUseSupportIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("PhytoUseSupportId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>> TreatmentKindIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>>("TreatmentKindId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>> ApplicationMaxNumberProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>>("ApplicationMaxNumber");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>> DARProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>>("DAR");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<decimal>> ApprovedDoseProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<decimal>>("ApprovedDose");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<decimal>> MinimalDoseProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<decimal>>("MinimalDose");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.DateTime>> WithdrawalDateProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.DateTime>>("WithdrawalDate");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> NumeratorUnitIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("NumeratorUnitId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Guid> DenominatorUnitIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Guid>("DenominatorUnitId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>> ZNTAquaKindIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>>("ZNTAquaKindId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>> ZNTResidentKindIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>>("ZNTResidentKindId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>> DVPKindIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<int>>("DVPKindId");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, Lanlavik.PV.Common.Supply.Phyto.PhytoUseSupportKinds> PhytoUseSupportKindProperty = new EntityValueProperty<PhytoUse, PhytoUseView, Lanlavik.PV.Common.Supply.Phyto.PhytoUseSupportKinds>("PhytoUseSupportKind");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, Lanlavik.PV.Common.Supply.Phyto.PhytoUseTargetKinds> PhytoUseTargetKindProperty = new EntityValueProperty<PhytoUse, PhytoUseView, Lanlavik.PV.Common.Supply.Phyto.PhytoUseTargetKinds>("PhytoUseTargetKind");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, string> CautionsProperty = new EntityValueProperty<PhytoUse, PhytoUseView, string>("Cautions");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, string> MinistryTargetCodeProperty = new EntityValueProperty<PhytoUse, PhytoUseView, string>("MinistryTargetCode");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>> IsSplitPhytoProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>>("IsSplitPhyto");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>> IsZNTResidentExemptedProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>>("IsZNTResidentExempted");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, string> EAMUNumberProperty = new EntityValueProperty<PhytoUse, PhytoUseView, string>("EAMUNumber");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>> IsExceptionalAuthorizationProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<bool>>("IsExceptionalAuthorization");
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public static readonly EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>> NationalIdProperty = new EntityValueProperty<PhytoUse, PhytoUseView, System.Nullable<System.Guid>>("NationalId");
            #endregion

            #region EntityProperties
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid Id
            {
                  get { return GetValue<System.Guid>(IdProperty); }
                  set { SetValue<System.Guid>(IdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid PhytoId
            {
                  get { return GetValue<System.Guid>(PhytoIdProperty); }
                  set { SetValue<System.Guid>(PhytoIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid PhytoUseTargetId
            {
                  get { return GetValue<System.Guid>(PhytoUseTargetIdProperty); }
                  set { SetValue<System.Guid>(PhytoUseTargetIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid PhytoUseSupportId
            {
                  get { return GetValue<System.Guid>(PhytoUseSupportIdProperty); }
                  set { SetValue<System.Guid>(PhytoUseSupportIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<System.Guid> TreatmentKindId
            {
                  get { return GetValue<System.Nullable<System.Guid>>(TreatmentKindIdProperty); }
                  set { SetValue<System.Nullable<System.Guid>>(TreatmentKindIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<int> ApplicationMaxNumber
            {
                  get { return GetValue<System.Nullable<int>>(ApplicationMaxNumberProperty); }
                  set { SetValue<System.Nullable<int>>(ApplicationMaxNumberProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<int> DAR
            {
                  get { return GetValue<System.Nullable<int>>(DARProperty); }
                  set { SetValue<System.Nullable<int>>(DARProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<decimal> ApprovedDose
            {
                  get { return GetValue<System.Nullable<decimal>>(ApprovedDoseProperty); }
                  set { SetValue<System.Nullable<decimal>>(ApprovedDoseProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<decimal> MinimalDose
            {
                  get { return GetValue<System.Nullable<decimal>>(MinimalDoseProperty); }
                  set { SetValue<System.Nullable<decimal>>(MinimalDoseProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<System.DateTime> WithdrawalDate
            {
                  get { return GetValue<System.Nullable<System.DateTime>>(WithdrawalDateProperty); }
                  set { SetValue<System.Nullable<System.DateTime>>(WithdrawalDateProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid NumeratorUnitId
            {
                  get { return GetValue<System.Guid>(NumeratorUnitIdProperty); }
                  set { SetValue<System.Guid>(NumeratorUnitIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Guid DenominatorUnitId
            {
                  get { return GetValue<System.Guid>(DenominatorUnitIdProperty); }
                  set { SetValue<System.Guid>(DenominatorUnitIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<System.Guid> ZNTAquaKindId
            {
                  get { return GetValue<System.Nullable<System.Guid>>(ZNTAquaKindIdProperty); }
                  set { SetValue<System.Nullable<System.Guid>>(ZNTAquaKindIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<System.Guid> ZNTResidentKindId
            {
                  get { return GetValue<System.Nullable<System.Guid>>(ZNTResidentKindIdProperty); }
                  set { SetValue<System.Nullable<System.Guid>>(ZNTResidentKindIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<int> DVPKindId
            {
                  get { return GetValue<System.Nullable<int>>(DVPKindIdProperty); }
                  set { SetValue<System.Nullable<int>>(DVPKindIdProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public Lanlavik.PV.Common.Supply.Phyto.PhytoUseSupportKinds PhytoUseSupportKind
            {
                  get { return GetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoUseSupportKinds>(PhytoUseSupportKindProperty); }
                  set { SetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoUseSupportKinds>(PhytoUseSupportKindProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public Lanlavik.PV.Common.Supply.Phyto.PhytoUseTargetKinds PhytoUseTargetKind
            {
                  get { return GetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoUseTargetKinds>(PhytoUseTargetKindProperty); }
                  set { SetValue<Lanlavik.PV.Common.Supply.Phyto.PhytoUseTargetKinds>(PhytoUseTargetKindProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public string Cautions
            {
                  get { return GetValue<string>(CautionsProperty); }
                  set { SetValue<string>(CautionsProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public string MinistryTargetCode
            {
                  get { return GetValue<string>(MinistryTargetCodeProperty); }
                  set { SetValue<string>(MinistryTargetCodeProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<bool> IsSplitPhyto
            {
                  get { return GetValue<System.Nullable<bool>>(IsSplitPhytoProperty); }
                  set { SetValue<System.Nullable<bool>>(IsSplitPhytoProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<bool> IsZNTResidentExempted
            {
                  get { return GetValue<System.Nullable<bool>>(IsZNTResidentExemptedProperty); }
                  set { SetValue<System.Nullable<bool>>(IsZNTResidentExemptedProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public string EAMUNumber
            {
                  get { return GetValue<string>(EAMUNumberProperty); }
                  set { SetValue<string>(EAMUNumberProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<bool> IsExceptionalAuthorization
            {
                  get { return GetValue<System.Nullable<bool>>(IsExceptionalAuthorizationProperty); }
                  set { SetValue<System.Nullable<bool>>(IsExceptionalAuthorizationProperty, value); }
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            public System.Nullable<System.Guid> NationalId
            {
                  get { return GetValue<System.Nullable<System.Guid>>(NationalIdProperty); }
                  set { SetValue<System.Nullable<System.Guid>>(NationalIdProperty, value); }
            }
            #endregion
            #endregion

            #region Constructeurs
            /// <summary>
            /// Constructeur
            /// </summary>
            public PhytoUseView()
            {
                  PhytoUseViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PhytoUse, PhytoUseView>>(PhytoUseViewInstance_Validating);
                  PhytoUseViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<PhytoUse, PhytoUseView>>(PhytoUseViewInstance_SetDefaultValues);
                  PhytoUseSupportIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PhytoUse, PhytoUseView, System.Guid>>(PhytoUseSupportIdProperty_Changed);
                  PhytoUseTargetIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PhytoUse, PhytoUseView, System.Guid>>(PhytoUseTargetIdProperty_Changed);
            }

            /// <summary>
            /// Constructeur statique
            /// </summary>
            static PhytoUseView()
            {
                  ApprovedDoseProperty.FilterCharMode = FilterCharMode.Include;
                  ApprovedDoseProperty.FilterChar = "-";

                  DARProperty.FilterCharMode = FilterCharMode.Include;
                  DARProperty.FilterChar = "-";

                  ApplicationMaxNumberProperty.FilterCharMode = FilterCharMode.Include;
                  ApplicationMaxNumberProperty.FilterChar = "-";

                  MinimalDoseProperty.FilterCharMode = FilterCharMode.Include;
                  MinimalDoseProperty.FilterChar = "-";

                  ((ValuePropertyDescriptor<PhytoUse, PhytoUseView, int?>)DVPKindIdProperty).IsNullable = false;
            }
            #endregion

            #region Méthodes
            /// <summary>
            /// Initialisation des valeurs par défaut d'un nouvel usage
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void PhytoUseViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PhytoUse, PhytoUseView> e)
            {
                  if (GuidHelper.IsNullOrEmpty(e.NewEntity.Id))
                  {
                        BusinessResult unitagiflowResult;
                        BusinessResult phytoUseResult;
                        BusinessResult targetResult;
                        BusinessResult businessResultClone = new BusinessResult();
                        Lanlavik.PV.Common.Supply.Phyto.Phyto phyto = ((PhytoView)e.EntityView.ParentView).Entity;
                        Guid unitUnitId = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(UnitCodes.Unitagiflow), out unitagiflowResult);
                        Guid phytoUseSupportId = Module.InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription).CodeToKey(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(PhytoUseSupportKinds.Other), out phytoUseResult);
                        unitagiflowResult.Merge(phytoUseResult);
                        Guid phytoUseTargetId = Module.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).CodeToKey(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(PhytoUseTargetKinds.PNU), out targetResult);
                        unitagiflowResult.Merge(targetResult);

                        if (CheckBusinessResult(unitagiflowResult))
                              businessResultClone = Lanlavik.PV.Core.Supply.Phyto.PhytoRule.InitializePhytoUse(e.NewEntity, phyto, unitUnitId, phytoUseSupportId, phytoUseTargetId);

                        if (CheckBusinessResult(businessResultClone))
                              e.IsRecordable = true;
                  }
            }

            /// <summary>
            /// Traitement effectué avant la validation de l’enregistrement
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void PhytoUseViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PhytoUse, PhytoUseView> e)
            {
                  BusinessResult businessResultRequiredFields = Lanlavik.PV.Core.Supply.Phyto.PhytoRule.CheckRequiredPhytoUseFields(e.EntityView.UpdatingEntity);

                  if (!businessResultRequiredFields.HasViolations())
                  {
                        string treatmentKindName = ""; //Types de soins à controler : soin classique ou fongicide/herbicide ou insecticides/zntarbo
                        if (e.EntityView.UpdatingEntity.TreatmentKindId.HasValue)
                        {
                              if (Module.InstanceFor<LookupTreatmentKindDataProvider>(LookupTreatmentKindDataProvider.ContextDescription).GetEntity(e.EntityView.UpdatingEntity.TreatmentKindId.Value) != null)
                              {
                                    treatmentKindName = Module.InstanceFor<LookupTreatmentKindDataProvider>(LookupTreatmentKindDataProvider.ContextDescription).GetEntity(e.EntityView.UpdatingEntity.TreatmentKindId.Value).Name;
                              }
                        }

                        string phytoUseSupport = null;
                        string phytoUseTarget = null;

                        LookupPhytoUseSupport phytoUseSupportLookup = Module.InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription).GetEntity(e.EntityView.UpdatingEntity.PhytoUseSupportId);
                        if (phytoUseSupportLookup != null)
                              phytoUseSupport = phytoUseSupportLookup.Name;
                        LookupPhytoUseTarget phytoUseTargetLookup = Module.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).GetEntity(e.EntityView.UpdatingEntity.PhytoUseTargetId);
                        if (phytoUseTargetLookup != null)
                              phytoUseTarget = phytoUseTargetLookup.Name;

                        businessResultRequiredFields.Merge(PhytoRule.CheckPhytoUseUnicity(e.EntityView.UpdatingEntity
                              , ((PhytoView)e.EntityView.ParentView).Entity
                              , ((PhytoView)e.EntityView.ParentView).SupplyDescription.Name
                              , phytoUseSupport
                              , phytoUseTarget
                              , treatmentKindName)
                        );

                        // Ajout GESTVEGETAL-8428
                        businessResultRequiredFields.Merge(PhytoRule.CheckZntAquaDvpConsistency(e.EntityView.UpdatingEntity,
                               Module.InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content,
                               Module.InstanceFor<LookupDvpKindDataProvider>(LookupDvpKindDataProvider.Description)
                                ));

                        businessResultRequiredFields.Merge(PhytoRule.CheckPhytoUseMinimalDose(e.EntityView.UpdatingEntity));

                        if (!businessResultRequiredFields.HasViolations())
                        {
                              PropertiesViolations.Clear();
                              RaisePropertiesChanged();
                        }
                  }
                  e.BusinessResult.Merge(businessResultRequiredFields);
            }

            /// <summary>
            /// Traitement effectué au changement du support de l'usage
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void PhytoUseSupportIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PhytoUse, PhytoUseView, System.Guid> e)
            {
                  LookupPhytoUseSupport lookupData = Module.InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription).GetEntity(e.CurrentValue);

                  if (lookupData != null)
                        e.EntityView.Entity.PhytoUseSupportKind = lookupData.PhytoUseSupportKind;
                  else
                        e.EntityView.Entity.PhytoUseSupportKind = default(PhytoUseSupportKinds);
            }

            /// <summary>
            /// Traitement effectué au changement de la cible de l'usage
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void PhytoUseTargetIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PhytoUse, PhytoUseView, System.Guid> e)
            {
                  LookupPhytoUseTarget lookupData = Module.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).GetEntity(e.CurrentValue);

                  if (lookupData != null)
                        e.EntityView.Entity.PhytoUseTargetKind = lookupData.PhytoUseTargetKind;
                  else
                        e.EntityView.Entity.PhytoUseTargetKind = default(PhytoUseTargetKinds);
            }

            #endregion
      }
}
