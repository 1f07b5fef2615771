namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.PV.Core.BusinessFilter;
    using Lanlavik.Windows.Data.Internal;

    /// <summary>
    /// Interaction logic for action business filter form.
    /// </summary>
    public partial class ActionBusinessFilterForm : BusinessFilterForm
    {
        #region private fields
        /// <summary>
        /// Module about Action business filter
        /// </summary>
        ActionBusinessFilterModule _filterModule;
        #endregion

        #region internal methods
        /// <summary>
        /// Initialize the form business filter module
        /// </summary>
        /// <param name="businessFilterModule">filter module</param>
        void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            // The same object is stored both as the base InternalModule and as the typed
            // _filterModule, so it must implement IUIModule and be an ActionBusinessFilterModule
            // or the casts throw.
            InternalModule = (IUIModule)businessFilterModule;
            _filterModule = (ActionBusinessFilterModule)InternalModule;
        }
        #endregion
        #region constructor
        /// <summary>
        /// constructor of <see cref="ActionBusinessFilterForm"/>
        /// </summary>
        /// <param name="filterModule">filter module</param>
        public ActionBusinessFilterForm(IBusinessFilterModule filterModule)
            : base(filterModule)
        {
            // Components are built before the module is attached, and the filter module is set
            // only after the base constructor has already received it.
            this.InitializeComponent();
            this.InitializeModule(filterModule);
        }
        #endregion
        #region protected methods
        /// <summary>
        /// save the filter
        /// </summary>
        protected override void SaveFilter()
        {
            // Saving is delegated entirely to the action filter module; the form keeps no filter
            // state of its own.
            this._filterModule.SaveFilter();
        }
        /// <summary>
        /// clear the filter
        /// </summary>
        public override void ClearFilter()
        {
            this._filterModule.ClearFilter();
        }
        #endregion
    }
}
