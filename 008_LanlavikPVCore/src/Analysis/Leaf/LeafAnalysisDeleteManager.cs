/*
 * Plugs leaf analyses into a generic delete flow for a list module. It sets the resource path for
 * delete messages and deletes a batch of ids through the input leaf analysis service. It builds
 * each display name from the analysis name and date, and after a delete it marks the entity's
 * description hidden.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf {
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis;
    using Lanlavik.Windows.Data;
    using System;
    using System.Collections.Generic;
    
    public class LeafAnalysisDeleteManager : EntityDeleteManager<LeafAnalysis, LeafAnalysisView, Guid> {
        
        public LeafAnalysisDeleteManager(UIListModule<LeafAnalysis, LeafAnalysisView> module) : 
                base(module) {
            this.DeleteMessagesPath = "Core.Analysis.Leaf";
        }
        
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult) {
            // The service's business result is handed back as it is, so its violations reach the
            // base delete flow.
            businessResult = ServiceModel.ServiceProviderHelper<IInputLeafAnalysisService>.Instance.DeleteLeafAnalyzes(ids);
        }
        
        protected override string GetName(LeafAnalysisView view) {
            // The date is formatted as a short date in the current culture and passed with the
            // name as the two arguments of the resource string.
            return ApplicationResources.Instance.GetString("Core.Analysis.Leaf.InputLeafAnalysisForm.LeafAnalysisNameAndDate", view.Description.Name, string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:d}", view.Description.AnalysisDate));
        }
        
        protected override void UpdateEntityView(LeafAnalysisView view) {
            if ((view != null)) {
                // The entity is marked hidden only if it is still visible, but the visibility
                // change is raised on the description view in both cases.
                if (view.Entity.Description.IsVisible) {
                    view.Entity.Description.IsVisible = false;
                }
                LeafAnalysisDescriptionView.IsVisibleProperty.RaiseProperty(view.Description);
            }
        }
    }
}
