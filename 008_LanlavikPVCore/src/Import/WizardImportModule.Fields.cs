using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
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

		/// <summary>
		/// The title of the wizard's form (set when the wizard starts and when it comes back to the file choice)
		/// </summary>
		public string WizardFormTitle
		{
			get { return base.GetValue(WizardFormTitleProperty); }
			set { base.SetValue(WizardFormTitleProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="WizardFormTitle"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, string> WizardFormTitleProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, string>("WizardFormTitle");

		#endregion

		#region Rights of the options

		/// <summary>
		/// The right on the geographic coordinate system options: write when the converter's coordinate system is a geographic one, none otherwise (set on its change)
		/// </summary>
		public RightType SrsGeoOverrideRightType
		{
			get { return base.GetValue(SrsGeoOverrideRightTypeProperty); }
			private set { base.SetValue(SrsGeoOverrideRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="SrsGeoOverrideRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> SrsGeoOverrideRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("SrsGeoOverrideRightType");

		/// <summary>
		/// The right on the name column option (the column of the data file the plot and secondary object names are read from)
		/// </summary>
		public RightType DBFColumnOverrideRightType
		{
			get { return base.GetValue(DBFColumnOverrideRightTypeProperty); }
			private set { base.SetValue(DBFColumnOverrideRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="DBFColumnOverrideRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> DBFColumnOverrideRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("DBFColumnOverrideRightType");

		/// <summary>
		/// The right on the object business kind option (the kind given to the objects imported)
		/// </summary>
		public RightType ObjectBusinessKindOverrideRightType
		{
			get { return base.GetValue(ObjectBusinessKindOverrideRightTypeProperty); }
			private set { base.SetValue(ObjectBusinessKindOverrideRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="ObjectBusinessKindOverrideRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> ObjectBusinessKindOverrideRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("ObjectBusinessKindOverrideRightType");

		/// <summary>
		/// The right on the layer option (the layer of the drawing file read)
		/// </summary>
		public RightType LayersOverrideRightType
		{
			get { return base.GetValue(LayersOverrideRightTypeProperty); }
			private set { base.SetValue(LayersOverrideRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="LayersOverrideRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> LayersOverrideRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("LayersOverrideRightType");

		/// <summary>
		/// The right on the intra-plot options (the kind of intra-plot data read and its columns)
		/// </summary>
		public RightType IntraPlotOptionsRightType
		{
			get { return base.GetValue(IntraPlotOptionsRightTypeProperty); }
			private set { base.SetValue(IntraPlotOptionsRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="IntraPlotOptionsRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> IntraPlotOptionsRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("IntraPlotOptionsRightType");

		/// <summary>
		/// The right on the accounting options (the financial period and the accounts read)
		/// </summary>
		public RightType BellatroComptaOptionsRightType
		{
			get { return base.GetValue(BellatroComptaOptionsRightTypeProperty); }
			private set { base.SetValue(BellatroComptaOptionsRightTypeProperty, value); }
		}

		/// <summary>
		/// The property of <see cref="BellatroComptaOptionsRightType"/>
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType> BellatroComptaOptionsRightTypeProperty =
			new ViewBase<ItemOfEntity<ImportParameters>>.ViewValueProperty<WizardImportModule, RightType>("BellatroComptaOptionsRightType");

		#endregion
	}
}
