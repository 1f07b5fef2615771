/*
 * Backs the add-supply-categories form. It starts with an empty AddSupplyCategories entity and
 * reports, for each supply family, whether the current user may use overrides. Each right property
 * asks FunctionManagerClientHelper.IsRightTypeCreation on the shared FunctionManager.Instance
 * about one or two codes. Any positive answer maps to RightType.Authorize, and anything else maps
 * to NotAuthorize. Nothing is cached, so every read queries the function manager again.
 */
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply.AddFooterSupplyCategories;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply
{
	/// <summary>
	/// Attaches the module to AddSupplyCategories in custom UI scope; a parameter named Param is
	/// required and has no default value.
	/// </summary>
	[ModuleAttachment(ModuleScope.UICustom, typeof(AddSupplyCategories), AttachementParameterName = "Param", ParameterRequired = true, DefaultParameter = null)]
	public class AddFooterSupplyCategoriesModule : Lanlavik.Windows.Data.UIItemModule<Lanlavik.PV.Common.Supply.AddSupplyCategories,AddSupplyCategoriesView>
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public AddFooterSupplyCategoriesModule()
        {
            // Gives bindings a non-null, newly created entity as soon as the module exists.
            this.CurrentEntity = new AddSupplyCategories();
        }

        /// <summary>
        /// Fertilizer override right type
        /// </summary>
        public RightType FertilizerOverrideRightType
        {
            get
            {
                // Authorized when either code passes; the second check is skipped once the first
                // returns true.
                if (PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") || PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42"))
                    return RightType.Authorize;
                else
                    return RightType.NotAuthorize;
            }
        }

        /// <summary>
        /// Seed override right type
        /// </summary>
        public RightType SeedOverrideRightType
        {
            get
            {
                if (PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43") || PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45"))
                    return RightType.Authorize;
                else
                    return RightType.NotAuthorize;
            }
        }

        /// <summary>
        /// Phyto override right type
        /// </summary>
        public RightType PhytoOverrideRightType
        {
            get
            {
                // Unlike the other right properties, this one depends on a single code.
                if (PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44"))
                    return RightType.Authorize;
                else
                    return RightType.NotAuthorize;
            }
        }

        /// <summary>
        /// Other override right type
        /// </summary>
        public RightType OtherSupplyOverrideRightType
        {
            get
            {
                // Same two-code OR rule as the fertilizer and seed rights.
                if (PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") 
				     || PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"))
                    return RightType.Authorize;
                else
                    return RightType.NotAuthorize;
            }
        }

    }
}
