using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
	/// <summary>
	/// ExcludedCropView
	/// <para>Classe de vue Données d'entrée > Spécification > Culture exclues</para>
	/// </summary>
	public class ExcludedCropView : Lanlavik.Windows.Data.EntityViewBase<PV.Common.Parcels.Plot.Specification.ExcludedCrop>
	{
		#region Properties

		#region Instance (ExcludedCropViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PV.Common.Parcels.Plot.Specification.ExcludedCrop, ExcludedCropView> ExcludedCropViewInstance = new EntityInstanceProperty<PV.Common.Parcels.Plot.Specification.ExcludedCrop, ExcludedCropView>();

		#endregion


		#region Id (Id)

		/// <summary>
		/// Descripteur de propriété : Identifiant
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.Parcels.Plot.Specification.ExcludedCrop, ExcludedCropView, System.Guid> IdProperty = new EntityValueProperty<PV.Common.Parcels.Plot.Specification.ExcludedCrop, ExcludedCropView, System.Guid>("Id");

		/// <summary>
		/// Identifiant
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get { return this.GetValue(IdProperty); }
			set { this.SetValue(IdProperty, value); }
		}

		#endregion

		#endregion
	}
}
