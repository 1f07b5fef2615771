namespace Lanlavik.PV.Core.Right
{
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Right;
  using Lanlavik.PV.Core.UIEntityForm;
  using Lanlavik.Windows.Data;

  /// <summary>
  /// Logique d'interaction pour InputRoleForm.xaml
  /// </summary>
  public partial class InputRoleForm : UIEntityForm
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="InputRoleForm"/> class.
    /// </summary>
    public InputRoleForm()
    {
      // The wait cursor spans component and module setup; an exception in either leaves it running
      // because there is no finally block.
      Hourglass.StartWait();
      this.InitializeComponent();
      this.InitializeModule();
      Hourglass.StopWait();
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets a value indicating whether data presented by this instance support default scrolling.
    /// </summary>
    /// <value><c>true</c> if data presented by this instance support default scrolling; otherwise, <c>false</c>.</value>
    public override bool IsScrollableDefault
    {
      // Scrolling is left off so the master list and detail panel keep their own layout.
      get { return false; }
    }

    /// <summary>
    /// Gets or sets the module.
    /// </summary>
    /// <value>The module.</value>
    public new InputRoleModule Module
    {
      get
      {
        return (InputRoleModule)this.InternalModule;
      }

      set
      {
        // Both backing references must be set together, since the getter reads InternalModule
        // while the base form uses InternalPVModule.
        this.InternalPVModule = value;
        this.InternalModule = value;
      }
    }

    #endregion Properties

    #region Methodes

    /// <summary>
    /// Loads the data.
    /// </summary>
    /// <returns><c>true</c> if data provider exist; otherwise, <c>false</c>.</returns>
    protected override bool LoadData()
    {
      // This always returns true, so the base form treats the data provider as present even when
      // the module loads nothing.
      this.Module.LoadData();
      return true;
    }
    #endregion Methodes

    #region Private methods

    /// <summary>
    /// Initializes the module.
    /// </summary>
    private void InitializeModule()
    {
      // Assigning through the Module setter keeps both base module references consistent.
      this.Module = new InputRoleModule();
    }

    #endregion Private methods
  }
}
