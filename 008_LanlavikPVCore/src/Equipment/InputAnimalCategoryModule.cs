using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Equipment
{
 
  /// <summary>
  /// A module.
  /// </summary>
  public class InputAnimalCategoryModule : PVModule<Lanlavik.PV.Common.Equipment.Equipment, InputEquipment.EquipmentView>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InputAnimalCategoryModule"/> class.
    /// </summary>
    public InputAnimalCategoryModule() : base()
    {
    }
  }
}
