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
	}
}
