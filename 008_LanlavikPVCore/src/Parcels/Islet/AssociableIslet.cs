/*
 * Holds one islet's display data: code, name, surface with its format, entity key, associate label
 * and ANCode.
 */
namespace Lanlavik.PV.Core.Parcels.Islet
{
	using Lanlavik.Data;

	public class AssociableIslet
	{
		public int? Code { get; set; }

		public string Name { get; set; }

		public decimal Surface { get; set; }

		public string SurfaceFormat { get; set; }

		public EntityKey Key { get; set; }

		public string AssociateLabel { get; set; }

		public string ANCode { get; set; }
	}
}
