using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels
{
	/// <summary>
	/// Classe de gestion d'évènement propre au parcelles cadastrales
	/// </summary>
	public class CadastralPlotDataChangedNotifierEventArgs : Lanlavik.PV.Common.DataChangedNotifierEventArgs
	{
    }
}
