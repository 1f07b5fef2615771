using System.CodeDom.Compiler;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Resources;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Vue de saisie de l'assistance renommage de FarmGroup
    /// </summary>
    public class RenameFarmGroupView : EntityViewBase<RenameFarmGroup>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<RenameFarmGroup, RenameFarmGroupView> RenameFarmGroupViewInstance = new EntityInstanceProperty<RenameFarmGroup, RenameFarmGroupView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameFarmGroup, RenameFarmGroupView, System.Guid?> CurrentFarmGroupIdProperty = new EntityValueProperty<RenameFarmGroup, RenameFarmGroupView, System.Guid?>("CurrentFarmGroupId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameFarmGroup, RenameFarmGroupView, string> NewFarmGroupNameProperty = new EntityValueProperty<RenameFarmGroup, RenameFarmGroupView, string>("NewFarmGroupName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? CurrentFarmGroupId
        {
            get { return GetValue<System.Guid?>(CurrentFarmGroupIdProperty); }
            set { SetValue<System.Guid?>(CurrentFarmGroupIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NewFarmGroupName
        {
            get { return GetValue<string>(NewFarmGroupNameProperty); }
            set { SetValue<string>(NewFarmGroupNameProperty, value); }
        }

        #region Constructeur
        /// <summary>
        /// Constructeur
        /// </summary>
        public RenameFarmGroupView()
        {
            LookupFarmGroupModule.LookupEvents[CurrentFarmGroupIdProperty].Initialize += InputAssistanceActionModule_Initialize;
        }
        #endregion

        #region Evènements

        internal void InputAssistanceActionModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Small;
            e.Params.CanApplyFarmThreshold = false;
        }
        #endregion

        /// <summary>
        /// exécuter
        /// </summary>
        /// <returns>résultat de l'opération</returns>
        public bool Execute()
        {
            if (!CheckBusinessResult(AssistanceActionRule.CheckFarmGroupData(UpdatingEntity)))
            {
                return false;
            }

            // Recherche du nom actuel du groupe
            string farmName = Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(CurrentFarmGroupId.Value)?.Name;

            IInputAssistanceActionService inputAssistanceActionService = Module.InstanceOf<IInputAssistanceActionService>();

            // Confirmation message
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Assistance.Message.ConfirmUpdateFarmGroupName", farmName, NewFarmGroupName)) != MessageBoxResult.OK)
            {
                return false;
            }
            // Le business est-il vérifié ?
            if (!CheckBusinessResult(inputAssistanceActionService.UpdateFarmGroup(UpdatingEntity)))
            {
                return false;
            }
            // Résultat OK : il faut relancer une requête sur le data provider
            Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).InvalidateAllQueries();

            // Success message
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));

            return true;
        }

        /// <summary>
        /// Initialisation spécifique de l'assistance
        /// </summary>
        public void ResetData()
        {
            // Recherche le nombre d'enregistrement dans le dataProvider
            IEnumerable<LookupFarmGroup> farmGroups = Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities();
            BeginEdit();
            if (farmGroups.Count() == 1)
            {
                // Initialisation du seul élément trouvé dans le dataProvider
                CurrentFarmGroupId = farmGroups.First().Id;
            }
            else
            {
                CurrentFarmGroupId = null;
            }
            NewFarmGroupName = null;
        }
    }
}
