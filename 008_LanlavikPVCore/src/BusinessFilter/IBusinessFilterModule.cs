/*
 * Filter module contract covering clearing, loading and saving the filter, reacting to default
 * filter setting changes, and linking to its host modules.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.BusinessFilter
{
	public interface IBusinessFilterModule
	{
		void ClearFilter();

		void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings);

		void LoadFilter();

		void SaveFilter();

		IPVModule HostModule { get; set; }

		InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
	}
}
