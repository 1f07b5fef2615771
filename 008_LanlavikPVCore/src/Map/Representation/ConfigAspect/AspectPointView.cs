using System;
using System.Drawing;

namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	/// <summary>
	/// View used in EntityFormControl with aspect point
	/// </summary>
	public partial class AspectPointView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.AspectPoint>
	{
		/// <summary>Initializes the <see cref="AspectPointView" /> class.</summary>
		static AspectPointView()
		{
			AspectPointViewInstance.Validating += AspectPointViewInstance_Validating;
			ImageIdProperty.Changed += ImageIdProperty_Changed;
		}

		static void ImageIdProperty_Changed (object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Map.Representation.AspectPoint,AspectPointView, Guid> e)
		{
			// A new image may carry a vertical offset that 3D cannot show, so 3D falls back to 2D;
			// a 2D mode is never switched to 3D.
			if (!e.EntityView.Is3DReady && e.EntityView.DisplayMode == Lanlavik.PV.Common.Map.Aspect2D3D._3D)
			{
				e.EntityView.DisplayMode = Lanlavik.PV.Common.Map.Aspect2D3D._2D;
			}
		}

		static void AspectPointViewInstance_Validating (object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Map.Representation.AspectPoint,AspectPointView> e)
		{
			Lanlavik.Data.BusinessResult validationResult = new Lanlavik.Data.BusinessResult ();

			var rule = new AspectRule ();
			rule.CheckAspectPoint (e.EntityView.UpdatingEntity, validationResult);

			e.BusinessResult.Merge (validationResult);
			e.Handled = validationResult.HasViolations ();
		}

		/// <summary>Gets a value indicating whether the Size value can be increased.</summary>
		[Lanlavik.Data.DependOn (nameof(Size))]
		public bool SizeCanBeIncrease
		{
			get
			{
				// A null Size allows increasing. Example: with a maximum of 20, a size of 19
				// allows it and 19.5 does not.
				return Size > Lanlavik.PV.Core.Map.Representation.AspectRule.MaxPointSize - 1 ? false : true;
			}
		}

		/// <summary>Gets a value indicating whether the Size value can be decreased.</summary>
		[Lanlavik.Data.DependOn (nameof (Size))]
		public bool SizeCanBeDecrease
		{
			get
			{
				// Sizes below 2 cannot be decreased; a null Size leaves decreasing enabled.
				return Size < 2 ? false : true;
			}
		}

		/// <summary>Gets associated image</summary>
		[Lanlavik.Data.DependOn (nameof (ImageId))]
		public Lanlavik.PV.Common.UIEntityForm.Image Image
		{
			get
			{
				return Module.InstanceFor<Lanlavik.PV.Common.UIEntityForm.ImageDataProvider> (Lanlavik.PV.Common.UIEntityForm.ImageDataProvider.ContextDescription).KeyToImage (ImageId);
			}
		}

		/// <summary>Gets a value indicating whether the aspect point is 3d ready</summary>
		[Lanlavik.Data.DependOn (nameof (ImageId))]
		public bool Is3DReady
		{
			get
			{
				// && binds tighter than ||: a zero offset always qualifies, otherwise only rich
				// images with an offset under 0.5.
				return Image.YOffset == 0 || Image.IsRichImage && Image.YOffset < 0.5;
			}
		}
	}
}
