/*
 * Gives the average-livestock sync checks their own message parameter type.
 */
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
	public class SyncAverageLivestockMessageParameters : Lanlavik.PV.Common.Sync.SyncMessageParameters
	{
	}
}
