using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class FTPTransportParametersView : TransportParametersBaseView<FTPTransportParameters>
	{
		#region FileTransportParameters

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public FileTransportParametersView FileTransportParameters
		{
			get
			{
				return GetValue(FileTransportParametersProperty);
			}
		}

		#endregion
		#region IsArchiveDisabled

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool IsArchiveDisabled
		{
			get
			{
				return GetValue(IsArchiveDisabledProperty);
			}
			set
			{
				SetValue(IsArchiveDisabledProperty, value);
			}
		}

		#endregion
		#region Login

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Login
		{
			get
			{
				return GetValue(LoginProperty);
			}
			set
			{
				SetValue(LoginProperty, value);
			}
		}

		#endregion
		#region Password

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Password
		{
			get
			{
				return GetValue(PasswordProperty);
			}
			set
			{
				SetValue(PasswordProperty, value);
			}
		}

		#endregion
		#region Port

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int Port
		{
			get
			{
				return GetValue(PortProperty);
			}
			set
			{
				SetValue(PortProperty, value);
			}
		}

		#endregion
		#region ServerAdress

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ServerAdress
		{
			get
			{
				return GetValue(ServerAdressProperty);
			}
			set
			{
				SetValue(ServerAdressProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region FTPTransportParametersViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FTPTransportParameters, FTPTransportParametersView> FTPTransportParametersViewInstance
			= new EntityInstanceProperty<FTPTransportParameters, FTPTransportParametersView>();

		#endregion
		#region FileTransportParameters

		/// <summary>
		/// Propriété statique représentant la propriété FileTransportParameters (le dossier et le fichier modèle)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<FTPTransportParameters, FTPTransportParametersView, FileTransportParameters, FileTransportParametersView> FileTransportParametersProperty
			= new EntityReferenceProperty<FTPTransportParameters, FTPTransportParametersView, FileTransportParameters, FileTransportParametersView>("FileTransportParameters");

		#endregion
		#region IsArchiveDisabled

		/// <summary>
		/// Propriété statique représentant la propriété IsArchiveDisabled
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, bool> IsArchiveDisabledProperty
			= new EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, bool>("IsArchiveDisabled");

		#endregion
		#region Login

		/// <summary>
		/// Propriété statique représentant la propriété Login
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string> LoginProperty
			= new EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string>("Login");

		#endregion
		#region Password

		/// <summary>
		/// Propriété statique représentant la propriété Password
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string> PasswordProperty
			= new EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string>("Password");

		#endregion
		#region Port

		/// <summary>
		/// Propriété statique représentant la propriété Port
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, int> PortProperty
			= new EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, int>("Port");

		#endregion
		#region ServerAdress

		/// <summary>
		/// Propriété statique représentant la propriété ServerAdress
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string> ServerAdressProperty
			= new EntityValueProperty<FTPTransportParameters, FTPTransportParametersView, string>("ServerAdress");

		#endregion

		#endregion
	}
}
