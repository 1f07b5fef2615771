/*
 * Keeps the threshold update's percentage increase in step with the user's edits. Each key release
 * in the new-threshold box, and each close of the threshold concept picker, reaches the enclosing
 * InputAssistanceActionForm's module and recomputes PercentageIncrease for its current item with
 * AssistanceActionRule.GetPercentageIncrease.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// Interaction logic for UpdateThresholdControl.xaml
    /// </summary>
    public partial class UpdateThresholdControl : UIControl
    {
        #region Constructor
        public UpdateThresholdControl()
        {
            // Handlers are attached after InitializeComponent because the named elements exist
            // only once it has run.
            InitializeComponent();

            this.xNewDomainThreshold.KeyUp += XNewDomainThreshold_KeyUp;
            this.xThresholdConcept.Closed += XThresholdConcept_Closed;
        }
        #endregion

        #region Methods

        private void XNewDomainThreshold_KeyUp(object sender, KeyEventArgs e)
        {
            InputAssistanceActionModule module = VisualHelper.SearchInVisualTree<InputAssistanceActionForm>(this).Module;

            if (module?.CurrentItem != null)
            {
                if (xNewDomainThreshold.Text.IsNotNullOrEmpty())
                {
                    var entity = module.CurrentItem.UpdateThreshold.UpdatingEntity;

                    // Text that is not a whole number, such as "12a", makes TryParse yield 0, so
                    // the entity gets 0 before the percentage is recomputed.
                    int.TryParse(xNewDomainThreshold.Text, out int newDomainThreshold);
                    entity.NewDomainThreshold = newDomainThreshold;
                    module.CurrentItem.UpdateThreshold.PercentageIncrease = AssistanceActionRule.GetPercentageIncrease(entity);
                }
                else
                {
                    // Clearing the box zeroes only the percentage; the entity's NewDomainThreshold
                    // keeps its last parsed value.
                    module.CurrentItem.UpdateThreshold.PercentageIncrease = 0;
                }
            }
        }

        private void XThresholdConcept_Closed(object sender, EventArgs e)
        {
            InputAssistanceActionModule module = VisualHelper.SearchInVisualTree<InputAssistanceActionForm>(this).Module;

            if (module?.CurrentItem != null)
            {
                module.CurrentItem.UpdateThreshold.PercentageIncrease = AssistanceActionRule.GetPercentageIncrease(module.CurrentItem.UpdateThreshold.UpdatingEntity);
            }
        }
        #endregion
    }
}
