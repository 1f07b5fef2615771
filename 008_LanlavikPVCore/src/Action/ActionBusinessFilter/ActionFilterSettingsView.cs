/*
 * Adds the hand-written half of the action filter settings view. A static constructor routes
 * validation of the whole settings entity to ActionRule. Three short-valued flags each expose one
 * bit of ActionStatuses for checkbox-style binding. Three RightType properties show only the input
 * fields that match the chosen ActionPeriodKinds. All three flags read and write the same
 * ActionStatuses value, and setting one leaves the other two bits as they were.
 */
using System;
using Lanlavik.PV.Common.Action;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Action.ActionBusinessFilter
{
	public partial class ActionFilterSettingsView : SettingsBaseView<ActionFilterSettings>
	{
		static ActionFilterSettingsView()
		{
			// The handler is attached once for the type, in the static constructor, so every
			// instance's entity validation goes through the same static method.
			ActionFilterSettingsViewInstance.Validating += ActionFilterSettingsViewInstance_Validating;
		}

		private static void ActionFilterSettingsViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActionFilterSettings, ActionFilterSettingsView> e)
		{
			new ActionRule().CheckActionFilterSettings(e.EntityView.UpdatingEntity, e.BusinessResult);
		}

		public short IsAdvised
		{
			get { return ((ActionStatuses & ActionStatuses.Stillto_be_advise) == ActionStatuses.Stillto_be_advise ? (short)1 : (short)0); }
			// Any value other than 0 or 1 leaves ActionStatuses unchanged. Clearing keeps only the
			// Realized and Planned bits, so Planned|Stillto_be_advise becomes Planned.
			set
			{
				if (value == 0)
				{
					ActionStatuses = (ActionStatuses & ActionStatuses.Realized) | (ActionStatuses & ActionStatuses.Planned);
				}
				if (value == 1)
				{
					ActionStatuses = ActionStatuses | ActionStatuses.Stillto_be_advise;
				}
			}
		}
		public short IsPlanned
		{
			get { return ((ActionStatuses & ActionStatuses.Planned) == ActionStatuses.Planned ? (short)1 : (short)0); }
			set
			{
				if (value == 0)
				{
					ActionStatuses = (ActionStatuses & ActionStatuses.Stillto_be_advise) | (ActionStatuses & ActionStatuses.Realized);
				}
				if (value == 1)
				{
					ActionStatuses = ActionStatuses | ActionStatuses.Planned;
				}
			}
		}
		public short IsRealized
		{
			get { return ((ActionStatuses & ActionStatuses.Realized) == ActionStatuses.Realized ? (short)1 : (short)0); }
			set
			{
				if (value == 0)
				{
					ActionStatuses = (ActionStatuses & ActionStatuses.Planned) | (ActionStatuses & ActionStatuses.Stillto_be_advise);
				}
				if (value == 1)
				{
					ActionStatuses = ActionStatuses | ActionStatuses.Realized;
				}
			}
		}


		/// <summary>
		/// DependOn ties each of these RightTypes to ActionPeriodKinds. Each field is ReadWrite
		/// only for its own period kind and Invisible otherwise, so at most one of the three inputs
		/// is shown at a time.
		/// </summary>
		[DependOn("ActionPeriodKinds")]
		public RightType ForNumberDaysRightType
		{
			get
			{
				if (ActionPeriodKinds == ActionPeriodKinds.ActionsForNumDays)
				{
					return RightType.ReadWrite;
				}
				return RightType.Invisible;
			}
		}

		[DependOn("ActionPeriodKinds")]
		public RightType DateRightType
		{
			get
			{
				if (ActionPeriodKinds == ActionPeriodKinds.ActionsAtDateAndMore)
				{
					return RightType.ReadWrite;
				}
				return RightType.Invisible;
			}
		}

		[DependOn("ActionPeriodKinds")]
		public RightType LastActionsRightType
		{
			get
			{
				if (ActionPeriodKinds == ActionPeriodKinds.ActionsXLast)
				{
					return RightType.ReadWrite;
				}
				return RightType.Invisible;
			}
		}
	}
}
