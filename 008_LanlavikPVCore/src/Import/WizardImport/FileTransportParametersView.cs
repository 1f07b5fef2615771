using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class FileTransportParametersView : TransportParametersBaseView<FileTransportParameters>
	{
		#region FilePath

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FilePath
		{
			get
			{
				return GetValue(FilePathProperty);
			}
			set
			{
				SetValue(FilePathProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region FileTransportParametersViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FileTransportParameters, FileTransportParametersView> FileTransportParametersViewInstance
			= new EntityInstanceProperty<FileTransportParameters, FileTransportParametersView>();

		#endregion
		#region FilePath

		/// <summary>
		/// Propriété statique représentant la propriété FilePath
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FileTransportParameters, FileTransportParametersView, string> FilePathProperty
			= new EntityValueProperty<FileTransportParameters, FileTransportParametersView, string>("FilePath");

		#endregion

		#endregion
	}
}
