using System.Windows;

using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	/// <summary>
	/// Contrôle utilisateur représentant le jeu de données des composants d'un fertilisant associé à un élément de composition
	/// </summary>
	public partial class FertilizerComponentDataSetControl
	{
		#region Champs statiques
		/// <summary>
		/// Propriété personnalisée pour l'élément
		/// </summary>
		public static readonly DependencyProperty NH4RightProperty = DependencyProperty.Register("NH4Right", typeof(RightType), typeof(FertilizerComponentDataSetControl),
																										new UIPropertyMetadata(RightType.None));

		/// <summary>
		/// Propriété personnalisée pour l'élément
		/// </summary>
		public static readonly DependencyProperty OthersRightProperty = DependencyProperty.Register("OthersRight", typeof(RightType), typeof(FertilizerComponentDataSetControl),
																											new UIPropertyMetadata(RightType.None));

		/// <summary>
		/// Propriété personnalisée pour l'élément
		/// </summary>
		public static readonly DependencyProperty MajorNutrientsGroupLabelProperty = DependencyProperty.Register("MajorNutrientsGroupLabel", typeof(string), typeof(FertilizerComponentDataSetControl),
																															new UIPropertyMetadata(string.Empty));

		/// <summary>
		/// Propriété personnalisée pour l'élément
		/// </summary>
		public static readonly DependencyProperty MicronutrientsGroupLabelProperty = DependencyProperty.Register("MicronutrientsGroupLabel", typeof(string), typeof(FertilizerComponentDataSetControl),
																														new UIPropertyMetadata(string.Empty));
		#endregion

		#region Constructeurs
		/// <summary>
		/// Constructeur par défaut
		/// </summary>
		public FertilizerComponentDataSetControl()
		{
			// Builds the XAML tree and its named fields, so the x-prefixed boxes and labels are
			// null until this has run. The group headers bind to the label properties through the
			// root's x:Name.
			InitializeComponent();
		}
		#endregion

		#region Propriétés
		/// <summary>
		/// Gets or sets the NH4 right.
		/// </summary>
		/// <value>The NH4 right.</value>
		public RightType NH4Right
		{
			// The cast cannot fail because the property is registered as RightType. Until the host
			// sets it, the value is RightType.None.
			get { return (RightType)GetValue(NH4RightProperty); }
			// Set through the dependency property rather than a field, so bindings and styles on
			// NH4Right see the change.
			set { SetValue(NH4RightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the others right.
		/// </summary>
		/// <value>The others right.</value>
		public RightType OthersRight
		{
			// Defaults to RightType.None, like NH4Right.
			get { return (RightType)GetValue(OthersRightProperty); }
			set { SetValue(OthersRightProperty, value); }
		}

		/// <summary>
		/// Label du groupe Macro-éléments.
		/// </summary>
		public string MajorNutrientsGroupLabel
		{
			// Defaults to an empty string, so the major nutrients group shows a blank header until
			// the host sets it.
			get { return (string)GetValue(MajorNutrientsGroupLabelProperty); }
			// Changing this updates the header of xMajorNutrients live through its ElementName
			// binding.
			set { SetValue(MajorNutrientsGroupLabelProperty, value); }
		}

		/// <summary>
		/// Label du groupe Micro-éléments.
		/// </summary>
		public string MicronutrientsGroupLabel
		{
			// Same rule as MajorNutrientsGroupLabel, applied to the xMicronutrients header.
			get { return (string)GetValue(MicronutrientsGroupLabelProperty); }
			set { SetValue(MicronutrientsGroupLabelProperty, value); }
		}
		#endregion
	}
}
