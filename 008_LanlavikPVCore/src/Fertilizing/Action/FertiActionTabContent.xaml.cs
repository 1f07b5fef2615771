using System;
using System.Windows;

using Lanlavik.PV.Common.Entities;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.Action
{
	/// <summary>
	/// Actions > fertilizing tab content
	/// </summary>
	public partial class FertiActionTabContent : Lanlavik.Windows.UIControl
	{
		#region Private members

		// None

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public FertiActionTabContent()
		{
			// Builds the grid, its columns and the synthesis panel from the XAML, so the named
			// x-fields stay null until this runs.
			this.InitializeComponent();
		}

		#endregion Constructors
	}
}
