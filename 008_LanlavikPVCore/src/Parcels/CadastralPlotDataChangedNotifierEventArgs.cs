using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Controls.DefaultActions;
using Lanlavik.Windows.Controls.DefaultFilters;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.BindableDescription;
using Lanlavik.Windows.Data.EditArgs;
using Lanlavik.Windows.Data.EntityViewComparers;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Events.EventArgs;
using Lanlavik.Windows.ModelView;
using Lanlavik.IC.GeodataServices.Entities;
using Lanlavik.IW.BaseObjects;

namespace Lanlavik.PV.Core.Parcels
{
	/// <summary>
	/// Classe de gestion d'évènement propre au parcelles cadastrales
	/// </summary>
	public class CadastralPlotDataChangedNotifierEventArgs : Lanlavik.PV.Common.DataChangedNotifierEventArgs
	{
    }
}
