/*
 * Shows each source as its ImageId rather than its name, and reuses all loading and key resolution
 * from LookupSourceModule.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Source {
	public sealed class LookupSourceImageModule : LookupSourceModule {
		#region Protected methods
		protected override String ViewToText(LookupSourceView view) {
			return view.ImageId;
		}
		#endregion
	}
}
