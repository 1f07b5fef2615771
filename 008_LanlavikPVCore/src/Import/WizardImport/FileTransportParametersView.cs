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
		#region FileDate

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FileDate
		{
			get
			{
				return GetValue(FileDateProperty);
			}
			set
			{
				SetValue(FileDateProperty, value);
			}
		}

		#endregion
		#region ExportDirectory

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ExportDirectory
		{
			get
			{
				return GetValue(ExportDirectoryProperty);
			}
			set
			{
				SetValue(ExportDirectoryProperty, value);
			}
		}

		#endregion
		#region ModelFilePath

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ModelFilePath
		{
			get
			{
				return GetValue(ModelFilePathProperty);
			}
			set
			{
				SetValue(ModelFilePathProperty, value);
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
		#region FileDate

		/// <summary>
		/// Propriété statique représentant la propriété FileDate
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FileTransportParameters, FileTransportParametersView, string> FileDateProperty
			= new EntityValueProperty<FileTransportParameters, FileTransportParametersView, string>("FileDate");

		#endregion
		#region ExportDirectory

		/// <summary>
		/// Propriété statique représentant la propriété ExportDirectory
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FileTransportParameters, FileTransportParametersView, string> ExportDirectoryProperty
			= new EntityValueProperty<FileTransportParameters, FileTransportParametersView, string>("ExportDirectory");

		#endregion
		#region ModelFilePath

		/// <summary>
		/// Propriété statique représentant la propriété ModelFilePath
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FileTransportParameters, FileTransportParametersView, string> ModelFilePathProperty
			= new EntityValueProperty<FileTransportParameters, FileTransportParametersView, string>("ModelFilePath");
		#endregion

		#endregion
	}
}
