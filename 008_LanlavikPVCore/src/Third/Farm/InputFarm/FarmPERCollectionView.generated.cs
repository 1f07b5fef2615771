using System.CodeDom.Compiler;
using System.Linq.Expressions;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// View associated to the <see cref="FarmPERCollection" /> entity.
	/// </summary>
	public partial class FarmPERCollectionView : EntityViewBase<FarmPERCollection>
	{
		#region PropertyDescriptions declaration

		/// <summary>
		/// Description of the property <see cref="FarmPERCollectionViewInstance" />.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmPERCollection, FarmPERCollectionView> FarmPERCollectionViewInstance = new EntityInstanceProperty<FarmPERCollection, FarmPERCollectionView>();
		#endregion
	}
}
