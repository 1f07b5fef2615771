using System;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Interface de provider d'une culture PAC à partir de son Id
	/// </summary>
	public interface ILookupPACCropDataProvider
	{
		/// <summary>
		/// Récupère une culture PAC à partir de son Id
		/// </summary>
		/// <param name="pacCropId">Id d'une culture PAC</param>
		/// <returns>Culture PAC</returns>
		LookupPACCrop GetEntity(Guid pacCropId);
	}	//end of interface	ILookupPACCropDataProvider
}
