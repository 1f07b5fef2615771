using System.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using System.Windows.Markup;

namespace Lanlavik.PV.Core.Printing.Document {
	/// <summary>
	/// Logique d'interaction pour InputDocumentForm.xaml
	/// </summary>
	public partial class InputDocumentForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm {
		/// <summary>
		/// Méthode InitializeModule
		/// </summary>
		private void InitializeModule() {
			this.Module = new InputDocumentModule();
		}

		/// <summary>
		/// Accesseur du module de données parent de ce composant
		/// </summary>
		public InputDocumentModule Module {
			get {
				return (InputDocumentModule)this.InternalModule;
			}
			set {
				// Both base slots get the same module; the getter reads InternalModule back as
				// InputDocumentModule, so assigning a different type elsewhere would make it
				// throw.
				this.InternalPVModule = value;
				this.InternalModule = value;
			}
		}

		/// <summary>
		/// constructeur
		/// </summary>
		public InputDocumentForm() {
			// Components load before the module is created, and LoadData relies on Module being
			// set.
			this.InitializeComponent();
			this.InitializeModule();
		}

		/// <summary>
		/// Load form
		/// </summary>
		protected override bool LoadData() {
			return this.Module.LoadData();
		}
	}
}
