using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Entity to hold parameters for Phyto sync message.
	/// </summary>
	public class SyncPhytoMessageParameters : Lanlavik.PV.Core.Supply.SyncSupplyMessageParameters
	{
	}
}
