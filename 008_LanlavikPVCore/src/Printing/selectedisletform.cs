/*
 * Code-behind for the islet selection form. It creates the SelectedIsletModule, overrides the
 * rights of one of two islet code controls depending on the right of function "239", and sets the
 * plan surface header with the module's surface unit symbol.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Rights;
using System.Windows;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Logique d'interaction pour SelectedIsletForm.xaml
    /// </summary>
    public partial class SelectedIsletForm : Progiciel.Windows.UIForm
    {
        #region INTERNAL MODULE
        public SelectedIsletModule Module
        {
            get { return (SelectedIsletModule)InternalModule; }
            private set { InternalModule = value; }
        }
        #endregion

        #region Constructor
        public SelectedIsletForm()
        {
            // Created before InitializeComponent; the header text below reads
            // Module.SurfaceLookupUnit.
            Module = new SelectedIsletModule();
            InitializeComponent();

            // Exactly one of xIsletCode or xIsletANCode is set to RightType.None, depending on
            // whether function "239" has any right.
            if (Windows.Rights.FunctionManager.Instance.GetFunction("239").RightType != Rights.RightType.None)
            {
                Windows.Rights.FunctionManager.SetOverrideRightType(xIsletCode, Rights.RightType.None);
            }
            else
            {
                Windows.Rights.FunctionManager.SetOverrideRightType(xIsletANCode, Rights.RightType.None);
            }
            // The unit symbol is passed as the parameter of the resource text.
            xIsletPlanSurface.Header = ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletPlanSurfaceLabel", Module.SurfaceLookupUnit.Symbol);
        }
        #endregion
    }
}
