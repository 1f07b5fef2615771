/*
 * Holds five lazily created Global-scope descriptions of UI notifiers carrying
 * DataChangedNotifierEventArgs, one each for user, farm labor, company, farm and external third
 * data. Each property builds its description on first read and returns that same object
 * afterwards, so every caller reading one property gets one shared description. UserDataProvider,
 * for example, subscribes through UserDataNotifierChangedDescription and drops its user cache
 * whenever that notifier fires.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third
{
	public static class ThirdDataChangedNotifierDescriptions
	{
		/// <summary>
		/// Each backing field stays null until its property is read the first time.
		/// </summary>
		private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _farmLaborDataChangedNotifierDescription;

		private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _companyDataChangedNotifierDescription;

		private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _farmDataChangedNotifierDescription;

		private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _userDataChangedNotifierDescription;

		private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _externalThirdDataChangedNotifierDescription;

		public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> UserDataNotifierChangedDescription
		{
			get
			{
				// Casting to object makes this a plain reference check that bypasses any equality
				// operator the description type may overload.
				if ((object)_userDataChangedNotifierDescription == null)
				{
					// Global scope differs from the footer notifier descriptions, which use
					// Context scope.
					_userDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Global);
				}
				return _userDataChangedNotifierDescription;
			}
		}

		public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> FarmLaborDataNotifierChangedDescription
		{
			get
			{
				if ((object)_farmLaborDataChangedNotifierDescription == null)
				{
					_farmLaborDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Global);
				}
				return _farmLaborDataChangedNotifierDescription;
			}
		}

		public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> CompanyDataNotifierChangedDescription
		{
			get
			{
				if ((object)_companyDataChangedNotifierDescription == null)
				{
					_companyDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Global);
				}
				return _companyDataChangedNotifierDescription;
			}
		}

		public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> FarmDataNotifierChangedDescription
		{
			get
			{
				if ((object)_farmDataChangedNotifierDescription == null)
				{
					_farmDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Global);
				}
				return _farmDataChangedNotifierDescription;
			}
		}

		public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> ExternalThirdDataNotifierChangedDescription
		{
			get
			{
				if ((object)_externalThirdDataChangedNotifierDescription == null)
				{
					_externalThirdDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Global);
				}
				return _externalThirdDataChangedNotifierDescription;
			}
		}
	}
}
