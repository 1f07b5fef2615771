using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.List.Unit.InputUnit
{
    /// <summary>
    /// Vue d'un objet Unit
    /// </summary>
    public class UnitView : EntityViewBase<Common.List.Unit.Unit>
    {
        #region instances de propriétés

        /// <summary>
        /// Instance de la propriété du UnitView
        /// </summary>
        public static readonly EntityInstanceProperty<Common.List.Unit.Unit, UnitView> UnitViewInstance = new EntityInstanceProperty<Common.List.Unit.Unit, UnitView>();

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, int> IsSupplyUsedProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, int>("IsSupplyUsed");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, int> IsHarvestUsedProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, int>("IsHarvestUsed");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, int> IsEquipmentUsedProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, int>("IsEquipmentUsed");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, int> IsPlotUsedProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, int>("IsPlotUsed");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, string> NameProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, string>("Name");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, string> SymbolProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, string>("Symbol");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, short> IsReferentialProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, short>("IsReferential");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, decimal> ConversionProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, decimal>("Conversion");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, UnitKinds> UnitKindProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, UnitKinds>("UnitKind");

        /// <summary>
        /// Liaison avec la propriété du UnitView.
        /// </summary>
        public static readonly EntityValueProperty<Common.List.Unit.Unit, UnitView, string> CodeProperty = new EntityValueProperty<Common.List.Unit.Unit, UnitView, string>("Code");

        /// <summary>
        /// Liaison avec la propriété de vue IsSurfaceUnitRowValue.
        /// </summary>
        public static readonly ViewValueProperty<Common.List.Unit.Unit, UnitView, Lanlavik.Rights.RightType> IsSurfaceUnitRowValueProperty = new ViewValueProperty<Common.List.Unit.Unit, UnitView, Lanlavik.Rights.RightType>("IsSurfaceUnitRowValue");

        /// <summary>
        /// Liaison avec la propriété de vue BellaTroReadOnlyRowValue.
        /// </summary>
        public static readonly ViewValueProperty<Common.List.Unit.Unit, UnitView, bool> BellaTroReadOnlyRowValueProperty = new ViewValueProperty<Common.List.Unit.Unit, UnitView, bool>("BellaTroReadOnlyRowValue");

        /// <summary>
        /// Liaison avec la propriété de vue RowOverrideRightTypeValue.
        /// </summary>
        public static readonly ViewValueProperty<Common.List.Unit.Unit, UnitView, Lanlavik.Rights.RightType> RowOverrideRightTypeValueProperty = new ViewValueProperty<Common.List.Unit.Unit, UnitView, Lanlavik.Rights.RightType>("RowOverrideRightTypeValue");

        /// <summary>
        /// Liaison avec la propriété de vue ReferenceUnitValue.
        /// </summary>
        public static readonly ViewValueProperty<Common.List.Unit.Unit, UnitView, string> ReferenceUnitValueProperty = new ViewValueProperty<Common.List.Unit.Unit, UnitView, string>("ReferenceUnitValue");

        #endregion

        #region setteurs getteurs

        /// <summary>
        /// indique si le composant d'Unité est en lecture seule
        /// </summary>
        public int IsSupplyUsed
        {
            get
            {
                return GetValue<int>(IsSupplyUsedProperty);
            }
            set
            {
                SetValue<int>(IsSupplyUsedProperty, value);
            }
        }

        /// <summary>
        /// indique si le composant d'Unité est en lecture seule
        /// </summary>
        public int IsHarvestUsed
        {
            get
            {
                return GetValue<int>(IsHarvestUsedProperty);
            }
            set
            {
                SetValue<int>(IsHarvestUsedProperty, value);
            }
        }

        /// <summary>
        /// indique si le composant d'Unité est en lecture seule
        /// </summary>
        public int IsEquipmentUsed
        {
            get
            {
                return GetValue<int>(IsEquipmentUsedProperty);
            }
            set
            {
                SetValue<int>(IsEquipmentUsedProperty, value);
            }
        }

        /// <summary>
        /// indique si le composant d'Unité est en lecture seule
        /// </summary>
        public int IsPlotUsed
        {
            get
            {
                return GetValue<int>(IsPlotUsedProperty);
            }
            set
            {
                SetValue<int>(IsPlotUsedProperty, value);
            }
        }

        /// <summary>
        /// Nom de l'Unité
        /// </summary>
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue<string>(NameProperty, value);
            }
        }

        /// <summary>
        /// Symbole de l'Unité
        /// </summary>
        public string Symbol
        {
            get
            {
                return GetValue<string>(SymbolProperty);
            }
            set
            {
                SetValue<string>(SymbolProperty, value);
            }

        }

        /// <summary>
        /// indique si le composant d'Unité est référentiel
        /// </summary>
        public short IsReferential
        {
            get
            {
                return GetValue<short>(IsReferentialProperty);
            }
            set
            {
                SetValue<short>(IsReferentialProperty, value);
            }
        }

        /// <summary>
        /// Taux de conversion de l'Unité
        /// </summary>
        public decimal Conversion
        {
            get
            {
                return GetValue<decimal>(ConversionProperty);
            }
            set
            {
                SetValue<decimal>(ConversionProperty, value);
            }
        }

        /// <summary>
        /// Type de l'Unité
        /// </summary>
        public UnitKinds UnitKind
        {
            get
            {
                return GetValue<UnitKinds>(UnitKindProperty);
            }
            set
            {
                SetValue<UnitKinds>(UnitKindProperty, value);
            }
        }

        /// <summary>
        /// Code de l'Unité
        /// </summary>
        public string Code
        {
            get
            {
                return GetValue<string>(CodeProperty);
            }
            set
            {
                SetValue<string>(CodeProperty, value);
            }
        }

        #endregion    

        #region constructeur

        /// <summary>
        /// Constructeur statique : abonnement aux événements de l'instance
        /// </summary>
        static UnitView()
        {
            // These handlers are attached once for the type, so they apply to every UnitView
            // rather than to each instance.
            UnitViewInstance.SetDefaultValues += UnitViewInstance_SetDefaultValues;
            UnitViewInstance.Validating += UnitViewInstance_Validating;
        }

        /// <summary>
        /// Constructeur par defaut du UnitView
        /// </summary>
        public UnitView()
        {
            // This sets the shared static property descriptor, so every UnitView created after
            // this point lets "-" be typed in Conversion.
            ConversionProperty.FilterCharMode = FilterCharMode.AllowFilterChar;
            ConversionProperty.FilterChar = "-" ;
        }

        #endregion
     
        #region méthodes événementielles

        /// <summary>
        /// The required-field check is made on UpdatingEntity, the values being edited, and its
        /// violations are merged into the validation result only when there are any.
        /// </summary>
        private static void UnitViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.List.Unit.Unit, UnitView> e)
        {
            BusinessResult res = new BusinessResult();
            new UnitRule().CheckUnitRequiredFields(e.EntityView.UpdatingEntity,res);
            if (res.HasViolations())
            {
                e.BusinessResult.Merge(res);
            }
        }

        private static void UnitViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Unit.Unit, UnitView> e)
        {
           // A new Id is generated here, so an added unit is never saved with Guid.Empty; the add
           // command depends on this to detect a saved unit.
           e.NewEntity.UnitUsage = UnitUsageKinds.Default;
           e.NewEntity.Id = Guid.NewGuid();
           // The cast assumes function "CountrySolution" is a CountryInfoFunction; a null or
           // another type fails at this point.
           e.NewEntity.UnitSystemKind = ((CountryInfoFunction)Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("CountrySolution")).UnitSystemKind;

           // FA 24453 : le comportement est imposé 
           // permet d'afficher par défaut une unité en approvisionnement
           e.NewEntity.IsSupplyUsed = 1;
        
           // permet d'afficher par défaut une unité en récolte
           e.NewEntity.IsHarvestUsed = 1;

           // permet de déséléctionner le checkbox Materiel
           e.NewEntity.IsEquipmentUsed = 0;

           // permet de déséléctionner le checkbox Parcelle
           e.NewEntity.IsPlotUsed =0;
        }
        #endregion

        #region overrides

        /// <summary>
        /// Obtient le message de demande de suppression.
        /// </summary>
        public override string DeleteRequestMessage
        {
            get
            {
                return Module.DeleteRequestMessage;
            }
        }

        /// <summary>
        /// Retourne le Read/Write de chaque ligne, si UnitKind=SURFACE
        /// </summary>
        [DependOn("UnitKind")]
        public Lanlavik.Rights.RightType IsSurfaceUnitRowValue
        {
            get
            {
                // Only surface units get editable rows; every other kind gives ReadOnly.
                if (this.UnitKind == UnitKinds.SURFACE)
                    return Lanlavik.Rights.RightType.ReadWrite;
                return Lanlavik.Rights.RightType.ReadOnly;
            }
        }

        /// <summary>
        /// The value is computed on the first read and cached. Changing IsReferential afterwards
        /// does not refresh it, because there is no DependOn attribute.
        /// </summary>
        private bool _bellaTroReadOnlyRowValueInitialized = false;
        /// <summary>
        /// Retourne le ReadOnly ou non de chaque ligne pour l'IsSupplyUsed, IsHarvestUsed, IsEquipmentUsed, IsPlotUsed
        /// </summary>
        public bool BellaTroReadOnlyRowValue
        {
            get
            {
                if (!_bellaTroReadOnlyRowValueInitialized)
                {
                    _bellaTroReadOnlyRowValueInitialized = true;
                    // In a DoubleRight solution no row is read-only. Otherwise only referential
                    // units, where IsReferential is 1, are locked.
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.DoubleRight)
                    {
                        this.SetValue(BellaTroReadOnlyRowValueProperty, false);
                    }
                    else
                    {
                        this.SetValue(BellaTroReadOnlyRowValueProperty, IsReferential == 1);
                    }
                }
                return GetValue<bool>(BellaTroReadOnlyRowValueProperty);
            }
        }

        /// <summary>
        /// Cached on first read, like BellaTroReadOnlyRowValue, and built on the same rule, with
        /// RightType in place of a bool.
        /// </summary>
        private bool _isRowOverrideRightTypeValueInitialized = false;
        /// <summary>
        /// Retourne le readOnly/ReadWrite de chaque ligne, pour l'IsSupplyUsed, IsHarvestUsed, IsEquipmentUsed, IsPlotUsed
        /// </summary>
        public Lanlavik.Rights.RightType RowOverrideRightTypeValue
        {
            get
            {
                if (!_isRowOverrideRightTypeValueInitialized)
                {
                    _isRowOverrideRightTypeValueInitialized = true;

                    // En solution double droit, l'utilisateur doit pouvoir modifier ces champs sur toutes les unités
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.DoubleRight)
                    {
                        this.SetValue(RowOverrideRightTypeValueProperty, Lanlavik.Rights.RightType.ReadWrite);
                    }
                    else
                    {
                        // A referential unit gives ReadOnly; any other value of IsReferential,
                        // including 0, gives ReadWrite.
                        this.SetValue(RowOverrideRightTypeValueProperty, (IsReferential == 1 ? Lanlavik.Rights.RightType.ReadOnly : Lanlavik.Rights.RightType.ReadWrite));
                    }
                }
                return GetValue<Lanlavik.Rights.RightType>(RowOverrideRightTypeValueProperty);
            }
        }

        /// <summary>
        /// Retourne le ReferenceUnitSymbol correspondant au type d'unité
        /// </summary>
        [DependOn("UnitKind")]
        public string ReferenceUnitSymbol
        {
            get
            {
                // This is a fresh provider lookup on each read for the current unit kind; an
                // unknown kind gives an empty symbol instead of null.
                LookupUnitKind lookupUnitKind = ((IObjectProvider)Module).InstanceFor<LookupUnitKindDataProvider>(LookupUnitKindDataProvider.ApplicationDescription).GetEntity(UpdatingEntity.UnitKind);

                return (lookupUnitKind == null) ? string.Empty : lookupUnitKind.ReferenceUnitSymbol;
            }
        }

        #endregion
    }
}
