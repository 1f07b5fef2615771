/*
 * Extends the generated role instance right view. Rows for system user roles become read-only, and
 * a visibility value hides the row for non-administrator roles under one customer kind when a
 * given function right is missing.
 */
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Right.InstanceRight;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Right.InstanceRight
{
    public partial class RoleInstanceRightView : EntityViewBase<RoleInstanceRight>
    {
        static RoleInstanceRightView()
        {
            // Subscribing in the static constructor attaches the handler once for every view of
            // this type.
            RoleInstanceRightViewInstance.Initialized += RoleInstanceRightViewInstance_Initialized;
        }

        private static void RoleInstanceRightViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<RoleInstanceRight, RoleInstanceRightView> e)
        {
            // Saves are skipped, so only a real initialization sets the read-only state.
            if(e.Trigger == EntityInstancePropertyInitializedTrigger.PropertyValueSave)
            {
                return;
            }
            
            e.EntityView.IsReadOnly = e.EntityView.Entity.IsUserRoleSystem;
        }

        public Visibility IsVisible
        {
            get
            {
                // The row is collapsed only when all three hold: customer kind is Dummy, function
                // "139" is absent or has RightType.None, and the role kind is not Administrator.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Dummy)
                {
                    Function _DroitModifFonctionnalites = FunctionManager.Instance.GetFunction("139");
                    if (_DroitModifFonctionnalites == null || _DroitModifFonctionnalites.RightType == RightType.None)
                    {
                        if (UpdatingEntity.UserRoleKindCode != UserRoleKinds.Administrator)
                        {
                            return Visibility.Collapsed;
                        }
                    }
                }
                return Visibility.Visible;
            }
        }
    }
}
