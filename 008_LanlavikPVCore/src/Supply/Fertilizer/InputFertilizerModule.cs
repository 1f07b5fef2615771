using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using static Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizerModule;
using Lanlavik.PV.Common.Contracts;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// The class for the fertilizer entry module
    /// </summary>
    public partial class InputFertilizerModule : PVModule<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>
    {
        private SupplyKinds _supplyKinds;
        private List<Guid> _farmGroupIdsToDisplay;
        private SupplyKinds _creatingSupplyKind;
        private bool _lockSupplyKind;
        private bool _lockSupplyFarmGroup;
        private bool _fertiFertilizerIdChangedAutomatically;
        private const string SpainCountryCode = "ES";
        private const string ReferentialRightId = "13";
        private Guid _idToLoad;
        private bool _isFilterLoaded;
        private bool _reportComponentInProgress;

        /// <summary>
        /// Gets or sets the business filter module
        /// </summary>
        public FertilizerFilter FertilizerFilter
        {
            // The cast assumes BusinessFilterModule is always a FertilizerBusinessFilterModule;
            // any other type throws InvalidCastException.
            set { ((FertilizerBusinessFilterModule)BusinessFilterModule).CurrentEntity = value; }
            get { return ((FertilizerBusinessFilterModule)BusinessFilterModule).CurrentEntity; }
        }

        /// <summary>
        /// Indicates wheter a business filter has been applied or not
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                // A filter counts as applied only when at least one fertilizer kind is selected or
                // the name filter has text. Other filter settings are ignored here.
                if (FertilizerFilter.FertilizerFilterSettings.FertilizerKinds.IsNotNullOrEmpty<int>()
                    || FertilizerFilter.FertilizerFilterSettings.NameFiltering.IsNotNullOrEmpty<char>())
                    return true;

                return false;
            }
            // The setter only stores the value on the base class. The getter always recomputes
            // from the filter settings, so an assigned value is never read back here.
            set
            {
                base.HasBusinessFilterApplied = value;
            }
        }

        /// <summary>
        /// The right of the SiexCode TextBox
        /// </summary>
        public static RightType SiexCodeRightType
        {
            get
            {
                    // Edit access requires both a Spanish licence country and write access on
                    // function "13"; a null context or licence gives a null country, so the result
                    // is Deny.
                    if ((ClientContext.Current?.InstalledLicence?.Country == "ES") && FunctionManager.Instance.GetFunction("13")?.RightType == RightType.Write)
                        return RightType.Write;
                    else
                        return RightType.Deny;
                
            }
        }
        internal static RightType ComputeFertiMaterialSiexCodeRightType(string countryCode)
        {
            // Unlike SiexCodeRightType, this checks an extra route: write access on function "303"
            // grants Write even without a Spanish licence.
            if (countryCode == "ES" && FunctionManager.Instance.GetFunction("13")?.RightType == RightType.Write)
                return RightType.Write;
            // This lookup has no null-conditional, so it relies on function "303" always being
            // registered.
            if (FunctionManager.Instance.GetFunction("303").RightType == RightType.Write)
                return RightType.Write;

            return RightType.Deny;
        }

        /// <summary>
        /// The right of the RN TextBox
        /// </summary>
        public static RightType RNRightType
        {
            get
            {
                // RN and code fields share the same rule: Write only with write access on function
                // "13", otherwise Deny.
                if (FunctionManager.Instance.GetFunction("13")?.RightType == RightType.Write)
                    return RightType.Write;
                else
                    return RightType.Deny;
            }
        }

        /// <summary>
        /// The right of the code TextBox
        /// </summary>
        public static RightType CodeRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("13")?.RightType == RightType.Write)
                    return RightType.Write;
                else
                    return RightType.Deny;
            }
        }

        /// <summary>
        /// The right of the siex input fields
        /// </summary>
        public static RightType SiexInputFieldsRightType
        {
            get
            {
                return ComputeFertiMaterialSiexCodeRightType(ClientContext.Current?.InstalledLicence?.Country);
            }
        }

        /// <summary>
        /// The right on the Exploitation label and fieldEdit
        /// </summary>
        public RightType FarmGroupRight
        {
            get
            {
                // Analyse customers never see the farm group, whatever their function rights are.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Analyse)
                {
                    return RightType.Deny;
                }

                // The farm group right and FarmGroupHeaderLabel both come from the display info
                // for function "41", so the label and the access stay consistent.
                RightType right = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "41").FarmGroupRightType;
                if (_lockSupplyFarmGroup)
                {
                    // A locked farm group caps the right at Read but never raises it, so Deny
                    // stays Deny while Write drops to Read.
                    return (right >= RightType.Read) ? RightType.Read : right;
                }
                return right;
            }
        }

        /// <summary>
        /// The right on the referential fields (FertilizerId / Description / FarmGroupId / GroundId)
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Description.FarmGroupId")]
        public RightType ReferentialFertilizerRightType
        {
            get
            {
                // Analyse customers are denied the referential fields before any function right is
                // consulted.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Analyse)
                {
                    return RightType.Deny;
                }

                RightType rightType;
                // An item with a farm group is governed by function "41" and one without by
                // function "42", so a null or empty FarmGroupId falls back to "42".
                if (CurrentItems != null
                    && CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.Description.FarmGroupId != null
                    && CurrentItems.CurrentItem.Description.FarmGroupId != Guid.Empty)
                {
                    rightType = FunctionManager.Instance.GetFunction("41").RightType;
                }
                else
                {
                    rightType = FunctionManager.Instance.GetFunction("42").RightType;
                }
                return rightType;
            }
        }

        /// <summary>
        /// The right on the custom fields (FarmGroupId / GroundId)
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsReadOnly")]
        public RightType IsLockedCellOverrideRightType
        {
            get
            {
                // This reads CurrentItems.CurrentItem without a null check, so it assumes an item
                // is always selected when the binding is evaluated.
                if (!CurrentItems.CurrentItem.IsReadOnly)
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
        /// The right of the stock control
        /// </summary>
        [DependOn("IsSenderReadOnly")]
        public RightType FertilizerDetailRightType
        {
            // The stock detail follows IsSenderReadOnly directly and is never Deny.
            get { return IsSenderReadOnly ? RightType.Read : RightType.Write; }
        }

        /// <summary>
        /// The right of the import data set
        /// </summary>
        public static RightType ImportOverrideRightType
        {
            get
            {
                // Importing needs write access on both function "127" and function "42"; if either
                // is missing, the import is denied.
                if (FunctionManager.Instance.GetFunction("127").RightType == RightType.Write
                    && FunctionManager.Instance.GetFunction("42").RightType == RightType.Write)
                {
                    return RightType.Write;
                }
                else
                {
                    return RightType.Deny;
                }
            }
        }

        /// <summary>
        /// Indicate wheter the sender (the STOCK) datagrid is readonly or not
        /// </summary>
        public bool IsSenderReadOnly
        {
            get { return GetValue(IsSenderReadOnlyProperty); }
            set { SetValue(IsSenderReadOnlyProperty, value); }
        }

        /// <summary>
        /// The right of the UITab in Detail StockTab Component
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ComponentDataSetRight")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("IsSenderReadOnly")]
        public RightType ComponentDataSetRightType
        {
            get
            {
                // With no current item the tab stays Read, so the grid is not editable while
                // nothing is selected.
                if (CurrentItems.CurrentItem == null)
                {
                    return RightType.Read;
                }

                // A read-only stock grid overrides the item's own right; otherwise the item's
                // ComponentDataSetRight is passed through unchanged.
                return IsSenderReadOnly ? RightType.Read : CurrentItems.CurrentItem.ComponentDataSetRight;
            }
        }

        /// <summary>
        /// The right of the supplyKind combo, it gets locked when we get in from the FertilizingModule
        /// </summary>
        public RightType SupplyKindRightType
        {
            get
            {
                // The supply kind combo is only locked to Read, never Deny, so the value stays
                // visible while it cannot be edited.
                RightType supplyKindRight = _lockSupplyKind ? RightType.Read : RightType.Write;
                return supplyKindRight;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the livestock origin should be displayed.
        /// The livestock origin is displayed if all the rights are sufficient.
        /// </summary>
        /// <returns>True if the livestock origin should be displayed, faslse otherwise.</returns>
        public static RightType LivestockOriginRightType
        {
            get
            {
                // Both function "241" and function "120" must be Write for the livestock origin to
                // show. Anything less, including Read, hides it with Deny.
                var referentialFertilizerRight = FunctionManager.Instance.GetFunction("241").RightType;
                if (referentialFertilizerRight != RightType.Write)
                {
                    return RightType.Deny;
                }

                var livestockFarmRight = FunctionManager.Instance
                    .GetFunction("120")
                    .RightType;
                if (livestockFarmRight != RightType.Write)
                {
                    return RightType.Deny;
                }

                return RightType.Write;
            }
        }

        /// <summary>
        /// Gets the farm group header label in the fertiMaterial Detail view
        /// </summary>
        public string FarmGroupHeaderLabel
        {
            get
            {
                return FunctionManagerClientHelper
                       .GetFarmGroupDisplayInfo(FunctionManager.Instance, "41")
                       .FarmGroupHeaderLabel;
            }
        }

        #region StockPriceSupply Button

        /// <summary>
        ///     #602494 - Add new button beside Fymac in ENTREE DE FERTILISANTS - Onglet séléction Engrais/Fertilisants
        ///     Expose Button source Dataproperty for Binding with XAML
        /// </summary>
        public ImageSource IconeButtonStockPriceSupply
        {
            get { return GetValue(IconeButtonStockPriceSupplyProperty); }
            set { SetValue(IconeButtonStockPriceSupplyProperty, value); }
        }

        /// <summary>
        ///     #602494 - Add new button beside Fymac in ENTREE DE FERTILISANTS - Onglet séléction Engrais/Fertilisants
        ///     Expose Button Header Dataproperty for Binding with XAML
        /// </summary>
        public string HeaderButtonStockPriceSupply
        {
            get { return GetValue(HeaderButtonStockPriceSupplyProperty); }
            set { SetValue(HeaderButtonStockPriceSupplyProperty, value); }
        }

        /// <summary>
        ///     #602494 - Add new button beside Fymac in ENTREE DE FERTILISANTS - Onglet séléction Engrais/Fertilisants
        ///     Expose Group Header Dataproperty for Binding with XAML
        /// </summary>
        public string HeaderGroupStockPriceSupply
        {
            get { return GetValue(HeaderGroupStockPriceSupplyProperty); }
            set { SetValue(HeaderGroupStockPriceSupplyProperty, value); }
        }

        #endregion

        /// <summary>
        /// Indicates whether the referential supply id is being changed
        /// </summary>
        public bool IsReferentialSupplyIdChanging { get; set; }
    }
}
