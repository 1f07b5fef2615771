using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Action.InputAction;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.Action
{
	/// <summary>
	/// User control de l'info-bulle de répartition des coûts d'impacts d'une action (et ses schémas de travaux)
	/// </summary>
	public partial class ActionCostGraphUserControl : UserControl
	{
		/// <summary>
		/// DependencyProperty : Action
		/// </summary>
		public static readonly DependencyProperty ActionViewProperty = DependencyProperty.Register("Action", typeof(ActionView), typeof(ActionCostGraphUserControl), new PropertyMetadata(null, ActionPropertyChanged));

		/// <summary>
		/// DependencyProperty : AmountKind
		/// </summary>
		public static readonly DependencyProperty AmountKindProperty = DependencyProperty.Register("AmountKind", typeof(AmountKind), typeof(ActionCostGraphUserControl), new PropertyMetadata(default(AmountKind)));

		/// <summary>
		/// DependencyProperty : SupportId
		/// </summary>
		public static readonly DependencyProperty SupportIdProperty = DependencyProperty.Register(nameof(SupportId), typeof(System.Guid), typeof(ActionCostGraphUserControl), new PropertyMetadata(Guid.Empty));

		/// <summary>
		/// DependencyProperty : ShowAmountKindBar
		/// </summary>
		public static readonly DependencyProperty ShowAmountKindBarProperty = DependencyProperty.Register(nameof(ShowAmountKindBar), typeof(bool), typeof(ActionCostGraphUserControl), new PropertyMetadata(true));

		/// <summary>
		/// DependencyProperty : Concept
		/// </summary>
		public static readonly DependencyProperty ConceptProperty = DependencyProperty.Register(nameof(Concept), typeof(string), typeof(ActionCostGraphUserControl), new PropertyMetadata(string.Empty));

		public ActionView Action
		{
			get => (ActionView)GetValue(ActionViewProperty);
			set => SetValue(ActionViewProperty, value);
		}

		public AmountKind AmountKind
		{
			get => (AmountKind)GetValue(AmountKindProperty);
			set => SetValue(AmountKindProperty, value);
		}

		public Guid SupportId
		{
			get => (Guid)GetValue(SupportIdProperty);
			set => SetValue(SupportIdProperty, value);
		}

		public bool ShowAmountKindBar
		{
			get => (bool)GetValue(ShowAmountKindBarProperty);
			set => SetValue(ShowAmountKindBarProperty, value);
		}
		public string Concept
		{
			get => (string)GetValue(ConceptProperty);
			set => SetValue(ConceptProperty, value);
		}

		/// <summary>
		/// Méthode appelée quand la propriété <see cref="ActionViewProperty"/> a changé
		/// </summary>
		/// <param name="obj">Instance portant la propriété</param>
		/// <param name="e">Argument de la méthode de callback d'une <see cref="DependencyProperty"/></param>
		private static void ActionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ActionCostGraphUserControl).ActionPropertyChanged();
		}

		/// <summary>
		/// Méthode appelée quand la propriété <see cref="ActionViewProperty"/> a changé
		/// </summary>
		private void ActionPropertyChanged()
		{
			RefreshData();
		}

		/// <summary>
		/// Rafraichir les données affichées
		/// </summary>
		public void RefreshData()
		{
			// Loading is deferred while hidden; the IsVisibleChanged handler calls back here once
			// the control becomes visible.
			if (!IsVisible)
			{
				return;
			}

			if (Action == null)
			{
				return;
			}

			// Skips reloading when the module already holds data for this same support and action,
			// so a repeated property change or visibility toggle does not refetch.
			if (SupportId == Module.SupportId && Action.Id == Module.ActionId)
			{
				return;
			}

			// AmountKind and ShowAmountKindBar are read at call time; changing them alone does not
			// trigger a reload because only Action has a change callback.
			Module.LoadData(Action, SupportId, AmountKind, ShowAmountKindBar);
		}

		public ActionCostGraphUserControl()
		{
			InitializeComponent();
			InitializeModule();
			// The module is created before binding so the grid's DataContext is never null.
			xGraphGrid.DataContext = Module;
			IsVisibleChanged += ActionCostGraphUserControl_IsVisibleChanged;
		}

		private void ActionCostGraphUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A new, unsaved action is loaded and then immediately cleared, so the graph shows
			// empty rather than the previous action's costs, while the module still records this
			// action and support.
			if (IsVisible && Action != null && this.Action.EditState == Data.EditState.New)
			{
				Module.LoadData(Action, SupportId, AmountKind, ShowAmountKindBar);
				Module.ClearAll();
			}
			else
			{
				RefreshData();
			}
		}

		public ActionCostGraphModule Module { get; private set; }

		private void InitializeModule()
		{
			Module = new ActionCostGraphModule();
		}
	}
}
