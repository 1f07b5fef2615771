using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import
{
	/// <remarks>
	/// Class defining the module that handles the display and the edition of an input file format.
	/// </remarks>
	public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
	{
	}
}
