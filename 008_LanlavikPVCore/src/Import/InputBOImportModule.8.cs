using Lanlavik.Data;
using Lanlavik.PV.Common.Engine;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Storage;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.LoadModules;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.UITypeEditors;
using Lanlavik.Windows.UITypeEditors.Import;
using Lanlavik.IC.Core.IO;
using Lanlavik.IC.Core.UI.UITypeEditors.Files;
using Lanlavik.MDO.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Conduct;
using Lanlavik.PV.Common.Import.Predefined;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.Tools;
using Lanlavik.PV.Common.Variables;

namespace Lanlavik.PV.Core.Import
{
	/// <remarks>
	/// Class defining the module that handles the display and the edition of an input file format.
	/// </remarks>
	public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
	{
	}
}
