/*
 * Supplies the entity-specific steps for deleting effluent stocks from a list module to the
 * generic delete manager it extends. The base manager is given the message path, and this class
 * picks which rows may be deleted, the name shown for each, and the service call that removes them
 * by Guid id. The base class decides when these overrides run.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using inputEffluentStockView = Lanlavik.PV.Core.Fertilizing.EffluentStock.InputEffluentStock.EffluentStockView;
using utils = Lanlavik.PV.Common;
using rights = Lanlavik.Rights;
using effluentStockRight = Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    #region  EffluentStock delete manager class
    public class EffluentStockDeleteManager : utils.EntityDeleteManager<PV.Common.Fertilizing.EffluentStock.EffluentStock, inputEffluentStockView, Guid>
    {
        public EffluentStockDeleteManager(UIListModule<PV.Common.Fertilizing.EffluentStock.EffluentStock, inputEffluentStockView> module) : base(module)
        {
            // Path under which the base manager finds the delete messages for this entity.
            DeleteMessagesPath = "Core.Fertilizing.EffluentStock";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The service fills businessResult, which goes straight back to the caller unchanged.
            ServiceModel.ServiceProviderHelper<IInputEffluentStockService>.Instance.DeleteEffluentStocks(ids, out businessResult);
        }

        protected override string GetName(inputEffluentStockView view)
        {
            return view.Name;
        }

        protected override List<inputEffluentStockView> FilterItemsToDelete(List<inputEffluentStockView> deletedItems)
        {
            // Keeps only rows whose ProducedInFarmRightType is Limited and drops any other right
            // type. An empty input gives an empty list.
            return deletedItems.FindAll(effluentStock => effluentStock.ProducedInFarmRightType == RightType.Limited);
        }
    }
	#endregion
}
