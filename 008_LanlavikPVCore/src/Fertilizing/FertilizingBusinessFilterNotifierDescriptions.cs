using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Descriptions des notificateurs de filtre métier de la fertilisation.
	/// </summary>
	public static class FertilizingBusinessFilterNotifierDescriptions
	{
		/// <summary>
		/// Created lazily on first access and then reused for the rest of the process. The null
		/// check is not locked, so it assumes access from a single thread, such as the UI thread.
		/// </summary>
		static ObjectDescription<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>> _fertiPlotBusinessFilterNotifier;
		static ObjectDescription<UINotifier<AdviceBusinessFilterNotifierEventArgs>> _adviceBusinessFilterNotifier;

		/// <summary>
		/// Gets the Fertilization Plot business filter notifier description
		/// </summary>
		public static ObjectDescription<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>> FertiPlotBusinessFilterNotifierDescription
		{
			get
			{
				if (_fertiPlotBusinessFilterNotifier == null)
				{
					// Application scope means one notifier is shared by all fertilization plot
					// filter forms.
					_fertiPlotBusinessFilterNotifier = new ObjectDescription<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>>(ObjectScope.Application);
				}
				return _fertiPlotBusinessFilterNotifier;
			}
		}

        /// <summary>
        /// Gets the Advice business filter notifier description
        /// </summary>
        public static ObjectDescription<UINotifier<AdviceBusinessFilterNotifierEventArgs>> AdviceBusinessFilterNotifierDescription
        {
            get
            {
                if (_adviceBusinessFilterNotifier == null)
                {
                    // Shares the same application-wide lifetime as the plot notifier above.
                    _adviceBusinessFilterNotifier = new ObjectDescription<UINotifier<AdviceBusinessFilterNotifierEventArgs>>(ObjectScope.Application);
                }
                return _adviceBusinessFilterNotifier;
            }
        }

    }
}
