/*
 * Wraps a DiagnosisSettings entity in an entity view whose only member is a read-only reference to
 * its domain settings view, read through the shared DiagnosisDomainSettingsProperty descriptor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings.InputDiagnosisSettings
{
	/// <summary>
	/// View of <see cref="DiagnosisSettings"/>.
	/// </summary>
	public class DiagnosisSettingsView : EntityViewBase<DiagnosisSettings>
	{
		#region Properties declaration

		/// <summary>
		/// Static descriptor shared by every instance of this view; its string argument matches the
		/// property name below.
		/// </summary>
		public static readonly EntityReferenceProperty<DiagnosisSettings, DiagnosisSettingsView, DiagnosisDomainSettings, DiagnosisDomainSettingsView> DiagnosisDomainSettingsProperty = new EntityReferenceProperty<DiagnosisSettings, DiagnosisSettingsView, DiagnosisDomainSettings, DiagnosisDomainSettingsView>("DiagnosisDomainSettings");
		#endregion

		#region .ctor

		public DiagnosisSettingsView()
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// There is no setter, so callers can read the reference through this view but cannot
		/// replace it.
		/// </summary>
		public DiagnosisDomainSettingsView DiagnosisDomainSettings
		{
			get { return this.GetValue(DiagnosisDomainSettingsProperty); }
		}
		#endregion
	}
}
