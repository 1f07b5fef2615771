/*
 * Equipment input view built on ActionProdFactView. Its constructor attaches a validation handler
 * that passes the updating entity and the business result to ActionRule.CheckActionEquipment.
 */
using System;
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.ComponentModel;
using Lanlavik;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Action.InputAction
{
	public class ActionEquipmentView : ActionProdFactView<ActionEquipment, ActionEquipmentView, ActionSupportEquipment, ActionSupportEquipmentView>
	{
		public ActionEquipmentView() : base()
		{
			ActionProdFactViewInstance.Validating += ActionProdFactViewInstance_Validating;
		}
		private void ActionProdFactViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActionEquipment, ActionEquipmentView> e)
		{
			// Validation is skipped while ProdFactId is null or empty, so the equipment rules
			// apply only once an entry is linked to a ProdFact.
			if (!e.EntityView.ProdFactId.IsNullOrEmpty())
			{
				new ActionRule().CheckActionEquipment(e.EntityView.UpdatingEntity, e.BusinessResult);
			}
		}
	}
}
