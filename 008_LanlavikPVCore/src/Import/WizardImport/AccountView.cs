using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class AccountView : EntityViewBase<Account>
	{

		#region Static elements

		#region AccountViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Account, AccountView> AccountViewInstance
			= new EntityInstanceProperty<Account, AccountView>();

		#endregion

		#endregion
	}
}
