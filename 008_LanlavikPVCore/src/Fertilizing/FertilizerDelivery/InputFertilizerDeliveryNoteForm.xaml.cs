using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Entities;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
	/// <summary>
	/// Formulaire de l'écran 10418 : Gestion des bons de livraison des engrais
	/// </summary>
	public partial class InputFertilizerDeliveryNoteForm : UIEntityForm.UIEntityForm
	{
		#region Methods

		/// <summary>
		/// Methode permettant d'initialisation des variables du module
		/// </summary>
		private void InitializeModule()
		{
			//Création du module
			this.Module = UIModuleFactory.CreateModule<InputFertilizerDeliveryNoteModule>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Module associé au formulaire
		/// Contient la logique metier de l'écran
		/// </summary>
		public new InputFertilizerDeliveryNoteModule Module
		{
			// The cast fails if InternalModule holds another module type, so assign it only
			// through this setter.
			get { return (InputFertilizerDeliveryNoteModule)base.InternalModule; }
			// Both backing fields must receive the same module; setting only base.InternalModule
			// would leave InternalPVModule stale.
			set { InternalPVModule = value; base.InternalModule = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructeur du formulaire
		/// </summary>
		public InputFertilizerDeliveryNoteForm()
		{
			// Initialisation des composants
			this.InitializeComponent();

			// Initialisation du module du formulaire
			this.InitializeModule();
		}

		#endregion




		#region Methods

		/// <summary>
		/// Loads this screen's module data first; the &amp;&amp; short-circuits, so base.LoadData()
		/// runs only when the module load returns true, and a module failure returns false without
		/// loading the base form.
		/// </summary>
		protected override bool LoadData()
		{
			return Module.LoadData() && base.LoadData();
		}

		#endregion




	}
}
