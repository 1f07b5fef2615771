namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	/// <summary>
	/// View used in EntityFormControl with AspectLineTypeDefinitionModifyingForm
	/// </summary>
	public partial class AspectLineView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.AspectLine>
	{
		/// <summary>Initializes a new instance of the <see cref="AspectLineView" /> class.</summary>
		public AspectLineView()
		{
			// Subscribes to a static property, so every new view adds one more handler; each
			// validation runs the rule once per constructed view.
			AspectLineViewInstance.Validating += AspectLineViewInstance_Validating;
		}

		void AspectLineViewInstance_Validating (object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Map.Representation.AspectLine,AspectLineView> e)
		{
			Lanlavik.Data.BusinessResult validationResult = new Lanlavik.Data.BusinessResult ();

			var rule = new AspectRule ();
			rule.CheckAspectLine (e.EntityView.UpdatingEntity, validationResult);

			e.BusinessResult.Merge (validationResult);
			// Marking the event handled only on violations lets valid entities continue through
			// any further validation.
			e.Handled = validationResult.HasViolations ();
		}

		/// <summary>Gets a value indicating whether the LineWidth value can be increased.</summary>
		[Lanlavik.Data.DependOn (nameof(LineWidth))]
		public bool LineWidthCanBeIncrease
		{
			get
			{
				// Comparison with a null LineWidth is false, so an empty width allows increasing.
				// Example: with a maximum of 10, a width of 9 still allows it and 9.5 does not.
				return LineWidth > Lanlavik.PV.Core.Map.Representation.AspectRule.MaxLineWidth - 1 ? false : true;
			}
		}

		/// <summary>Gets a value indicating whether the LineWidth value can be decreased.</summary>
		[Lanlavik.Data.DependOn (nameof(LineWidth))]
		public bool LineWidthCanBeDecrease
		{
			get
			{
				// A null width compares false here too, so decreasing stays enabled; widths below
				// 2 cannot go lower.
				return LineWidth < 2 ? false : true;
			}
		}
	}
}
