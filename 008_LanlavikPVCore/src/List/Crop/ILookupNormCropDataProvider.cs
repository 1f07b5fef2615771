using System;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Interface de provider d'une culture normalisée à partir de son Id
	/// </summary>
	public interface ILookupNormCropDataProvider
	{
		/// <summary>
		/// Récupère une culture normalisée à partir de son Id
		/// </summary>
		/// <param name="oFAGCropId">Id d'une culture normalisée</param>
		/// <returns>Culture normalisée</returns>
		LookupNormCrop GetEntity(Guid oFAGCropId);
	}	//end of interface	ILookupNormCropDataProvider
}
