using System;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Interface de provider d'une culture OFAG à partir de son Id
	/// </summary>
	public interface ILookupOFAGCropDataProvider
	{
		/// <summary>
		/// Récupère une culture OFAG à partir de son Id
		/// </summary>
		/// <param name="oFAGCropId">Id d'une culture OFAG</param>
		/// <returns>Culture OFAG</returns>
		LookupOFAGCrop GetEntity(Guid oFAGCropId);
	}	//end of interface	ILookupOFAGCropDataProvider
}
