/*
 * List module for movement characteristics that fetches nothing itself. The caller passes the
 * entities to LoadData, which hands them to CurrentEntities.
 */
using System.Collections.Generic;

using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;

namespace Lanlavik.PV.Core.Economic.Harvest.Characteristic
{
  public class InputMovementCharacteristicModule : UIListModule<MovementCharacteristic, MovementCharacteristicView>
  {
    public InputMovementCharacteristicModule()
      : base()
    {

    }

    #region Methods Public
    public void LoadData(IList<MovementCharacteristic> items)
    {
      this.CurrentEntities.LoadFrom(items);
    }
    #endregion
  }
}
