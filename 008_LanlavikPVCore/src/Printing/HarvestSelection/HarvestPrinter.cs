/*
 * Declares a public class with no members, fields or methods.
 */
namespace Lanlavik.PV.Core.Printing.HarvestSelection
{
	public class HarvestPrinter
	{
	}
}
