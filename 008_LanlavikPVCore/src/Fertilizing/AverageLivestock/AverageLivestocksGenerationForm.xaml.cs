using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.Settings;
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock;

public partial class AverageLivestocksGenerationForm : UIForm
{
    #region Private properties

    /// <summary>
    /// The module
    /// </summary>
    /// <value>The module.</value>
    private void InitializeModule()
    {
        Module = new AverageLivestocksGenerationModule();
    }

    /// <summary>
    /// Module
    /// </summary>
    /// <value>The module.</value>
    public AverageLivestocksGenerationModule Module
    {
        get { return (AverageLivestocksGenerationModule)InternalModule; }
        set { InternalModule = value; }
    }
    #endregion

    /// <summary>
    ///     Initializes a new instance of the <see cref="AverageLivestocksGenerationForm" /> class.
    /// </summary>
    public AverageLivestocksGenerationForm(DefaultFilterSettings averageLivestockDefaultFilterSettings)
    {
        // Instanciation d'un module
        InitializeComponent();
        // Module must exist before the filter settings and data are assigned to it.
        InitializeModule();

        // The filter settings must be set before LoadData, which reads FarmIds and HarvestYearId
        // from them.
        Module.AverageLivestocksGenerationDefaultFilterSettings = averageLivestockDefaultFilterSettings;
        Module.LoadData();
    }
}
