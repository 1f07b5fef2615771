using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    /// <summary>
    /// View of a crop residue entry (<see cref="Residues"/>).
    /// </summary>
    public class ResiduesView : EntityViewBase<Residues>
    {
        #region static fields

        /// <summary>
        /// Instance static de l'entity <see cref="Residues"/>
        /// </summary>
        public static readonly EntityInstanceProperty<Residues, ResiduesView> ResiduesViewInstance = new EntityInstanceProperty<Residues, ResiduesView>();
        /// <summary>
        /// Static field for <see cref="CropResidueId"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, int> CropResidueIdProperty = new EntityValueProperty<Residues, ResiduesView, int>("CropResidueId");
        /// <summary>
        /// Static field for <see cref="Name"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, string> NameProperty = new EntityValueProperty<Residues, ResiduesView, string>("Name");
        /// <summary>
        /// Static field for <see cref="Code"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, string> CodeProperty = new EntityValueProperty<Residues, ResiduesView, string>("Code");
        /// <summary>
        /// Static field for <see cref="ResiduesValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> ResiduesValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("ResiduesValue");
        /// <summary>
        /// Static field for <see cref="MainProductNExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> MainProductNExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("MainProductNExportValue");
        /// <summary>
        /// Static field for <see cref="MainProductPExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> MainProductPExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("MainProductPExportValue");
        /// <summary>
        /// Static field for <see cref="MainProductKExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> MainProductKExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("MainProductKExportValue");
        /// <summary>
        /// Static field for <see cref="ResiduesNExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> ResiduesNExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("ResiduesNExportValue");
        /// <summary>
        /// Static field for <see cref="ResiduesPExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> ResiduesPExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("ResiduesPExportValue");
        /// <summary>
        /// Static field for <see cref="ResiduesKExportValue"/>
        /// </summary>
        public static readonly EntityValueProperty<Residues, ResiduesView, decimal?> ResiduesKExportValueProperty = new EntityValueProperty<Residues, ResiduesView, decimal?>("ResiduesKExportValue");
        #endregion

        #region properties

        /// <summary>
        /// Right on the residue: update for exported straw, consult otherwise.
        /// </summary>
        [DependOn("CropResidueId")]
        public RightType ResiduesRightType => CropResidueId == CropResidues.StrawExported.GetNumericValue() ? RightType.Update : RightType.Consult;

        /// <inheritdoc cref="Residues.CropResidueId"/>
        public int CropResidueId
        {
            // Each getter reads through its static property descriptor rather than a backing
            // field, so the descriptor name string must match the member name exactly; a mismatch
            // breaks binding and the DependOn link silently.
            get { return GetValue(CropResidueIdProperty); }
            // Setting CropResidueId through SetValue is what lets ResiduesRightType be
            // re-evaluated, since that property is declared as depending on "CropResidueId";
            // assigning it any other way would leave the editability of the row stale.
            set { SetValue(CropResidueIdProperty, value); }
        }
        /// <inheritdoc cref="Residues.Name"/>
        public string Name
        {
            get { return GetValue(NameProperty); }
            // Name is display data for the row and stays editable here in code even when
            // ResiduesRightType is Consult; the right only governs what the user may change.
            set { SetValue(NameProperty, value); }
        }
        /// <inheritdoc cref="Residues.Code"/>
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }
        /// <inheritdoc cref="Residues.ResiduesValue"/>
        public decimal? ResiduesValue
        {
            // ResiduesValue is nullable so a row can carry no amount; consumers must treat null as
            // absent rather than zero.
            get { return GetValue(ResiduesValueProperty); }
            // This is the value the user can change, and only on the exported-straw row, because
            // ResiduesRightType returns Update for that residue alone.
            set { SetValue(ResiduesValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.MainProductNExportValue"/>
        public decimal? MainProductNExportValue
        {
            // The three main product exports (N, P, K) and the three residue exports follow the
            // same nullable decimal pattern, each backed by its own descriptor declared above.
            get { return GetValue(MainProductNExportValueProperty); }
            set { SetValue(MainProductNExportValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.MainProductPExportValue"/>
        public decimal? MainProductPExportValue
        {
            get { return GetValue(MainProductPExportValueProperty); }
            set { SetValue(MainProductPExportValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.MainProductKExportValue"/>
        public decimal? MainProductKExportValue
        {
            get { return GetValue(MainProductKExportValueProperty); }
            set { SetValue(MainProductKExportValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.ResiduesNExportValue"/>
        public decimal? ResiduesNExportValue
        {
            // Residue exports are kept separate from main product exports so each nutrient can be
            // read for the product and its residues independently; null means no value was given.
            get { return GetValue(ResiduesNExportValueProperty); }
            set { SetValue(ResiduesNExportValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.ResiduesPExportValue"/>
        public decimal? ResiduesPExportValue
        {
            get { return GetValue(ResiduesPExportValueProperty); }
            set { SetValue(ResiduesPExportValueProperty, value); }
        }
        /// <inheritdoc cref="Residues.ResiduesKExportValue"/>
        public decimal? ResiduesKExportValue
        {
            // Adding a new value means declaring a matching static descriptor, a property that
            // reads and writes through it, and a DependOn attribute on any derived property that
            // must refresh with it.
            get { return GetValue(ResiduesKExportValueProperty); }
            set { SetValue(ResiduesKExportValueProperty, value); }
        }
        #endregion
    }
}
