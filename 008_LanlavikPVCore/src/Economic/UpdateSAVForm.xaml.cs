using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Economic
{
	/// <summary>
	/// Classe UpdateSAV
	/// </summary>
	public partial class UpdateSAVForm : Lanlavik.Progiciel.Windows.UIForm
	{
		/// <summary>
		///   Module de données utilisé par la fenêtre.
		/// </summary>
		/// <value>Module de données utilisé par la fenêtre.</value>
		/// <remarks>Référece à <see cref="Module"/>.</remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Values validated upstream")]
		public UpdateSAVModule Module
		{
			get
			{
				return (UpdateSAVModule)InternalModule;
			}
			set
			{
				InternalModule = value;
			}
		}

		/// <summary>
		///   Initialise une nouvelle instance de la classe <see cref="UpdateSAVForm"/>.
		/// </summary>
		public UpdateSAVForm()
		{
			// Subscribed before InitializeComponent so that a parameter change raised while the
			// window is being built still sets the action and the title.
			PrepareParamChanged += UIFormBase_PrepareParamChanged;

			InitializeComponent();

			// Initialisation du module de données
			InitializeModule();
		}

		/// <summary>
		///   Crée le module de données utilisé par la fenêtre.
		/// </summary>
		private void InitializeModule()
		{
			// The Module setter stores the instance in InternalModule, and the getter casts it
			// back to UpdateSAVModule, so only that type should be assigned here.
			Module = new UpdateSAVModule();
		}

		private void UIFormBase_PrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			if (e.Param != null)
			{
				// The parameter text becomes the update action, which the save handler matches
				// against "Stock" and "EconomicItem" and uses in the resource keys for its
				// messages.
				Module.UpdateAction = e.Param.ToString();
				// The title key is built from the parameter, for example
				// "Core.Economic.UpdateSAVForm.StockFormTitle" when the parameter is Stock.
				Title = ApplicationResources.Instance.GetString(FormattableString.Invariant($"Core.Economic.UpdateSAVForm.{e.Param}FormTitle"));
			}
		}
	}
}
