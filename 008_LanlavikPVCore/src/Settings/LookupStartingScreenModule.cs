/*
 * Lists the screens offered at application start, in the order returned: MainMenu and Map always,
 * and each other screen only when its function's right type is not System.
 */
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Gère la liste des menus possibles à afficher au démarrage de l'application
    /// </summary>
    public class LookupStartingScreenModule : Lanlavik.Windows.Lookups.EnumLookupModule<LookupStartingScreenModule, StartingScreen, Lanlavik.Windows.Lookups.Internal.LookupParamsEmpty>
    {
        protected override IEnumerable<StartingScreen> LoadValues()
        {
            List<StartingScreen>  enumde=new List<StartingScreen> () ;
            enumde.Add(StartingScreen.MainMenu);
            // Each GetFunction result is used directly, so every id checked here must resolve to a
            // function.
            if (FunctionManager.Instance.GetFunction("54").RightType != Rights.RightType.System)
            {
               enumde.Add(StartingScreen.Fields);
            }
            if (FunctionManager.Instance.GetFunction("100").RightType != Rights.RightType.System)
            {
               enumde.Add(StartingScreen.CropPlanning);
            }
            if (FunctionManager.Instance.GetFunction("66").RightType != Rights.RightType.System)
            {
             enumde.Add(StartingScreen.Production);
            }
            // Map is added unconditionally, between Production and List.
            enumde.Add(StartingScreen.Map);
            if (FunctionManager.Instance.GetFunction("275").RightType != Rights.RightType.System)
            {
                enumde.Add(StartingScreen.List);
            }
            return enumde;
        }
    }
}
