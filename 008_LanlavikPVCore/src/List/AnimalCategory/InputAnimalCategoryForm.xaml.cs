using System.Windows.Controls;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
  /// <summary>
  /// Interaction logic for InputAnimalCategoryForm.xaml.
  /// </summary>
  public partial class InputAnimalCategoryForm : Core.UIEntityForm.UIEntityForm
  {

    /// <summary>
    /// Initializes the module.
    /// </summary>
    private void InitializeModule()
    {
      Module = new InputAnimalCategoryModule();
    }

    /// <summary>
    /// Gets or sets the module associated with this view.
    /// </summary>
    /// <value>The modules this module.</value>
    public new InputAnimalCategoryModule Module
    {
      // The cast assumes InternalModule was set through this setter.
      get { return (InputAnimalCategoryModule)InternalModule; }
      set
      {
        // Both internal slots must hold the same module, so they are assigned together.
        InternalPVModule = value;
        InternalModule = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InputAnimalCategoryForm"/> class.
    /// </summary>
    public InputAnimalCategoryForm()
    {
      InitializeComponent();
      // The module must exist before LoadData reads its default filter settings.
      InitializeModule();
    }

    #region Protected Methods

    /// <summary>
    /// Initializes view.
    /// </summary>
    /// <returns>Ok if the load is ok, false otherwise.</returns>
    protected override bool LoadData()
    {
      // Whether hidden categories appear follows the module's default filter setting.
      bool displayOnlyVisible = Module.DefaultFilterSettings.DisplayOnlyVisibleInList;
      Module.LoadData(displayOnlyVisible);
      return true;
    }

    #endregion Protected Methods
  }
}
