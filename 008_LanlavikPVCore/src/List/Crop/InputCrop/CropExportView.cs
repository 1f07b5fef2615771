namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    using System.Linq;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Crop export view
    /// </summary>
    public class CropExportView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.CropExport>
    {
        /// <summary>
        /// Value indicating whether [is export method with residue].
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.List.Crop.CropExport>.ViewValueProperty<CropExportView, bool> IsExportMethodWithResidueProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.List.Crop.CropExport>.ViewValueProperty<CropExportView, bool>("IsExportMethodWithResidue");

        /// <summary>
        /// Crop export view instance
        /// </summary>
        public static readonly EntityInstanceProperty<CropExport, CropExportView> CropExportViewInstance = new EntityInstanceProperty<CropExport, CropExportView>();

        /// <summary>
        /// Gets or sets a value indicating whether [is export method with residue].
        /// </summary>
        public bool IsExportMethodWithResidue
        {
            get
            {
                return this.GetValue(IsExportMethodWithResidueProperty);
            }
            set
            {
                this.SetValue(IsExportMethodWithResidueProperty, value);
            }
        }

        /// <summary>
        /// Residues property
        /// </summary>
        public static readonly EntityListProperty<CropExport, CropExportView, Residues, ResiduesView> ResiduesProperty = new EntityListProperty<CropExport, CropExportView, Residues, ResiduesView>("Residues");

        /// <summary>
        /// Meadow exports
        /// </summary>
        public static readonly EntityListProperty<CropExport, CropExportView, MeadowExport, MeadowExportView> MeadowExportsProperty = new EntityListProperty<CropExport, CropExportView, MeadowExport, MeadowExportView>("MeadowExports");

        /// <summary>
        /// Gets the residues.
        /// </summary>
        /// <value>
        /// The residues.
        /// </value>
        public Lanlavik.Windows.Data.ListView<ResiduesView> Residues
        {
            get
            {
                return this.GetValue(ResiduesProperty);
            }
        }

        /// <summary>
        /// Gets the meadow exports.
        /// </summary>
        /// <value>
        /// The meadow exports.
        /// </value>
        public Lanlavik.Windows.Data.ListView<MeadowExportView> MeadowExports
        {
            get
            {
                return this.GetValue(MeadowExportsProperty);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CropExportView"/> class.
        /// </summary>
        public CropExportView()
        {
            // These handlers are attached to static Changed events on ResiduesView, so they fire
            // for a change on any ResiduesView, not only rows in this export's Residues list. Each
            // handler ignores rows outside this.Residues and then writes into every matching row of this.Residues.
            ResiduesView.ResiduesValueProperty.Changed += this.ResiduesValueProperty_Changed;
            ResiduesView.MainProductNExportValueProperty.Changed += this.MainProductNExportValueProperty_Changed;
            ResiduesView.MainProductPExportValueProperty.Changed += this.MainProductPExportValueProperty_Changed;
            ResiduesView.MainProductKExportValueProperty.Changed += this.MainProductKExportValueProperty_Changed;
        }

        /// <summary>
        /// Handles the Changed event of the MainProductNExportValueProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainProductNExportValueProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.List.Crop.Residues, ResiduesView, decimal?> e)
        {
            if (!this.Residues.Contains(e.EntityView))
                return;
            // An N export change is copied only when it comes from a row coded "EXPORTED" or
            // "BURIEDORBURNED". It lands in ResiduesValue, not in N, and only on "BURIEDORBURNED"
            // rows; other rows keep their value.
            if (e.EntityView.Code.Equals("EXPORTED") || e.EntityView.Code.Equals("BURIEDORBURNED"))
                foreach (var residue in this.Residues)
                {
                    // Equals is called on Code, so a row whose Code is null throws here instead of
                    // being skipped.
                    if (residue.Code.Equals("BURIEDORBURNED"))
                    {
                        // BeginEdit is called before each write so that the assignment happens
                        // inside an edit on that row.
                        residue.BeginEdit();
                        residue.ResiduesValue = e.CurrentValue;
                    }
                }
        }

        /// <summary>
        /// Handles the Changed event of the ResiduesValueProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ResiduesValueProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.List.Crop.Residues, ResiduesView, decimal?> e)
        {
            if (!this.Residues.Contains(e.EntityView))
                return;
            // Only a residue amount entered on a "BURIEDORBURNED" row is copied. It is written
            // into MainProductNExportValue on every row, including the sender.
            if (e.EntityView.Code.Equals("BURIEDORBURNED"))
                foreach (var residue in this.Residues)
                {
                    residue.BeginEdit();
                    // This write raises MainProductNExportValueProperty.Changed, whose handler
                    // writes ResiduesValue back onto "BURIEDORBURNED" rows. The two handlers feed
                    // each other, so the shown code cannot bound how often this repeats.
                    residue.MainProductNExportValue = e.CurrentValue;
                }
        }

        /// <summary>
        /// Handles the Changed event of the MainProductPExportValueProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainProductPExportValueProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.List.Crop.Residues, ResiduesView, decimal?> e)
        {
            if (!this.Residues.Contains(e.EntityView))
                return;
            // Unlike N, a P change has no code filter. Every row in Residues gets the same value,
            // including the row that raised it.
            foreach (var residue in this.Residues)
            {
                residue.BeginEdit();
                // Assigning P re-raises the static P Changed event, which runs this same handler
                // again on the same list.
                residue.MainProductPExportValue = e.CurrentValue;
            }
        }

        /// <summary>
        /// Handles the Changed event of the MainProductKExportValueProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainProductKExportValueProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.List.Crop.Residues, ResiduesView, decimal?> e)
        {
            if (!this.Residues.Contains(e.EntityView))
                return;
            // K follows the P rule: the new value, null included, is copied to every residue row
            // with no code check.
            foreach (var residue in this.Residues)
            {
                residue.BeginEdit();
                // Assigning K re-raises the static K Changed event, which runs this same handler
                // again on the same list.
                residue.MainProductKExportValue = e.CurrentValue;
            }
        }
    }
}
