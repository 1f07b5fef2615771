/*
 * One reason a contract is invalid, given as a code and a message.
 */
namespace Lanlavik.PV.Consent
{
	public sealed record InvalidityReason
	{
		public string Code { get; set; } = null!;
		public string Message { get; set; } = null!;
	}
}
