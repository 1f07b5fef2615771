/*
 * Lazily creates two Context-scope notifier descriptions for footer updates: one for farm labor
 * with FarmLaborFooterNotifierEventArgs and one for external third with
 * ExternalThirdFooterNotifierEventArgs. Each getter makes its description on first read and
 * returns that same object on every later read.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Third.ExternalThird;

namespace Lanlavik.PV.Core.Third
{
	public static class ThirdFooterNotifierDescriptions
	{
		private static ObjectDescription<UINotifier<FarmLaborFooterNotifierEventArgs>> _farmLaborFooterNotifierDescription;

		private static ObjectDescription<UINotifier<ExternalThirdFooterNotifierEventArgs>> _externalThirdFooterNotifierDescription;

		public static ObjectDescription<UINotifier<FarmLaborFooterNotifierEventArgs>> FarmLaborFooterNotifierDescription
		{
			get
			{
				if ((object)_farmLaborFooterNotifierDescription == null)
				{
					// Context scope here contrasts with the Global scope used for the data-changed
					// notifier descriptions.
					_farmLaborFooterNotifierDescription = new ObjectDescription<UINotifier<FarmLaborFooterNotifierEventArgs>>(ObjectScope.Context);
				}
				return _farmLaborFooterNotifierDescription;
			}
		}

		public static ObjectDescription<UINotifier<ExternalThirdFooterNotifierEventArgs>> ExternalThirdFooterNotifierDescription
		{
			get
			{
				if ((object)_externalThirdFooterNotifierDescription == null)
				{
					_externalThirdFooterNotifierDescription = new ObjectDescription<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ObjectScope.Context);
				}
				return _externalThirdFooterNotifierDescription;
			}
		}
	}
}
