/*
 * Links a map kind to two child modules, the entity selection and the printing zone, both supplied
 * by the hosting form. Setup stores the given printing parameters and calls Setup(null) on both
 * children, and LocalSetup runs it with null. The rights, locking and info-message overrides do
 * nothing, and OnRightChanged returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Printing.Map
{
	#region Module : PrintingModule


	public class PrintingModule : UIModuleBase
	{
		#region Constructors

		/// <summary>
		/// Stores the arguments without null checks, so both child modules must be set before Setup
		/// dereferences them.
		/// </summary>
		public PrintingModule(MapKind mapKind, IUIModule selectionModule, IUIModule printingZoneModule)
		:
			base("PrintingModule")
		{
			_mapKind = mapKind;
			_selectionModule = selectionModule;
			_printingZoneModule = printingZoneModule;
		}

		#endregion


		#region Properties

		public MapKind MapKind
		{
			get { return _mapKind; }
		}

		public IUIModule SelectionModule
		{
			get { return _selectionModule; }
		}

		public IUIModule PrintingZoneModule
		{
			get { return _printingZoneModule; }
		}
		#endregion


		#region Public Methods

		protected override void ManageRights()
		{
		}

		protected override void LocalSetup()
		{
			Setup(null);
		}

		/// <summary>
		/// Both children always receive null, whatever param holds.
		/// </summary>
		public void Setup(DocumentPrintingParameters param)
		{
			_parameters = param;
			SelectionModule.Setup(null);
			PrintingZoneModule.Setup(null);
		}


		protected override void ManageInfoMessages()
		{
		}


		protected override bool OnRightChanged(FunctionRightChangeEventArgs e)
		{
			return false;
		}

		protected override void LockModule()
		{
		}

		protected override void UnlockModule()
		{
		}

		#endregion


		#region Fields

		MapKind _mapKind;
		IUIModule _selectionModule;
		IUIModule _printingZoneModule;

		/// <summary>
		/// Holds the parameters from the last Setup call. LocalSetup resets them to null.
		/// </summary>
		DocumentPrintingParameters _parameters;

		#endregion
	}

	#endregion
}
