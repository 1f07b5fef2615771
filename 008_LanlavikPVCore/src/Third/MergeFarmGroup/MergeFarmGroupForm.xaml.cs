using System.Windows;
using Lanlavik.PV.Core.Third.MergeFarmGroup.MergeFarmGroup;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    /// <summary>
    /// Interaction logic for MergeFarmGroupForm.xaml
    /// </summary>
    public partial class MergeFarmGroupForm
    {
		#region Propriétés

		/// <summary>
		/// Module de l'écran des groupes d'exploitations à fusionner
		/// </summary>
		public MergeFarmGroupModule Module { get { return (MergeFarmGroupModule)this.InternalModule; } }

		#endregion Propriétés

		#region Contructeur

		/// <summary>
		/// Constructeur
		/// </summary>
		public MergeFarmGroupForm()
		{
			// InitializeComponent must run before the module is created, and the module must exist
			// before PrepareParamChanged fires, since the handler writes straight into
			// this.Module.
			this.InitializeComponent();

			//Initialisation du module de l'écran
			this.InitializeModule();

			//bind event param changed
			this.PrepareParamChanged += this.MergeFarmGroupForm_PrepareParamChanged;
        }

        #endregion Contructeur

		/// <summary>
		/// Copies the caller's selection and context into the module. Parameters of any other type
		/// are ignored, so the module keeps whatever values it already had.
		/// </summary>
		private void MergeFarmGroupForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			if (e.Param is MergeFarmGroupParams)
			{
				var param = (MergeFarmGroupParams)e.Param;
				// The sets are assigned by reference, not copied, so the module and the caller
				// share the same HashSet instances.
				this.Module.FarmIds = param.FarmIds;
				this.Module.FarmGroupIds = param.FarmGroupIds;
				this.Module.InputFarmModule = param.InputFarmModule;
				this.Module.Company = param.Company;
			}
		}

		#region Méthodes Privées

		/// <summary>
		/// Initialisation du module du formulaire
		/// </summary>
		private void InitializeModule()
        {
            this.InternalModule = UIModuleFactory.CreateModule<MergeFarmGroupModule>();
        }

        #endregion Méthodes Privées
    }
}
