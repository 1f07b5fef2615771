/*
 * Loads the debug parameters for the current setting mode from the settings service into the
 * current entity, and writes them back whenever the manager's save runs. A reset command sets each
 * debug parameter item of the current item to "0". The form calls LoadData after building the
 * module, and the module hooks its save handler in its constructor. Violations from either the
 * load or the save are passed to ThrowBusinessResult.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Contracts;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// DebugParamsSettings -- Module associé au widget de saisie des preférences utilisateurs sur le fonctionnement de l'application
    /// </summary>
    public class DebugParamsSettingsModule : UIItemModule<PV.Common.Settings.DebugParamsSettings, InputDebugParamsSettings.DebugParamsSettingsView>
    {
        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DebugParamsSettingsModule"/>.
        /// </summary>
        public DebugParamsSettingsModule()
            : base(UIModuleBaseOptions.ValidationScopeStable)
        {
            // Attaching the handler here means each save on this module's manager sends
            // CurrentEntity to the settings service.
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_SaveExecuted);
        }



        /// <summary>
        /// Gets the ResetAllParamsCommand.
        /// </summary>
        public ViewCommand ResetAllParamsCommand
        {
            // The command is resolved through the static ResetAllParamsCommandProperty
            // registration, whose execute callback is ResetAllParamsCommandProperty_Execute.
            get { return this.GetValue(ResetAllParamsCommandProperty); }
        }

        /// <summary>
        /// Identifies the <see cref = "ResetAllParamsCommand" /> command.
        /// </summary>
        public readonly new static ViewBase<ItemOfEntity<PV.Common.Settings.DebugParamsSettings>>.ViewCommandProperty<DebugParamsSettingsModule> ResetAllParamsCommandProperty = new ViewBase<ItemOfEntity<PV.Common.Settings.DebugParamsSettings>>.ViewCommandProperty<DebugParamsSettingsModule>("ResetAllParamsCommand", ResetAllParamsCommandProperty_Execute);
        /// <summary> 
        /// ResetAllParamsCommand
        /// </summary> 
        private static void ResetAllParamsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<DebugParamsSettingsModule> e)
        {
            // Parameter values are text, so the reset writes the string "0" rather than a number,
            // and it does this for every item in the list.
            foreach (var debugParamsItem in e.EntityView.CurrentItem.DebugParamsItems)
            {
                debugParamsItem.BeginEdit();
                debugParamsItem.ParameterValue = "0";
            }
            // EndEdit is called once on the view after all items have been changed, not once per
            // item.
            e.EntityView.EndEdit();
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Save new settings file to storage 
            BusinessResult companyBusinessResult;
            // The save targets the same setting mode that LoadData read from, and any problems
            // come back through the out result.
            ServiceProviderHelper<ISettingsService>.Instance.SaveDebugParams(this.CurrentEntity, PVContextManager.CurrentSettingMode, out companyBusinessResult);
            if (companyBusinessResult.HasViolations())
            {
                // e.Success is set after ThrowBusinessResult, so the save is marked failed only if
                // that call returns.
                ThrowBusinessResult(companyBusinessResult);
                e.Success = false;
            }
        }


        /// <summary>
        /// Chargement des préférences utilisateurs
        /// </summary>
        public void LoadData()
        {
            BusinessResult result;
            // CurrentEntity is assigned before the violations are checked, so it is replaced even
            // when the load reports problems.
            var resultEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadDebugParams(PVContextManager.CurrentSettingMode, out result);
            this.CurrentEntity = resultEntity;

            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }
    }
}
