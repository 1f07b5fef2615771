using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Import
{
	public partial class WizardImportModule
	{
		#region Fields

		/// <summary>
		/// The communication with the import's caller (treatment callback, wizard start, steps to display, save level and
		/// active sheet asked for)
		/// </summary>
		private IEVisualCommunication _importVisualCommunication;

		/// <summary>
		/// The default filter the wizard was opened with (its farm group and company fill the lookups)
		/// </summary>
		private DefaultFilterSettings _defaultFilter;

		/// <summary>
		/// The business kind of the active sheet (Guid.Empty without an active sheet)
		/// </summary>
		private Guid _sheetBusinessKindId;

		/// <summary>
		/// The level the secondary objects are saved at: the right link level of the active sheet
		/// </summary>
		private RightLinkLevel _levelSaveObjetSecondary;

		/// <summary>
		/// The id of the active sheet (Guid.Empty without an active sheet)
		/// </summary>
		private Guid _activeSheetId;

		/// <summary>
		/// The geometry types of the object kinds of the active sheet
		/// </summary>
		private List<GeometryType> _sheetGeometryManaged;

		/// <summary>
		/// The concept whose options are shown
		/// </summary>
		private Concept _conceptForOption;

		/// <summary>
		/// The import settings of the concept at the farm level (last launch, path), loaded once
		/// </summary>
		private IESelectedConceptSettings _importDefaultSettings;

		/// <summary>
		/// The name of the import last launched
		/// </summary>
		private string _importName;

		/// <summary>
		/// The command that replaces the create item of the lookups by an empty item, made once
		/// </summary>
		private DelegateCommand _replaceCreateToEmptyItemCommand;

		#endregion

		#region Properties

		/// <summary>
		/// The wait step of the wizard, which runs the import in the background
		/// </summary>
		public WizardWaitManager WizardWaitManager { get; set; }

		/// <summary>
		/// The steps of the wizard and its commands (made by InitWizardManager)
		/// </summary>
		public Lanlavik.Windows.Data.WizardManager WizardManager { get; set; }

		/// <summary>
		/// The concept imported
		/// </summary>
		public Concept ConceptId { get; set; }

		#endregion
	}
}
