/*
 * Keeps the view's ResourceId in step with its Id: when Id changes, the brush pattern with that
 * key is looked up and its ResourceId copied, otherwise ResourceId is cleared.
 */
using System;

namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
	/// <summary>
	/// View used in EntityFormControl with BrushPatternModifyingForm
	/// </summary>
	public partial class BrushPatternView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Map.Representation.BrushPattern>
	{
		/// <summary>Initializes the <see cref="BrushPatternView" /> class.</summary>
		static BrushPatternView()
		{
			// Subscribed once per type; the lambda routes each change to the changed view's
			// handler.
			IdProperty.Changed += (sender, e) => e.EntityView.IdProperty_Changed (sender, e);
		}

		void IdProperty_Changed (object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Map.Representation.BrushPattern,BrushPatternView, Guid> e)
		{
			if (!Lanlavik.GuidHelper.IsNullOrEmpty (e.CurrentValue))
			{
				var brushPattern = Module.InstanceFor(Lanlavik.PV.Core.Map.Representation.Surface.BrushPatternDataProvider.Description).KeyToEntity(e.CurrentValue);
				if (brushPattern != null)
				{
                    e.EntityView.ResourceId = brushPattern.ResourceId;
				}
				else
				{
                    // An unknown key clears ResourceId, so no value from the previous Id lingers.
                    e.EntityView.ResourceId = null;
				}
			}
			else
			{
                e.EntityView.ResourceId = null;
			}
		}
	}
}
