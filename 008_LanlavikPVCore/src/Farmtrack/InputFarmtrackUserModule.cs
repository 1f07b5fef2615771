/*
 * Binds the FarmtrackUser entity to its view through the PV module base, and adds nothing of its
 * own.
 */
using LanlavikFarmtrack = Lanlavik.PV.Common.Farmtrack;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Farmtrack
{
    public class InputFarmtrackUserModule : PVModule<LanlavikFarmtrack.FarmtrackUser, InputFarmtrackUser.FarmtrackUserView>
    {
		public InputFarmtrackUserModule() : base()
        {
        }
    }
}
