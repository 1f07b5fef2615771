using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.MergeFarmGroup.MergeFarmGroup;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    /// <summary>
    /// Module du composant de l'écran pour le regroupement des groupes d'exploitations
    /// </summary>
    public class MergeFarmGroupModule : UIItemModule<Common.Third.MergeFarmGroup.MergeFarmGroup, MergeFarmGroupView>
	{
		#region Variables privées

		/// <summary>
		/// Identifiants des exploitations sélectionnées pour la fusion
		/// </summary>
		private HashSet<Guid> _farmIds;

		/// <summary>
		/// Identifiants des groupes d'exploitations sélectionnés pour la fusion
		/// </summary>
		private HashSet<Guid> _farmGroupIds;
		
		/// <summary>
		/// Module de l'écran de l'exploitation d'où a été appelée le formulaire
		/// </summary>
		private InputFarmModule _inputFarmModule;

		/// <summary>
		/// Label des modules commerciaux activés dans le logiciel
		/// </summary>
		private string _commercialModulesLabel;

		/// <summary>
		/// Label indiquant le nombre d'exploitations et de groupes d'exploitations sélectionnées ainsi que des informations complémentaires.
		/// </summary>
		private string _farmFarmGroupInfo;

		/// <summary>
		/// Company of the farm, handed over through MergeFarmGroupParams.
		/// </summary>
		private Guid _company;

		/// <summary>
		/// Type de droit de l'affichage de avertissement concernant les modules commerciaux
		/// </summary>
		private RightType _displayed;

		#endregion Variables privées

		#region Propriétés

		/// <summary>
		/// Identifiants des exploitations sélectionnées pour la fusion
		/// </summary>
		public HashSet<Guid> FarmIds { get { return this._farmIds; } set { this._farmIds = value; } }

		/// <summary>
		/// Identifiants des groupes d'exploitations sélectionnés pour la fusion
		/// </summary>
		public HashSet<Guid> FarmGroupIds { get { return this._farmGroupIds; } set { this._farmGroupIds = value; } }

		/// <summary>
		/// InputFarmModule de l'écran de l'exploitation
		/// </summary>
		public InputFarmModule InputFarmModule { get { return this._inputFarmModule; } set { this._inputFarmModule = value; } }

		/// <summary>
		/// Label des modules commerciaux activées dans le logiciel
		/// </summary>
		public string CommercialModulesLabel { 
			// Rebuilt on every read, so the cached field and the setter never affect what is
			// returned.
			get
			{
				this._commercialModulesLabel = string.Empty;
                BusinessResult businessResult = new BusinessResult();

				// A warning line is added only when the customer kind is SynchroAndOffline and the
				// matching commercial module is present. In any other context the label is empty.
				bool isSynchroAndOfflineContext = FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.SynchroAndOffline;
				// Both checks share one BusinessResult, whose violations are never inspected here.
				bool containsOffline = FunctionManagerClientHelper.SolutionContainsCommercialModules(CommercialModuleKinds.OffLineMode, true, businessResult);
				bool containsSynchro = FunctionManagerClientHelper.SolutionContainsCommercialModules(CommercialModuleKinds.SynchroMode, true, businessResult);
				StringBuilder stringBuilder = new StringBuilder();
				// Clear does nothing on a freshly created builder.
				stringBuilder.Clear();
				if (isSynchroAndOfflineContext && containsOffline)
				{
					stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.OfflineMode"));
				}
				if (isSynchroAndOfflineContext && containsSynchro)
				{
					stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.SynchroMode"));
				}
				this._commercialModulesLabel = stringBuilder.ToString();
				return this._commercialModulesLabel;
			}
			set
			{
				this._commercialModulesLabel = value;
			}
		}

		/// <summary>
		/// Rebuilt on every read from the current selection counts, followed by a duration alert
		/// and a prompt to choose the destination group.
		/// </summary>
		public string FarmFarmGroupInfo {
			get {
				
				StringBuilder stringBuilder = new StringBuilder();
				
				int nbFarmGroup = 0;
				int nbFarm = 0;

                // Throws if FarmIds or FarmGroupIds was not set through MergeFarmGroupParams
                // before this is read.
                nbFarm = this.FarmIds.Count;
                nbFarmGroup = this.FarmGroupIds.Count;
                // For example, 3 farms and 2 groups give the resource text formatted with (3, 2),
                // farms first.
                stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.NumberFarmGroup", nbFarm, nbFarmGroup));

                stringBuilder.AppendLine("");

				stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.MergeAlertMergeDuration"));

				stringBuilder.AppendLine("");

				stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Core.Third.MergeFarmGroup.MergeFarmGroupForm.SelectDestinationFarmGroup"));

				this._farmFarmGroupInfo = stringBuilder.ToString();

				return this._farmFarmGroupInfo;
			}
			set { this._farmFarmGroupInfo = value; }
		}

		public Guid Company
        {
			get { return this._company; }
			set { this._company = value; }
        }

		/// <summary>
		/// Type de droit de l'affichage de avertissement concernant les modules commerciaux
		/// </summary>
		public RightType Displayed
		{
			// Derived from CommercialModulesLabel on every read. The warning is Hidden when the
			// label is empty and Visible otherwise, so the setter's value never sticks.
			get {
				if (string.IsNullOrEmpty(this.CommercialModulesLabel))
				{
					this._displayed = RightType.Hidden;
				}
				else
				{
					this._displayed = RightType.Visible;
				}
				return this._displayed;
			}
			set
			{
				this._displayed = value;
			}
		}

		#endregion Propriétés

		#region Contructeurs

		/// <summary>
		/// Constructeur
		/// </summary>
		public MergeFarmGroupModule()
        {
			// On Ok, the chosen destination is copied back to the calling farm screen before the
			// command runs.
			this.Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
			
			//Ajoute un évènement sur le groupe d'exploitations demandé par la lookup de l'écran
			LookupFarmGroupModule.LookupEvents[MergeFarmGroupView.MergeFarmGroupDestinationIdProperty].Initialize += this.LookupFarmGroup_Initialize;

			this.CurrentEntity = new Common.Third.MergeFarmGroup.MergeFarmGroup();
        }

		/// <summary>
		/// Restricts the destination lookup to the groups selected for the merge, so the
		/// destination can only be one of them.
		/// </summary>
		private void LookupFarmGroup_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<Common.Third.Farm.LookupFarmGroupFilter> e)
		{			
			e.Params.LoadingLevel = LoadingLevel.High;
			e.Params.CompanyOverrideRightType = RightType.Hidden;
			// ToList throws if FarmGroupIds is null when the lookup opens.
			e.Params.FarmGroupIds = this.FarmGroupIds.ToList();
        }

		private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
		{
			if (e.Command.Equals(UICommands.Ok))
			{
				// Requires InputFarmModule to have been supplied through the params; if it is
				// null, this line throws. An unselected destination is passed on as Guid.Empty.
				this.InputFarmModule.MergeFarmGroupDestinationId = this.CurrentItem.MergeFarmGroupDestinationId;
			}
		}

		#endregion Contructeurs
	}
}
