namespace Lanlavik.PV.Core.Mobility
{
	public partial class SyncPCFormatService : ISyncPCFormatService
	{
	}
}
