using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class TaskPVLogView : EntityViewBase<TaskPVLog>
	{
		#region DateLog

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime DateLog
		{
			get
			{
				return GetValue(DateLogProperty);
			}
			set
			{
				SetValue(DateLogProperty, value);
			}
		}

		#endregion
		#region HasError

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool HasError
		{
			get
			{
				return GetValue(HasErrorProperty);
			}
			set
			{
				SetValue(HasErrorProperty, value);
			}
		}

		#endregion
		#region Id

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region TaskPVLogViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<TaskPVLog, TaskPVLogView> TaskPVLogViewInstance
			= new EntityInstanceProperty<TaskPVLog, TaskPVLogView>();

		#endregion
		#region DateLog

		/// <summary>
		/// Propriété statique représentant la propriété DateLog
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<TaskPVLog, TaskPVLogView, DateTime> DateLogProperty
			= new EntityValueProperty<TaskPVLog, TaskPVLogView, DateTime>("DateLog");

		#endregion
		#region HasError

		/// <summary>
		/// Propriété statique représentant la propriété HasError
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<TaskPVLog, TaskPVLogView, bool> HasErrorProperty
			= new EntityValueProperty<TaskPVLog, TaskPVLogView, bool>("HasError");

		#endregion
		#region Id

		/// <summary>
		/// Propriété statique représentant la propriété Id
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<TaskPVLog, TaskPVLogView, Guid> IdProperty
			= new EntityValueProperty<TaskPVLog, TaskPVLogView, Guid>("Id");

		#endregion

		#endregion
	}
}
