/*
 * Sets up printing for the high environmental value document over a farm selection. The
 * constructor stamps the document kind on itself and on the given farm selection module, then
 * keeps that module so both agree on the document printed.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing.HighEnvironnementalValue
{
	public class HighEnvironnementalValuePrintingModule : FarmSelectionPrintingModule
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public HighEnvironnementalValuePrintingModule(SelectedFarmModule selectedFarmPrintingModule)
		{
			this.DocumentKind = DocumentKinds.HighEnvironmentValue;
			selectedFarmPrintingModule.DocumentKind = this.DocumentKind;
			this.SelectedFarmPrintingModule = selectedFarmPrintingModule;
		}

		#endregion Constructor
	}
}
