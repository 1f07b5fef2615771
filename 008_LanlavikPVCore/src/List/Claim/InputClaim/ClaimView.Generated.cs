using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;

namespace Lanlavik.PV.Core.List.Claim.InputClaim
{
	/// <summary>
	/// Represents entity view of claim.
	/// </summary>
	public partial class ClaimView : EntityViewBase<PV.Common.List.Claim.Claim>
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the value for instance of claim .
		/// </summary>
		/// <remarks>
		/// Represents the property description of the instance.
		/// This property description allows a <see cref="ClaimView"/> to access the
		/// corresponding <see cref="PV.Common.List.Claim.Claim"/>'s instance.
		/// </remarks>
		/// <value><see cref="PV.Common.List.Claim.Claim"/></value>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PV.Common.List.Claim.Claim, ClaimView> ClaimViewInstance = new EntityInstanceProperty<PV.Common.List.Claim.Claim, ClaimView>();

		/// <summary>
		/// Gets or sets the value that permit representation of claim.
		/// According to <i>domain description</i>, <i>1</i> means a visible claim. Other value means the claim is not visible.
		/// </summary>
		/// <remarks>
		/// Represents the property description of the IsVisible value.
		/// This property description allows a <see cref="ClaimView"/> to access the
		/// corresponding <see cref="PV.Common.List.Claim.Claim"/>'s IsVisible value.
		/// </remarks>
		/// <value>Short</value>
		/// <see cref="ClaimView.IsVisible"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, short?> IsVisibleProperty = new EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, short?>("IsVisible");

		/// <summary>
		/// Gets or sets the value that permit the representation of claim.
		/// </summary>
		/// <remarks>
		/// Represents the property description of the Name value.
		/// This property description allows a <see cref="ClaimView"/> to access the
		/// corresponding <see cref="PV.Common.List.Claim.Claim"/>'s Name value.
		/// </remarks>
		/// <value>A System.String</value>
		/// <see cref="ClaimView.Name"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, string> NameProperty = new EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, string>("Name");

		/// <summary>
		/// Gets or sets the value that is the primary identifier of claim.
		/// </summary>
		/// <remarks>
		/// Represents the property description of the Id value.
		/// This property description allows a <see cref="ClaimView"/> to access the
		/// corresponding <see cref="PV.Common.List.Claim.Claim"/>'s Id value.
		/// </remarks>
		/// <value>A System.Guid</value>
		/// <see cref="ClaimView.Id"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, Guid> IdProperty = new EntityValueProperty<PV.Common.List.Claim.Claim, ClaimView, Guid>("Id");

		/// <summary>
		/// Gets or sets the entity that represents aspect element of the claim.
		/// </summary>
		/// <remarks>
		/// Represents the property description of the Aspect.
		/// This property description allows a <see cref="ClaimView"/> to access the
		/// corresponding <see cref="PV.Common.List.Claim.Claim"/>'s an Aspect.
		/// </remarks>
		/// <value><see cref="AspectView"/> As an <see cref="Aspect"/>.</value>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<PV.Common.List.Claim.Claim, ClaimView, Aspect, AspectView> AspectProperty = new EntityReferenceProperty<PV.Common.List.Claim.Claim, ClaimView, Aspect, AspectView>("Aspect");

		/// <summary>
		/// Gets or sets the value that permit representation of claim.
		/// According to <i>domain description</i>, <i>1</i> means a visible claim. Other value means the claim is not visible.
		/// </summary>
		/// <remarks>
		/// Represents the value of IsVisible of claim.
		/// </remarks>
		/// <value>A System.Nullable`1[System.Int16]</value>
		/// <see cref="ClaimView.IsVisibleProperty"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<short> IsVisible
		{
			// Values other than 1, including null, count as not visible, because the lookup
			// filters compare with 1.
			get { return GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value that permit the representation of claim.
		/// </summary>
		/// <remarks>
		/// Represents the value of Name of claim.
		/// </remarks>
		/// <value>A System.String</value>
		/// <see cref="ClaimView.NameProperty"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			// The lookup data provider sorts on this name, and the lookup text shows it.
			get { return GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value that is the primary identifier of claim.
		/// </summary>
		/// <remarks>
		/// Represents the value of Id of claim.
		/// </remarks>
		/// <value>A System.Guid</value>
		/// <see cref="ClaimView.IdProperty"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			// Guid.Empty here means the claim has not been saved; the add command checks for this
			// after the dialog closes.
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>
		/// Gets the entity that represents aspect element of the claim.
		/// </summary>
		/// <remarks>
		/// Represents the aspect of claim.
		/// </remarks>
		/// <value><see cref="AspectView"/> As an <see cref="Aspect"/>.</value>
		/// <see cref="ClaimView.AspectProperty"/>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public AspectView Aspect
		{
			// Read-only: the aspect view is reached through the reference property and cannot be
			// replaced through this property.
			get { return GetValue(AspectProperty); }
		}

		#endregion Public Properties
	}
}
