using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Resources;
using Lanlavik.PV.Common.Assistance;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Vue de saisie de l'assistance deletePhytoUse
    /// </summary>
    public class DeletePhytoUseView : EntityViewBase<DeletePhytoUse>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<DeletePhytoUse, DeletePhytoUseView> DeletePhytoUseViewInstance = new EntityInstanceProperty<DeletePhytoUse, DeletePhytoUseView>();

        /// <summary>
        /// exécuter
        /// </summary>
        /// <returns>résultat de l'opération</returns>
        public bool Execute()
        {
            IInputAssistanceActionService inputAssistanceActionService = Module.InstanceOf<IInputAssistanceActionService>();

            int totalCount = (int)inputAssistanceActionService.GetTotalPhytoUseCount().Value;

            int totalDeleteCount;
            Lanlavik.Wait l_Wait = new Lanlavik.Wait();
            try
            {
                l_Wait.Start(WaitDialogMode.WithThread, WaitOptions.None, totalCount, "", "Chargement...");

                do
                {
                    // Suppression des usages phyto
                    BusinessResult<int> deletePhytoUseResult = inputAssistanceActionService.DeleteAllPhytoUse();
                    if (!CheckBusinessResult(deletePhytoUseResult))
                    {
                        DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.ErrorMessage"));
                        return false;
                    }

                    totalDeleteCount = deletePhytoUseResult.Value;
                    l_Wait.Progress(totalDeleteCount);

                } while (totalDeleteCount != 0);
            }
            finally
            {
                l_Wait.Stop();
            }

            // Success message
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));
            return true;
        }
    }
}
